/*
 * Stores and reads user accounts through the context's Comptes set. Reads use AsNoTracking, so the
 * entities they return are not tracked by the context. Writes save and then detach the entity in a
 * finally block, so the shared context keeps no tracked account after a write, whether the save
 * succeeds or throws.
 */
using Microsoft.EntityFrameworkCore;
using LanbeLia.Application.Abstractions;
using LanbeLia.Domain.Models;
using LanbeLia.Infrastructure.Data;

namespace LanbeLia.Infrastructure.Persistence;

public sealed class SqliteCompteUtilisateurRepository(PlanificationDbContext db) : ICompteUtilisateurRepository
{
    public Task<bool> ExisteAsync(CancellationToken cancellationToken = default)
        => db.Comptes.AnyAsync(cancellationToken);

    /// <summary>
    /// Results are sorted by Identifiant in ascending order.
    /// </summary>
    public async Task<IReadOnlyList<CompteUtilisateur>> ListAsync(CancellationToken cancellationToken = default)
        => await db.Comptes.AsNoTracking().OrderBy(x => x.Identifiant).ToListAsync(cancellationToken);

    public Task<CompteUtilisateur?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
        => db.Comptes.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id, cancellationToken);

    public Task<CompteUtilisateur?> GetByIdentifiantAsync(string identifiant, CancellationToken cancellationToken = default)
        => db.Comptes.AsNoTracking().FirstOrDefaultAsync(x => x.Identifiant == identifiant, cancellationToken);

    /// <summary>
    /// After the save, or if it throws, the entity is detached so a later Add or Update of the same
    /// Id does not clash with a tracked instance.
    /// </summary>
    public async Task AddAsync(CompteUtilisateur compte, CancellationToken cancellationToken = default)
    {
        db.Comptes.Add(compte);
        try { await db.SaveChangesAsync(cancellationToken); }
        finally { db.Entry(compte).State = EntityState.Detached; }
    }

    public async Task UpdateAsync(CompteUtilisateur compte, CancellationToken cancellationToken = default)
    {
        // Loads a tracked copy to change. An unknown Id throws InvalidOperationException, so this
        // method never inserts a new account.
        var existing = await db.Comptes.FirstOrDefaultAsync(x => x.Id == compte.Id, cancellationToken)
            ?? throw new InvalidOperationException($"Compte {compte.Id} introuvable.");
        // Only the properties assigned below are saved. Id and Identifiant are not copied, so
        // changing them on the argument has no effect.
        existing.NomAffiche = compte.NomAffiche;
        existing.Grade = compte.Grade;
        existing.HashMotDePasse = compte.HashMotDePasse;
        existing.PosteEmploiId = compte.PosteEmploiId;
        existing.NiveauAdministration = compte.NiveauAdministration;
        existing.Accreditations = compte.Accreditations;
        existing.EstActif = compte.EstActif;
        existing.EchecsConsecutifs = compte.EchecsConsecutifs;
        existing.VerrouilleJusqua = compte.VerrouilleJusqua;
        existing.DoitChangerMotDePasse = compte.DoitChangerMotDePasse;
        existing.DerniereConnexion = compte.DerniereConnexion;
        try { await db.SaveChangesAsync(cancellationToken); }
        finally { db.Entry(existing).State = EntityState.Detached; }
    }
}
