namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Destinataire d'un message local (table MessageDestinataires), supprimé avec son message ; son
/// état suit les accusés signés reçus.
/// </summary>
public sealed class DestinataireMessageLocal
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid MessageLocalId { get; set; }
    public string UtilisateurId { get; set; } = string.Empty;
    public string Nom { get; set; } = string.Empty;
    public string PosteCode { get; set; } = string.Empty;

    /// <summary>Vrai pour un destinataire en copie.</summary>
    public bool EstCopie { get; set; }

    public EtatDistribution Etat { get; set; }

    /// <summary>Date signée du dernier accusé appliqué, en UTC.</summary>
    public DateTime? DateAccuse { get; set; }
}
