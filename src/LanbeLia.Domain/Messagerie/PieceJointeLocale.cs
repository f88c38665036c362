namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Pièce jointe d'un message local (table MessagePiecesJointes) : le contenu, protégé, vit dans un
/// fichier du stockage local nommé par <see cref="NomFichierLocal"/>.
/// </summary>
public sealed class PieceJointeLocale
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid MessageLocalId { get; set; }

    /// <summary>Nom affiché, assaini par <see cref="NomsFichiers.Assainir"/> (256 caractères au plus).</summary>
    public string Nom { get; set; } = string.Empty;

    /// <summary>Nom du fichier protégé dans le stockage local (128 caractères au plus).</summary>
    public string NomFichierLocal { get; set; } = string.Empty;

    /// <summary>Taille en clair, en octets.</summary>
    public long Taille { get; set; }
}
