/*
 * Immutable data-transfer shape for one planned activity line: every property is init-only, so
 * values are fixed once the object initializer completes, and each required member must be
 * supplied there or the code does not compile.
 */
using System;
using System.Collections.Generic;

namespace LanbeLia.Contracts.Planning;

public sealed class LigneActivitePlanifieeDto
{
    public required System.Guid Id { get; init; }

    /// <summary>
    /// Optional, unlike Id: these two Guids stay null when not set.
    /// </summary>
    public System.Guid? NomenclatureId { get; init; }

    public System.Guid? StructureProprietaireId { get; init; }

    public required string CodeHierarchique { get; init; }

    public required string CategorieTitre { get; init; }

    public required string Activite { get; init; }

    public required string TacheDetail { get; init; }

    public required string StructureResponsable { get; init; }

    public required string IndicateurPerformance { get; init; }

    public required string UniteMesure { get; init; }

    public required string CibleReference { get; init; }

    public required string MoyensVerification { get; init; }

    public required string SourceFonds { get; init; }

    public required string MoisPlanifies { get; init; }

    /// <summary>
    /// The four quarterly targets are plain ints with no range check here, so zero or negative
    /// values pass through unchanged.
    /// </summary>
    public required int CibleT1 { get; init; }

    public required int CibleT2 { get; init; }

    public required int CibleT3 { get; init; }

    public required int CibleT4 { get; init; }

    public required int ResultatAttenduPeriode { get; init; }

    public required int ResultatObtenuPeriode { get; init; }

    public required string SourceVerificationObtenue { get; init; }

    public required string Statut { get; init; }

    public required string CommentairesJustificatifs { get; init; }

    /// <summary>
    /// Defaults to an empty array when not set, so readers get an empty list rather than null in
    /// that case.
    /// </summary>
    public IReadOnlyList<System.Guid> ResponsableIds { get; init; } = Array.Empty<System.Guid>();
}
