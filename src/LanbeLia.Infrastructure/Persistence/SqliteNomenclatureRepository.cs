/*
 * Queries the nomenclature tree without tracking and inserts new elements, saving each insertion
 * immediately. The listings and the lookup by Id load only the direct Enfants of each returned
 * element, one level deep.
 */
using Microsoft.EntityFrameworkCore;
using LanbeLia.Application.Abstractions;
using LanbeLia.Domain.Models;
using LanbeLia.Infrastructure.Data;

namespace LanbeLia.Infrastructure.Persistence;

public sealed class SqliteNomenclatureRepository : INomenclatureRepository
{
    private readonly PlanificationDbContext _db;

    public SqliteNomenclatureRepository(PlanificationDbContext db) => _db = db;

    public async Task<IReadOnlyList<ElementNomenclature>> ListAsync(Guid? parentId, CancellationToken cancellationToken = default)
    {
        var query = _db.Nomenclature.AsNoTracking();
        // A null parentId selects the root elements; otherwise only the direct children of that
        // parent are returned.
        query = parentId is null ? query.Where(x => x.ParentId == null) : query.Where(x => x.ParentId == parentId);
        return await query.Include(x => x.Enfants).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Filters on Niveau across the whole tree, whatever the parent.
    /// </summary>
    public async Task<IReadOnlyList<ElementNomenclature>> ListByNiveauAsync(int niveau, CancellationToken cancellationToken = default) =>
        await _db.Nomenclature.AsNoTracking()
            .Include(x => x.Enfants)
            .Where(x => x.Niveau == niveau)
            .ToListAsync(cancellationToken);

    /// <summary>
    /// Null when the Id is unknown.
    /// </summary>
    public Task<ElementNomenclature?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default) =>
        _db.Nomenclature.AsNoTracking().Include(x => x.Enfants).FirstOrDefaultAsync(x => x.Id == id, cancellationToken);

    /// <summary>
    /// Exact match on CodeComplet; unlike GetByIdAsync, Enfants are not loaded, and null is
    /// returned when no element matches.
    /// </summary>
    public Task<ElementNomenclature?> GetByCodeAsync(string codeComplet, CancellationToken cancellationToken = default) =>
        _db.Nomenclature.AsNoTracking().FirstOrDefaultAsync(x => x.CodeComplet == codeComplet, cancellationToken);

    public async Task AddAsync(ElementNomenclature element, CancellationToken cancellationToken = default)
    {
        _db.Nomenclature.Add(element);
        await _db.SaveChangesAsync(cancellationToken);
    }
}
