using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Planning;

namespace LanbeLia.Domain.Models;

/// <summary>
/// Ligne du plan annuel : tâche rattachée à la nomenclature, indicateur, cibles trimestrielles, mois
/// planifiés et résultats de l'évaluation.
/// </summary>
public sealed class LigneActivitePlanifiee
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid? NomenclatureId { get; set; }
    public Guid? StructureProprietaireId { get; set; }
    /// <summary>
    /// Copie du code complet de l'élément de nomenclature (ex. <c>1.1.1</c>).
    /// </summary>
    public string CodeHierarchique { get; set; } = string.Empty;
    public string CategorieTitre { get; set; } = string.Empty;
    public string Activite { get; set; } = string.Empty;
    public string TacheDetail { get; set; } = string.Empty;
    /// <summary>
    /// Sigles des structures responsables, en texte libre (ex. <c>DIAA, BA</c>).
    /// </summary>
    public string StructureResponsable { get; set; } = string.Empty;
    public string IndicateurPerformance { get; set; } = string.Empty;
    public string UniteMesure { get; set; } = "Nombre";
    public string CibleReference { get; set; } = string.Empty;
    public string MoyensVerification { get; set; } = string.Empty;
    public string SourceFonds { get; set; } = string.Empty;
    /// <summary>
    /// Mois planifiés au format de <see cref="MoisPlanifiesCodec"/> (ex. <c>J,F,M</c>).
    /// </summary>
    public string MoisPlanifies { get; set; } = string.Empty;
    public int CibleT1 { get; set; }
    public int CibleT2 { get; set; }
    public int CibleT3 { get; set; }
    public int CibleT4 { get; set; }
    public int ResultatAttenduPeriode { get; set; }
    public int ResultatObtenuPeriode { get; set; }
    public string SourceVerificationObtenue { get; set; } = string.Empty;
    public StatutExecution Statut { get; set; } = StatutExecution.NonCommence;
    public string CommentairesJustificatifs { get; set; } = string.Empty;

    public ElementNomenclature? Nomenclature { get; set; }
    public StructureOrganisationnelle? StructureProprietaire { get; set; }
    public ICollection<LigneActiviteResponsable> Responsables { get; set; } = new List<LigneActiviteResponsable>();

    /// <summary>
    /// Cible de l'année : somme des quatre cibles trimestrielles. Non stockée.
    /// </summary>
    public int CibleAnnuelle => CibleT1 + CibleT2 + CibleT3 + CibleT4;

    /// <summary>
    /// Mois planifiés lus depuis <see cref="MoisPlanifies"/>. Non stockés.
    /// </summary>
    public IReadOnlySet<PeriodiciteMois> MoisActifs => MoisPlanifiesCodec.Deserialize(MoisPlanifies);

    /// <summary>
    /// Vrai si le mois fait partie des mois planifiés de la ligne.
    /// </summary>
    public bool EstPlanifieeEn(PeriodiciteMois mois) => MoisActifs.Contains(mois);
}
