namespace LanbeLia.Domain.Models;

/// <summary>
/// Paramètres du poste local : structure et poste actifs, année de planification, lieu et préfixe
/// des références. Une seule ligne, de clé 1.
/// </summary>
public sealed class ParametresLocaux
{
    public int Id { get; set; }
    public Guid StructureActiveId { get; set; }
    public int AnneePlanification { get; set; }
    public string Lieu { get; set; } = string.Empty;
    public string PrefixeReference { get; set; } = string.Empty;
    public Guid? PosteActifId { get; set; }

    public StructureOrganisationnelle? StructureActive { get; set; }
    public PosteEmploi? PosteActif { get; set; }
}
