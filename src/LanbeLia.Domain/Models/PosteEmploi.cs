namespace LanbeLia.Domain.Models;

/// <summary>
/// Poste d'emploi d'une structure ; les comptes et les tâches personnelles s'y rattachent.
/// </summary>
public sealed class PosteEmploi
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Code { get; set; } = string.Empty;
    public string Intitule { get; set; } = string.Empty;
    public Guid StructureId { get; set; }
    /// <summary>
    /// Structure dont le poste lit la planification ; null quand aucun périmètre n'est fixé.
    /// </summary>
    public Guid? PerimetreLectureStructureId { get; set; }
    public bool EstChefStructure { get; set; }
    /// <summary>
    /// Liste des attributions encodée en un seul texte par <see cref="Organization.AttributionsCodec"/>.
    /// </summary>
    public string Attributions { get; set; } = string.Empty;
    public bool EstActif { get; set; } = true;
    public int OrdreAffichage { get; set; }

    public StructureOrganisationnelle? Structure { get; set; }
    public StructureOrganisationnelle? PerimetreLecture { get; set; }
}
