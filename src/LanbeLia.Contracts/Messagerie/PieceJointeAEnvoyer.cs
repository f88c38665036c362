namespace LanbeLia.Contracts.Messagerie;

/// <summary>
/// Pièce jointe d'un envoi : nom du fichier et contenu en octets.
/// </summary>
public sealed record PieceJointeAEnvoyer(string Nom, byte[] Contenu);
