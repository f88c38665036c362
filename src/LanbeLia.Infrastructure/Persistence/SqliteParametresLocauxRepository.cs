/*
 * Stores the local settings as a single row, reading and writing only the one with Id 1. Reading
 * returns a detached copy and throws a DomainException if the row was never created; saving
 * inserts or updates that row and then detaches it.
 */
using Microsoft.EntityFrameworkCore;
using LanbeLia.Application.Abstractions;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Infrastructure.Data;

namespace LanbeLia.Infrastructure.Persistence;

public sealed class SqliteParametresLocauxRepository : IParametresLocauxRepository
{
    private readonly PlanificationDbContext _db;

    public SqliteParametresLocauxRepository(PlanificationDbContext db) => _db = db;

    public async Task<ParametresLocaux> GetAsync(CancellationToken cancellationToken = default) =>
        await _db.Parametres.AsNoTracking().FirstOrDefaultAsync(x => x.Id == 1, cancellationToken)
        ?? throw new DomainException("Paramètres locaux absents. Exécutez les migrations EF.");

    public async Task SaveAsync(ParametresLocaux parametres, CancellationToken cancellationToken = default)
    {
        // The caller's object is forced to Id 1, so whatever Id it carried is overwritten.
        parametres.Id = 1;
        var existing = await _db.Parametres.FirstOrDefaultAsync(x => x.Id == 1, cancellationToken);
        if (existing is null)
        {
            // First save: the incoming instance itself is inserted; later saves copy its fields
            // onto the stored row instead.
            _db.Parametres.Add(parametres);
        }
        else
        {
            existing.StructureActiveId = parametres.StructureActiveId;
            existing.AnneePlanification = parametres.AnneePlanification;
            existing.Lieu = parametres.Lieu;
            existing.PrefixeReference = parametres.PrefixeReference;
            existing.PosteActifId = parametres.PosteActifId;
        }
        try
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
        finally
        {
            // Aucune instance suivie : chaque sauvegarde recharge l'entité depuis la base,
            // ce qui garantit une lecture sans cache du contexte local.
            _db.Entry(existing ?? parametres).State = EntityState.Detached;
        }
    }
}
