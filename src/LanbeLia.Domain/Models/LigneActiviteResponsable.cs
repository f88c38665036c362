namespace LanbeLia.Domain.Models;

/// <summary>
/// Structure responsable d'une ligne d'activité (une ligne par couple ligne / structure).
/// </summary>
public sealed class LigneActiviteResponsable
{
    public Guid LigneId { get; set; }
    public Guid StructureId { get; set; }

    public LigneActivitePlanifiee? Ligne { get; set; }
    public StructureOrganisationnelle? Structure { get; set; }
}
