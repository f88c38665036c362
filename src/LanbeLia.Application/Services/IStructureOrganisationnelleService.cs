using LanbeLia.Contracts.Organization;

namespace LanbeLia.Application.Services;

/// <summary>
/// Local org structures, which are deactivated rather than deleted.
/// </summary>
public interface IStructureOrganisationnelleService
{
    /// <summary>
    /// Lists the structures.
    /// </summary>
    Task<IReadOnlyList<StructureOrganisationnelleDto>> ListAsync(
        CancellationToken cancellationToken = default);

    Task<StructureOrganisationnelleDto> GetByIdAsync(
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a structure from the request.
    /// </summary>
    Task<StructureOrganisationnelleDto> CreateAsync(
        CreateStructureRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the structure identified by id.
    /// </summary>
    Task<StructureOrganisationnelleDto> UpdateAsync(
        Guid id,
        UpdateStructureRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Keeps the structure and its identifier while marking it inactive.
    /// </summary>
    Task DeactivateAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Monte d'un rang (-1) ou descend d'un rang (+1) la structure parmi ses frères du même
    /// parent. Sans effet s'il n'y a pas de voisine dans la direction demandée.
    /// </summary>
    Task MoveAsync(
        Guid id,
        int direction,
        CancellationToken cancellationToken = default);
}
