using Microsoft.EntityFrameworkCore;
using LanbeLia.Application.Abstractions;
using LanbeLia.Domain.Models;
using LanbeLia.Infrastructure.Data;

namespace LanbeLia.Infrastructure.Persistence;

/// <summary>
/// Persistance des tâches personnelles d'un collaborateur : ses tâches et leurs étapes.
/// Les lectures se font sans suivi (AsNoTracking) ; après chaque écriture, les entités
/// concernées sont détachées du change tracker afin qu'aucun objet retourné par ce
/// dépôt ne reste suivi et ne pollue une écriture ultérieure. UpdateAsync charge
/// toujours l'objet suivi à modifier directement depuis le contexte.
/// </summary>
public sealed class SqliteTachePersonnelleRepository : ITachePersonnelleRepository
{
    private readonly PlanificationDbContext _db;

    public SqliteTachePersonnelleRepository(PlanificationDbContext db)
    {
        _db = db;
    }

    public async Task<IReadOnlyList<TachePersonnelle>> ListByPostesAsync(IReadOnlyCollection<Guid> posteIds, CancellationToken cancellationToken = default)
    {
        // An empty list returns early and skips the round trip. The result is the same as an empty
        // IN clause.
        if (posteIds.Count == 0)
            return [];

        return await _db.TachesPersonnelles
            .AsNoTracking()
            .Include(x => x.Etapes)
            .Where(x => posteIds.Contains(x.PosteProprietaireId))
            .ToListAsync(cancellationToken);
    }

    public Task<TachePersonnelle?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return _db.TachesPersonnelles
            .AsNoTracking()
            .Include(x => x.Etapes)
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
    }

    public async Task AddAsync(TachePersonnelle tache, CancellationToken cancellationToken = default)
    {
        try
        {
            _db.TachesPersonnelles.Add(tache);
            await _db.SaveChangesAsync(cancellationToken);
        }
        finally
        {
            // Le graphe a été ajouté au contexte ; on le détache car les lectures de
            // ce dépôt sont en AsNoTracking.
            Detacher(tache);
        }
    }

    /// <summary>
    /// The update always starts from a freshly loaded tracked instance with its steps, never from
    /// the object passed in.
    /// </summary>
    public async Task UpdateAsync(TachePersonnelle tache, CancellationToken cancellationToken = default)
    {
        // On travaille sur une instance suivie créée par ce contexte, chargée depuis la base
        // (jamais un objet détaché reçu d'un autre contexte), puis on le détache à la fin.
        var existing = await _db.TachesPersonnelles
            .Include(x => x.Etapes)
            .FirstOrDefaultAsync(x => x.Id == tache.Id, cancellationToken)
            ?? throw new InvalidOperationException($"Tâche {tache.Id} introuvable.");

        // The finally block detaches the task even when the save fails, so a failed update leaves
        // no tracked leftovers for the next call.
        try
        {
            await AppliquerEtSauverAsync(existing, tache, cancellationToken);
        }
        finally
        {
            Detacher(existing);
        }
    }

    private async Task AppliquerEtSauverAsync(TachePersonnelle existing, TachePersonnelle tache, CancellationToken cancellationToken)
    {
        existing.Titre = tache.Titre;
        existing.Description = tache.Description;
        existing.DonneurOrdre = tache.DonneurOrdre;
        existing.Reference = tache.Reference;
        existing.Priorite = tache.Priorite;
        existing.Statut = tache.Statut;
        existing.DateEcheance = tache.DateEcheance;
        existing.DateCloture = tache.DateCloture;

        SynchroniserEtapes(existing, tache.Etapes);

        await _db.SaveChangesAsync(cancellationToken);
    }

    public async Task<bool> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var existing = await _db.TachesPersonnelles.FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
        if (existing is null)
            return false;

        try
        {
            _db.TachesPersonnelles.Remove(existing);
            await _db.SaveChangesAsync(cancellationToken);
            return true;
        }
        finally
        {
            Detacher(existing);
        }
    }

    /// <summary>Détache la tâche et ses étapes du change tracker pour éviter qu'un objet retourné
    /// ici ne soit réutilisé par une écriture ultérieure.</summary>
    private void Detacher(TachePersonnelle tache)
    {
        // Entries are matched by Id and TacheId, not by reference, so steps created in
        // SynchroniserEtapes are detached too. ToList is needed because changing State alters the
        // tracker while it is enumerated.
        foreach (var entry in _db.ChangeTracker.Entries()
            .Where(e => e.Entity is TachePersonnelle t && t.Id == tache.Id
                     || e.Entity is EtapeTache et && et.TacheId == tache.Id)
            .ToList())
        {
            entry.State = EntityState.Detached;
        }
    }

    /// <summary>Réconcilie la collection d'étapes persistée avec l'état souhaité (ajout, mise à jour, suppression).</summary>
    private void SynchroniserEtapes(TachePersonnelle existing, ICollection<EtapeTache> souhaitees)
    {
        // The desired steps must have distinct Ids; ToDictionary throws on a duplicate before
        // anything is changed.
        var parId = souhaitees.ToDictionary(x => x.Id);

        // ToList takes a snapshot because the loop removes items from the same collection.
        foreach (var supprimee in existing.Etapes.Where(e => !parId.ContainsKey(e.Id)).ToList())
        {
            existing.Etapes.Remove(supprimee);
            _db.TacheEtapes.Remove(supprimee);
        }

        foreach (var souhaitee in souhaitees)
        {
            var courante = existing.Etapes.FirstOrDefault(e => e.Id == souhaitee.Id);
            if (courante is null)
            {
                // A copy is tracked, not the caller's instance. It is added through the DbSet with
                // TacheId set explicitly, so existing.Etapes does not list it until the save.
                _db.TacheEtapes.Add(new EtapeTache
                {
                    Id = souhaitee.Id,
                    TacheId = existing.Id,
                    Libelle = souhaitee.Libelle,
                    EstFaite = souhaitee.EstFaite,
                    Ordre = souhaitee.Ordre,
                    DateFaite = souhaitee.DateFaite
                });
                continue;
            }

            // Existing steps are updated field by field. With the tracked instance, EF writes only
            // the columns that changed.
            courante.Libelle = souhaitee.Libelle;
            courante.EstFaite = souhaitee.EstFaite;
            courante.Ordre = souhaitee.Ordre;
            courante.DateFaite = souhaitee.DateFaite;
        }
    }
}
