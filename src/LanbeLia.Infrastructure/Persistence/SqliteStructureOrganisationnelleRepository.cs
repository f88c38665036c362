/*
 * Persists organisational structures through an EF Core context. Reads run untracked. Writes save,
 * then detach the entities they tracked in a finally block, so those entities leave the context
 * even when saving fails. Updates all go through UpdateRangeAsync: it loads each tracked row by
 * id, copies the incoming fields onto it, and saves everything with one SaveChangesAsync.
 */
using Microsoft.EntityFrameworkCore;
using LanbeLia.Application.Abstractions;
using LanbeLia.Domain.Models;
using LanbeLia.Infrastructure.Data;

namespace LanbeLia.Infrastructure.Persistence;

public sealed class SqliteStructureOrganisationnelleRepository : IStructureOrganisationnelleRepository
{
    private readonly PlanificationDbContext _db;

    public SqliteStructureOrganisationnelleRepository(PlanificationDbContext db)
    {
        _db = db;
    }

    public async Task<IReadOnlyList<StructureOrganisationnelle>> ListAsync(CancellationToken cancellationToken = default)
    {
        return await _db.Structures
            .AsNoTracking()
            .OrderBy(x => x.Niveau)
            .ThenBy(x => x.OrdreAffichage)
            .ThenBy(x => x.Sigle)
            .ToListAsync(cancellationToken);
    }

    public Task<StructureOrganisationnelle?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return _db.Structures
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
    }

    public async Task AddAsync(StructureOrganisationnelle structure, CancellationToken cancellationToken = default)
    {
        _db.Structures.Add(structure);
        // Detaching in finally stops a failed insert from leaving the entity in the Added state,
        // where a later save on this context would try to insert it again.
        try { await _db.SaveChangesAsync(cancellationToken); }
        finally { _db.Entry(structure).State = EntityState.Detached; }
    }

    public Task UpdateAsync(StructureOrganisationnelle structure, CancellationToken cancellationToken = default)
        => UpdateRangeAsync([structure], cancellationToken);

    public async Task UpdateRangeAsync(IReadOnlyCollection<StructureOrganisationnelle> structures, CancellationToken cancellationToken = default)
    {
        // Records each entity as soon as it is tracked, so the finally block also detaches rows
        // loaded before a later id turns out to be missing.
        var suivies = new List<StructureOrganisationnelle>();
        try
        {
            foreach (var structure in structures)
                suivies.Add(await AppliquerAsync(structure, cancellationToken));
            // A single save covers the whole range, which EF Core runs in one transaction by
            // default; a missing id throws before anything is written.
            await _db.SaveChangesAsync(cancellationToken);
        }
        finally
        {
            foreach (var suivie in suivies)
                _db.Entry(suivie).State = EntityState.Detached;
        }
    }

    /// <summary>
    /// The row is loaded with tracking so that the property assignments below are detected as
    /// changes on save.
    /// </summary>
    private async Task<StructureOrganisationnelle> AppliquerAsync(StructureOrganisationnelle structure, CancellationToken cancellationToken)
    {
        var existing = await _db.Structures.FirstOrDefaultAsync(x => x.Id == structure.Id, cancellationToken)
            ?? throw new InvalidOperationException($"Structure {structure.Id} introuvable.");

        existing.Sigle = structure.Sigle;
        existing.Libelle = structure.Libelle;
        existing.Niveau = structure.Niveau;
        existing.TypeStructure = structure.TypeStructure;
        existing.ParentId = structure.ParentId;
        existing.EstActive = structure.EstActive;
        existing.OrdreAffichage = structure.OrdreAffichage;
        existing.Rattachement = structure.Rattachement;
        existing.Cote = structure.Cote;
        existing.EmpilementVerticalFeuilles = structure.EmpilementVerticalFeuilles;
        return existing;
    }

    public async Task<int> MaxOrdreAffichageAsync(Guid? parentId, CancellationToken cancellationToken = default)
    {
        var query = _db.Structures.AsNoTracking().Where(x => x.ParentId == parentId);
        // Returns 0 when the parent has no children; for example, children with orders 1 and 3
        // give 3.
        return await query.AnyAsync(cancellationToken) ? await query.MaxAsync(x => x.OrdreAffichage, cancellationToken) : 0;
    }
}
