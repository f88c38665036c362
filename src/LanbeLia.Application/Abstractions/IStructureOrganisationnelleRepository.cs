/*
 * Persistence for organisational structures: list, lookup by id, add, single and batch updates,
 * and the highest display order found under a given parent.
 */
using LanbeLia.Domain.Models;

namespace LanbeLia.Application.Abstractions;

public interface IStructureOrganisationnelleRepository
{
    Task<IReadOnlyList<StructureOrganisationnelle>> ListAsync(CancellationToken cancellationToken = default);
    Task<StructureOrganisationnelle?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task AddAsync(StructureOrganisationnelle structure, CancellationToken cancellationToken = default);
    Task UpdateAsync(StructureOrganisationnelle structure, CancellationToken cancellationToken = default);
    Task UpdateRangeAsync(IReadOnlyCollection<StructureOrganisationnelle> structures, CancellationToken cancellationToken = default);
    /// <summary>
    /// parentId is nullable, so the query can also target structures that have no parent.
    /// </summary>
    Task<int> MaxOrdreAffichageAsync(Guid? parentId, CancellationToken cancellationToken = default);
}
