/*
 * Create, read, update and delete contract for planned activity lines, addressed by Guid and
 * returned as LigneActivitePlanifieeDto.
 */
using LanbeLia.Contracts.Planning;

namespace LanbeLia.Application.Services;

public interface ILigneActiviteService
{
    Task<IReadOnlyList<LigneActivitePlanifieeDto>> ListAsync(CancellationToken cancellationToken = default);

    Task<LigneActivitePlanifieeDto> GetByIdAsync(
        Guid id,
        CancellationToken cancellationToken = default);

    Task<LigneActivitePlanifieeDto> CreateAsync(
        CreateLigneActiviteRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Update takes its own request type plus the id of the line, while create takes only a
    /// request.
    /// </summary>
    Task<LigneActivitePlanifieeDto> UpdateAsync(
        Guid id,
        UpdateLigneActiviteRequest request,
        CancellationToken cancellationToken = default);

    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
