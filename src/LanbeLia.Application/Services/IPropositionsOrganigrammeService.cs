using LanbeLia.Contracts.Organigramme;

namespace LanbeLia.Application.Services;

/// <summary>
/// Échanges de propositions via le service de messageries. Les postes ordinaires déposent
/// les structures qu'ils ont créées hors hiérarchie et récupèrent les propositions validées,
/// sans qu'aucun endpoint n'offre de supprimer ou de remplacer une information vérifiée.
/// </summary>
public interface IPropositionsOrganigrammeService
{
    /// <summary>
    /// Submits a locally created structure as a proposal.
    /// </summary>
    Task<PropositionOrganigrammeDto> SoumettreAsync(
        SoumettrePropositionRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Proposals still waiting for a human decision.
    /// </summary>
    Task<IReadOnlyList<PropositionOrganigrammeDto>> ListerEnAttenteAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Only validated proposals, the ones Superposer adds.
    /// </summary>
    Task<IReadOnlyList<PropositionOrganigrammeDto>> ListerValideesAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// An optional title adjustment is applied on validation.
    /// </summary>
    Task ValiderAsync(
        string id,
        string? intituleAjuste = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Refuses a proposal; nothing reaches the public reference.
    /// </summary>
    Task RejeterAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>Structures approuvées d'un service de messageries, prêtes à compléter l'organigramme local.</summary>
    Task<IReadOnlyList<StructureReferentielDto>> ListerStructuresPubliquesAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Transmet les structures actives de l'organigramme local au service de messageries, pour qu'elles
    /// y soient disponibles comme parent des propositions venant d'autres postes. Sous
    /// responsabilité d'administration système : le poste est d'abord authentifié auprès du
    /// service de messageries, comme pour toute opération system_op, jamais par un secret embarqué.
    /// </summary>
    Task PublierReferentielStructuresAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Superpose les propositions validées au document sans jamais toucher aux sources
    /// d'autorité.
    /// </summary>
    OrganigrammeFichierDto Superposer(
        OrganigrammeFichierDto document,
        IReadOnlyList<PropositionOrganigrammeDto> validees);
}
