/*
 * Reads and writes planned activity lines with their Responsables links through EF Core. Reads use
 * no tracking and include Responsables; each write saves at once. UpdateAsync and DeleteAsync
 * reload the tracked row by Id instead of attaching the caller's instance, so the object passed in
 * stays outside the context.
 */
using Microsoft.EntityFrameworkCore;
using LanbeLia.Application.Abstractions;
using LanbeLia.Domain.Models;
using LanbeLia.Infrastructure.Data;

namespace LanbeLia.Infrastructure.Persistence;

public sealed class SqliteLigneActiviteRepository : ILigneActiviteRepository
{
    private readonly PlanificationDbContext _db;

    public SqliteLigneActiviteRepository(PlanificationDbContext db) => _db = db;

    /// <summary>
    /// Returns the lines sorted by CodeHierarchique, detached from the context, so edits made to
    /// the results are not persisted by a later SaveChangesAsync.
    /// </summary>
    public async Task<IReadOnlyList<LigneActivitePlanifiee>> ListAsync(CancellationToken cancellationToken = default) =>
        await _db.Activites.AsNoTracking()
            .Include(a => a.Responsables)
            .OrderBy(a => a.CodeHierarchique)
            .ToListAsync(cancellationToken);

    /// <summary>
    /// Yields null when no line has this Id.
    /// </summary>
    public Task<LigneActivitePlanifiee?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default) =>
        _db.Activites.AsNoTracking()
            .Include(a => a.Responsables)
            .FirstOrDefaultAsync(a => a.Id == id, cancellationToken);

    public async Task AddAsync(LigneActivitePlanifiee ligne, CancellationToken cancellationToken = default)
    {
        _db.Activites.Add(ligne);
        await _db.SaveChangesAsync(cancellationToken);
    }

    public async Task UpdateAsync(LigneActivitePlanifiee ligne, CancellationToken cancellationToken = default)
    {
        // Loads the tracked row and its link rows; a missing Id throws before anything is changed.
        var existing = await _db.Activites
            .Include(a => a.Responsables)
            .FirstOrDefaultAsync(a => a.Id == ligne.Id, cancellationToken)
            ?? throw new InvalidOperationException($"Activité {ligne.Id} introuvable.");

        // Fields are copied one by one onto the stored row; its Id is never overwritten.
        existing.NomenclatureId = ligne.NomenclatureId;
        existing.StructureProprietaireId = ligne.StructureProprietaireId;
        existing.CodeHierarchique = ligne.CodeHierarchique;
        existing.CategorieTitre = ligne.CategorieTitre;
        existing.Activite = ligne.Activite;
        existing.TacheDetail = ligne.TacheDetail;
        existing.StructureResponsable = ligne.StructureResponsable;
        existing.IndicateurPerformance = ligne.IndicateurPerformance;
        existing.UniteMesure = ligne.UniteMesure;
        existing.CibleReference = ligne.CibleReference;
        existing.MoyensVerification = ligne.MoyensVerification;
        existing.SourceFonds = ligne.SourceFonds;
        existing.MoisPlanifies = ligne.MoisPlanifies;
        existing.CibleT1 = ligne.CibleT1;
        existing.CibleT2 = ligne.CibleT2;
        existing.CibleT3 = ligne.CibleT3;
        existing.CibleT4 = ligne.CibleT4;
        existing.ResultatAttenduPeriode = ligne.ResultatAttenduPeriode;
        existing.ResultatObtenuPeriode = ligne.ResultatObtenuPeriode;
        existing.SourceVerificationObtenue = ligne.SourceVerificationObtenue;
        existing.Statut = ligne.Statut;
        existing.CommentairesJustificatifs = ligne.CommentairesJustificatifs;

        // Link rows are replaced wholesale: the old ones are marked for deletion, and one new row
        // is built per entry of ligne.Responsables, keeping only its StructureId and pointing
        // LigneId at the stored row. With two incoming entries, the save deletes all previous
        // links and inserts two.
        _db.LigneResponsables.RemoveRange(existing.Responsables);
        existing.Responsables = ligne.Responsables
            .Select(r => new LigneActiviteResponsable { LigneId = existing.Id, StructureId = r.StructureId })
            .ToList();

        await _db.SaveChangesAsync(cancellationToken);
    }

    public async Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var e = await _db.Activites.Include(a => a.Responsables)
            .FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
        // An unknown Id is ignored rather than reported.
        if (e is null) return;
        _db.Activites.Remove(e);
        await _db.SaveChangesAsync(cancellationToken);
    }
}
