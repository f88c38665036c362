using LanbeLia.Contracts.Organigramme;

namespace LanbeLia.Application.Services;

/// <summary>
/// Service distant qui reçoit les propositions de structures créées hors hiérarchie centrale
/// et publie le référentiel des structures. Une proposition ne rejoint le référentiel public
/// qu'après validation humaine.
/// </summary>
public interface IPropositionsOrganigrammeDistant
{
    /// <summary>
    /// Sends a structure created outside the central hierarchy for review.
    /// </summary>
    Task SoumettrePropositionAsync(
        PropositionOrganigrammeDto proposition,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A null status lists every proposal.
    /// </summary>
    Task<IReadOnlyList<PropositionOrganigrammeDto>> ListerPropositionsAsync(
        string? statut = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Records the decision and its author; an optional title overrides the proposed one.
    /// </summary>
    Task MettreAJourPropositionAsync(
        string id,
        string statut,
        string? intitule,
        string traitePar,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Publishes the structure reference that proposals can use as a parent.
    /// </summary>
    Task PublierStructuresAsync(
        IReadOnlyList<StructureReferentielDto> structures,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads the published structure reference.
    /// </summary>
    Task<IReadOnlyList<StructureReferentielDto>> LireStructuresAsync(
        CancellationToken cancellationToken = default);
}
