/*
 * Access to nomenclature elements as a tree: children of a given parent, all elements at one
 * level, lookup by id or by full code, and adding new elements, with no update or delete.
 */
using LanbeLia.Domain.Models;

namespace LanbeLia.Application.Abstractions;

public interface INomenclatureRepository
{
    Task<IReadOnlyList<ElementNomenclature>> ListAsync(Guid? parentId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ElementNomenclature>> ListByNiveauAsync(int niveau, CancellationToken cancellationToken = default);
    Task<ElementNomenclature?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<ElementNomenclature?> GetByCodeAsync(string codeComplet, CancellationToken cancellationToken = default);
    Task AddAsync(ElementNomenclature element, CancellationToken cancellationToken = default);
}
