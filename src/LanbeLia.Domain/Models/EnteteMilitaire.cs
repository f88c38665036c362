namespace LanbeLia.Domain.Models;

/// <summary>
/// Identification officielle d'un document. Champs optionnels.
/// </summary>
public sealed class EnteteMilitaire
{
    // Bande institutionnelle supérieure.
    public string? Pays { get; set; }
    public string? Devise { get; set; }

    // Bloc Ministère / Direction.
    public string? Ministere { get; set; }
    public string? ForceArmee { get; set; }
    public string? EtatMajor { get; set; }

    // Référence et lieu/date.
    public string? ReferenceNumero { get; set; }
    /// <summary>
    /// Free text holding place and date together, not a parsed date.
    /// </summary>
    public string? LieuDate { get; set; }

    // Bloc d'approbation.
    public string? ApprobateurTitre { get; set; }
    public string? ApprobateurNom { get; set; }
    public string? AutoriteSignataire { get; set; }

    /// <summary>
    /// Recipient list; null and an empty list are both possible and distinct.
    /// </summary>
    public List<string>? Destinataires { get; set; }
}
