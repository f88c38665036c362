/*
 * Read-only access to job positions, returned without tracking.
 */
using Microsoft.EntityFrameworkCore;
using LanbeLia.Application.Abstractions;
using LanbeLia.Domain.Models;
using LanbeLia.Infrastructure.Data;

namespace LanbeLia.Infrastructure.Persistence;

public sealed class SqlitePosteEmploiRepository : IPosteEmploiRepository
{
    private readonly PlanificationDbContext _db;

    public SqlitePosteEmploiRepository(PlanificationDbContext db) => _db = db;

    /// <summary>
    /// Sorted by OrdreAffichage, with Code breaking ties: two positions sharing order 1 come out in
    /// Code order.
    /// </summary>
    public async Task<IReadOnlyList<PosteEmploi>> ListAsync(CancellationToken cancellationToken = default) =>
        await _db.Postes.AsNoTracking()
            .OrderBy(x => x.OrdreAffichage).ThenBy(x => x.Code)
            .ToListAsync(cancellationToken);

    /// <summary>
    /// Null when no position has this Id.
    /// </summary>
    public Task<PosteEmploi?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default) =>
        _db.Postes.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
}
