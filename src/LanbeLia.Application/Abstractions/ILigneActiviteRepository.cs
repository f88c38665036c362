/*
 * Persistence contract for planned activity lines: list all, fetch one by id, add, update and
 * delete by id, each an awaitable call taking an optional cancellation token.
 */
using LanbeLia.Domain.Models;

namespace LanbeLia.Application.Abstractions;

public interface ILigneActiviteRepository
{
    Task<IReadOnlyList<LigneActivitePlanifiee>> ListAsync(CancellationToken cancellationToken = default);
    Task<LigneActivitePlanifiee?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task AddAsync(LigneActivitePlanifiee ligne, CancellationToken cancellationToken = default);
    Task UpdateAsync(LigneActivitePlanifiee ligne, CancellationToken cancellationToken = default);
    Task DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
