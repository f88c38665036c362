namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Une pièce jointe telle qu'elle voyage avec un message : sa clé, son empreinte et son
/// nombre de blocs.
/// </summary>
public sealed record ChargePieceJointe(
    Guid Id, string Nom, long Taille,
    byte[] Cle, byte[] Empreinte, int NombreBlocs);
