/*
 * Moves planned activity lines between the entity, its DTO and the create and update requests.
 * ToDto and ToEntity copy fields one to one, with the status going through its enum name.
 * FromCreateRequest builds a new line: it fills defaults for blank text, derives the hierarchical
 * code from the task text, and derives the expected result from the reference target. ApplyUpdate
 * overwrites an existing entity in place. It keeps the current code, results, evidence source,
 * comments and status whenever the request leaves them blank or absent.
 */
using LanbeLia.Contracts.Planning;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Planning;

namespace LanbeLia.Application.Mapping;

public static class LigneActiviteMapper
{
    /// <summary>
    /// Status is exposed as its enum name, and responsibles are flattened to their structure ids.
    /// </summary>
    public static LigneActivitePlanifieeDto ToDto(LigneActivitePlanifiee ligne) => new()
    {
        Id = ligne.Id,
        NomenclatureId = ligne.NomenclatureId,
        StructureProprietaireId = ligne.StructureProprietaireId,
        CodeHierarchique = ligne.CodeHierarchique,
        CategorieTitre = ligne.CategorieTitre,
        Activite = ligne.Activite,
        TacheDetail = ligne.TacheDetail,
        StructureResponsable = ligne.StructureResponsable,
        IndicateurPerformance = ligne.IndicateurPerformance,
        UniteMesure = ligne.UniteMesure,
        CibleReference = ligne.CibleReference,
        MoyensVerification = ligne.MoyensVerification,
        SourceFonds = ligne.SourceFonds,
        MoisPlanifies = ligne.MoisPlanifies,
        CibleT1 = ligne.CibleT1,
        CibleT2 = ligne.CibleT2,
        CibleT3 = ligne.CibleT3,
        CibleT4 = ligne.CibleT4,
        ResultatAttenduPeriode = ligne.ResultatAttenduPeriode,
        ResultatObtenuPeriode = ligne.ResultatObtenuPeriode,
        SourceVerificationObtenue = ligne.SourceVerificationObtenue,
        Statut = ligne.Statut.ToString(),
        CommentairesJustificatifs = ligne.CommentairesJustificatifs,
        ResponsableIds = ligne.Responsables.Select(r => r.StructureId).ToList()
    };

    public static LigneActivitePlanifiee ToEntity(LigneActivitePlanifieeDto dto)
    {
        // The TryParse result is ignored, so a null or unknown status leaves statut at the enum's
        // zero value instead of failing.
        Enum.TryParse<StatutExecution>(dto.Statut, true, out var statut);

        return new LigneActivitePlanifiee
        {
            Id = dto.Id,
            NomenclatureId = dto.NomenclatureId,
            StructureProprietaireId = dto.StructureProprietaireId,
            CodeHierarchique = dto.CodeHierarchique,
            CategorieTitre = dto.CategorieTitre,
            Activite = dto.Activite,
            TacheDetail = dto.TacheDetail,
            StructureResponsable = dto.StructureResponsable,
            IndicateurPerformance = dto.IndicateurPerformance,
            UniteMesure = dto.UniteMesure,
            CibleReference = dto.CibleReference,
            MoyensVerification = dto.MoyensVerification,
            SourceFonds = dto.SourceFonds,
            MoisPlanifies = dto.MoisPlanifies,
            CibleT1 = dto.CibleT1,
            CibleT2 = dto.CibleT2,
            CibleT3 = dto.CibleT3,
            CibleT4 = dto.CibleT4,
            ResultatAttenduPeriode = dto.ResultatAttenduPeriode,
            ResultatObtenuPeriode = dto.ResultatObtenuPeriode,
            SourceVerificationObtenue = dto.SourceVerificationObtenue,
            Statut = statut,
            CommentairesJustificatifs = dto.CommentairesJustificatifs
        };
    }

    public static LigneActivitePlanifiee FromCreateRequest(CreateLigneActiviteRequest request)
    {
        // A blank month list means every month. Any other value is only trimmed here and is not
        // validated.
        var mois = string.IsNullOrWhiteSpace(request.MoisPlanifies)
            ? MoisPlanifiesCodec.TousLesMois
            : request.MoisPlanifies.Trim();

        return new LigneActivitePlanifiee
        {
            Id = Guid.NewGuid(),
            NomenclatureId = request.NomenclatureId,
            StructureProprietaireId = request.StructureProprietaireId,
            CodeHierarchique = string.IsNullOrWhiteSpace(request.CodeHierarchique)
                ? DeriveCode(request.TacheDetail)
                : request.CodeHierarchique.Trim(),
            CategorieTitre = request.CategorieTitre.Trim(),
            Activite = request.Activite.Trim(),
            TacheDetail = request.TacheDetail.Trim(),
            StructureResponsable = request.StructureResponsable.Trim(),
            IndicateurPerformance = request.IndicateurPerformance.Trim(),
            UniteMesure = string.IsNullOrWhiteSpace(request.UniteMesure) ? "Nombre" : request.UniteMesure.Trim(),
            CibleReference = request.CibleReference.Trim(),
            MoyensVerification = string.IsNullOrWhiteSpace(request.MoyensVerification)
                ? "Compte-rendu"
                : request.MoyensVerification.Trim(),
            SourceFonds = string.IsNullOrWhiteSpace(request.SourceFonds)
                ? "Programmation Budgétaire"
                : request.SourceFonds.Trim(),
            MoisPlanifies = mois,
            CibleT1 = request.CibleT1,
            CibleT2 = request.CibleT2,
            CibleT3 = request.CibleT3,
            CibleT4 = request.CibleT4,
            ResultatAttenduPeriode = ParseCible(request.CibleReference),
            ResultatObtenuPeriode = 0,
            Statut = StatutExecution.NonCommence
        };
    }

    public static void ApplyUpdate(LigneActivitePlanifiee entity, UpdateLigneActiviteRequest request)
    {
        var mois = string.IsNullOrWhiteSpace(request.MoisPlanifies)
            ? MoisPlanifiesCodec.TousLesMois
            : request.MoisPlanifies.Trim();

        entity.NomenclatureId = request.NomenclatureId;
        entity.StructureProprietaireId = request.StructureProprietaireId;
        // Unlike creation, a blank code keeps the stored code and does not re-derive one from the
        // task text.
        entity.CodeHierarchique = string.IsNullOrWhiteSpace(request.CodeHierarchique)
            ? entity.CodeHierarchique
            : request.CodeHierarchique.Trim();
        entity.CategorieTitre = request.CategorieTitre.Trim();
        entity.Activite = request.Activite.Trim();
        entity.TacheDetail = request.TacheDetail.Trim();
        entity.StructureResponsable = request.StructureResponsable.Trim();
        entity.IndicateurPerformance = request.IndicateurPerformance.Trim();
        // Defaults are applied again, so a blank value resets the field to its default label.
        entity.UniteMesure = string.IsNullOrWhiteSpace(request.UniteMesure) ? "Nombre" : request.UniteMesure.Trim();
        entity.CibleReference = request.CibleReference.Trim();
        entity.MoyensVerification = string.IsNullOrWhiteSpace(request.MoyensVerification)
            ? "Compte-rendu"
            : request.MoyensVerification.Trim();
        entity.SourceFonds = string.IsNullOrWhiteSpace(request.SourceFonds)
            ? "Programmation Budgétaire"
            : request.SourceFonds.Trim();
        entity.MoisPlanifies = mois;
        entity.CibleT1 = request.CibleT1;
        entity.CibleT2 = request.CibleT2;
        entity.CibleT3 = request.CibleT3;
        entity.CibleT4 = request.CibleT4;

        // Results change only when the nullable value is present, so an explicit 0 still
        // overwrites the stored value.
        if (request.ResultatAttenduPeriode is { } attendu)
        {
            entity.ResultatAttenduPeriode = attendu;
        }

        if (request.ResultatObtenuPeriode is { } obtenu)
        {
            entity.ResultatObtenuPeriode = obtenu;
        }

        // Null leaves the field unchanged, but an empty or whitespace string clears it to empty
        // after trimming.
        if (request.SourceVerificationObtenue is not null)
        {
            entity.SourceVerificationObtenue = request.SourceVerificationObtenue.Trim();
        }

        if (request.CommentairesJustificatifs is not null)
        {
            entity.CommentairesJustificatifs = request.CommentairesJustificatifs.Trim();
        }

        // An unknown status is ignored and the current one is kept, whereas ToEntity falls back to
        // the zero value.
        if (!string.IsNullOrWhiteSpace(request.Statut) &&
            Enum.TryParse<StatutExecution>(request.Statut, true, out var statut))
        {
            entity.Statut = statut;
        }
    }

    private static string DeriveCode(string tacheDetail)
    {
        // Empty entries are skipped, so leading spaces do not matter. Text with no word gives the
        // "X.X.X" placeholder, and trailing dots are stripped from the word.
        var first = tacheDetail.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        return string.IsNullOrWhiteSpace(first) ? "X.X.X" : first.Trim().TrimEnd('.');
    }

    private static int ParseCible(string cibleReference)
    {
        if (string.IsNullOrWhiteSpace(cibleReference))
            return 1;

        // Entries are trimmed, so "3 / 12" splits into two parts. The denominator is clamped to at
        // least 1, so "3/0" gives 1. Text with one part such as "/12", or with three parts, falls
        // through to the whole-string parse and usually yields 1.
        var parts = cibleReference.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length == 2 && int.TryParse(parts[1], out var denominator))
            return Math.Max(1, denominator);

        // The whole string is parsed as an integer, and values below 1 are raised to 1, so "0"
        // gives 1.
        return int.TryParse(cibleReference, out var value) ? Math.Max(1, value) : 1;
    }
}
