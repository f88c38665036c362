using Microsoft.EntityFrameworkCore;
using LanbeLia.Application.Messagerie;
using LanbeLia.Domain.Messagerie;

namespace LanbeLia.Infrastructure.Messagerie;

/// <summary>
/// Implémentation SQLite du dépôt local de messagerie.
/// </summary>
public sealed class SqliteMessagerieRepository : IMessagerieRepository
{
    private readonly MessagerieDbContext _db;

    public SqliteMessagerieRepository(MessagerieDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Messages d'un compte, lus sans suivi, destinataires et pièces jointes inclus.
    /// </summary>
    private IQueryable<MessageLocal> Messages(Guid compteId) => _db.Messages
        .AsNoTracking()
        .Include(m => m.Destinataires)
        .Include(m => m.PiecesJointes)
        .AsSplitQuery()
        .Where(m => m.CompteId == compteId);

    /// <summary>
    /// Messages d'un dossier (ou tous si <paramref name="dossier"/> est nul), plus
    /// récents en premier. <paramref name="recherche"/> filtre l'objet, l'expéditeur
    /// et les destinataires ; la pagination est <paramref name="saut"/> /
    /// <paramref name="prise"/>.
    /// </summary>
    public async Task<IReadOnlyList<MessageLocal>> ListerAsync(
        Guid compteId, DossierMessage? dossier, string? recherche,
        int saut, int prise, CancellationToken cancellationToken = default)
    {
        IQueryable<MessageLocal> requete = Messages(compteId);
        if (dossier is { } dos)
        {
            requete = requete.Where(m => m.Dossier == dos);
        }

        if (!string.IsNullOrWhiteSpace(recherche))
        {
            // Like avec échappement explicite des caractères %, _ et \ saisis.
            string motif = "%" + EchapperLike(recherche.Trim()) + "%";
            // A message matches if the subject, sender name, sender post code or any recipient's
            // name contains the text.
            requete = requete.Where(m =>
                EF.Functions.Like(m.Objet, motif, @"\")
                || EF.Functions.Like(m.ExpediteurNom, motif, @"\")
                || EF.Functions.Like(m.ExpediteurPosteCode, motif, @"\")
                || m.Destinataires.Any(
                    d => EF.Functions.Like(d.Nom, motif, @"\")));
        }

        // Paging is applied after sorting, so pages follow the date order. A message with no
        // reception date is placed by its creation date.
        return await requete
            .OrderByDescending(m => m.DateReception ?? m.DateCreation)
            .Skip(saut)
            .Take(prise)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Messages à traiter d'un compte (réception ou archives, avec une action
    /// attendue et une action encore ouverte), triés par précédence décroissante,
    /// échéance de réponse croissante, puis réception la plus récente.
    /// </summary>
    public async Task<IReadOnlyList<MessageLocal>> ListerATraiterAsync(
        Guid compteId, CancellationToken cancellationToken = default)
    {
        // This filter must stay in step with CompterATraiterAsync, or the count and the list will
        // disagree.
        List<MessageLocal> messages = await Messages(compteId)
            .Where(m => (m.Dossier == DossierMessage.Reception
                    || m.Dossier == DossierMessage.Archives)
                && m.ActionAttendue != ActionAttendue.Aucune
                && (m.EtatAction == EtatAction.AFaire
                    || m.EtatAction == EtatAction.Acceptee))
            .ToListAsync(cancellationToken);
        // The sort runs in memory on the loaded list. A message with no reply deadline sorts after
        // every dated one within the same precedence.
        return messages
            .OrderByDescending(m => m.Precedence)
            .ThenBy(m => m.EcheanceReponse ?? DateOnly.MaxValue)
            .ThenByDescending(m => m.DateReception)
            .ToList();
    }

    public Task<MessageLocal?> GetAsync(
        Guid compteId, Guid id, CancellationToken cancellationToken = default)
        => Messages(compteId).FirstOrDefaultAsync(m => m.Id == id, cancellationToken);

    public Task<MessageLocal?> GetParMessageIdAsync(
        Guid compteId, string messageId, CancellationToken cancellationToken = default)
        => Messages(compteId).FirstOrDefaultAsync(m => m.MessageId == messageId, cancellationToken);

    /// <summary>
    /// Indique si le message est déjà en cache pour le compte, tous dossiers confondus (un
    /// message supprimé n'est plus en base).
    /// </summary>
    public Task<bool> ExisteAsync(
        Guid compteId, string messageId, CancellationToken cancellationToken = default)
        => _db.Messages.AnyAsync(
            m => m.CompteId == compteId && m.MessageId == messageId,
            cancellationToken);

    /// <summary>
    /// Une conversation entière, tous dossiers, par date de création croissante.
    /// </summary>
    public async Task<IReadOnlyList<MessageLocal>> ListerConversationAsync(
        Guid compteId, string conversationId,
        CancellationToken cancellationToken = default)
        => await Messages(compteId)
            .Where(m => m.ConversationId == conversationId)
            .OrderBy(m => m.DateCreation)
            .ToListAsync(cancellationToken);

    /// <summary>
    /// Messages envoyés créés dans <c>[envoyesApres; envoyesAvant[</c> dont au
    /// moins un destinataire est encore à l'état envoyé (aucun accusé reçu). Les copies
    /// relevées du relais (après une restauration) portent une date de réception : leurs
    /// accusés sont allés au PC d'origine, elles n'attendent rien.
    /// </summary>
    public async Task<IReadOnlyList<MessageLocal>> ListerEnSouffranceAsync(
        Guid compteId, DateTime envoyesApres, DateTime envoyesAvant,
        CancellationToken cancellationToken = default)
        => await Messages(compteId)
            .Where(
                m => m.Dossier == DossierMessage.Envoyes
                    && m.DateReception == null
                    && m.DateCreation >= envoyesApres
                    && m.DateCreation < envoyesAvant
                    && m.Destinataires.Any(d => d.Etat == EtatDistribution.Envoye))
            .ToListAsync(cancellationToken);

    /// <summary>
    /// Nombre de messages non lus du dossier de réception du compte.
    /// </summary>
    public Task<int> CompterNonLusAsync(
        Guid compteId, CancellationToken cancellationToken = default)
        => _db.Messages.CountAsync(
            m => m.CompteId == compteId
                && m.Dossier == DossierMessage.Reception
                && !m.EstLu,
            cancellationToken);

    /// <summary>
    /// Nombre de messages à traiter, mêmes critères que <see cref="ListerATraiterAsync"/>.
    /// </summary>
    public Task<int> CompterATraiterAsync(
        Guid compteId, CancellationToken cancellationToken = default) =>
        _db.Messages.CountAsync(
            m => m.CompteId == compteId
                && (m.Dossier == DossierMessage.Reception
                    || m.Dossier == DossierMessage.Archives)
                && m.ActionAttendue != ActionAttendue.Aucune
                && (m.EtatAction == EtatAction.AFaire
                    || m.EtatAction == EtatAction.Acceptee),
            cancellationToken);
    public async Task AjouterAsync(
        MessageLocal message, CancellationToken cancellationToken = default)
    {
        _db.Messages.Add(message);
        await EnregistrerAsync(cancellationToken);
    }

    public async Task MettreAJourAsync(
        MessageLocal message, CancellationToken cancellationToken = default)
    {
        // Update attaches the whole graph reachable from the message and marks it modified.
        _db.Messages.Update(message);
        await EnregistrerAsync(cancellationToken);
    }

    /// <summary>
    /// Suppression locale d'un message du compte.
    /// </summary>
    public async Task SupprimerAsync(
        Guid compteId, Guid id, CancellationToken cancellationToken = default)
    {
        await _db.Messages
            .Where(m => m.CompteId == compteId && m.Id == id)
            .ExecuteDeleteAsync(cancellationToken);
        // ExecuteDeleteAsync goes straight to the database and skips the change tracker. Clearing
        // it drops any tracked copy of the deleted row.
        _db.ChangeTracker.Clear();
    }

    /// <summary>Suppression du trousseau local du compte.</summary>
    public async Task SupprimerTrousseauAsync(
        Guid compteId, CancellationToken cancellationToken = default)
    {
        await _db.Trousseaux
            .Where(t => t.CompteId == compteId)
            .ExecuteDeleteAsync(cancellationToken);
        // This clears the tracker for the same reason as in SupprimerAsync: the bulk delete does
        // not update tracked entities.
        _db.ChangeTracker.Clear();
    }

    /// <remarks>
    /// Lecture sans suivi du trousseau du compte.
    /// </remarks>
    public Task<TrousseauLocal?> GetTrousseauAsync(
        Guid compteId, CancellationToken cancellationToken = default)
        => _db.Trousseaux.AsNoTracking()
            .FirstOrDefaultAsync(t => t.CompteId == compteId, cancellationToken);

    /// <remarks>
    /// Upsert du trousseau, unique par compte.
    /// </remarks>
    public async Task EnregistrerTrousseauAsync(
        TrousseauLocal trousseau, CancellationToken cancellationToken = default)
    {
        // AnyAsync does not track a row, so Update below can attach the given instance without a
        // key clash.
        bool existe = await _db.Trousseaux
            .AnyAsync(t => t.CompteId == trousseau.CompteId, cancellationToken);
        if (existe)
        {
            // Update writes every column from the given instance. The caller passes a complete key
            // ring, not only the changed fields.
            _db.Trousseaux.Update(trousseau);
        }
        else
        {
            _db.Trousseaux.Add(trousseau);
        }
        await EnregistrerAsync(cancellationToken);
    }

    /// <remarks>
    /// Clés épinglées du compte, sans suivi.
    /// </remarks>
    public async Task<IReadOnlyList<CleEpinglee>> ListerClesEpingleesAsync(
        Guid compteId, CancellationToken cancellationToken = default)
        => await _db.ClesEpinglees.AsNoTracking()
            .Where(c => c.CompteId == compteId)
            .ToListAsync(cancellationToken);

    /// <remarks>Upsert par clé composite (CompteId, UtilisateurId).</remarks>
    public async Task EnregistrerCleEpingleeAsync(
        CleEpinglee cle, CancellationToken cancellationToken = default)
    {
        // The existence check uses the composite key. Add is used only when no row has this
        // (CompteId, UtilisateurId) pair.
        bool existe = await _db.ClesEpinglees.AnyAsync(
            c => c.CompteId == cle.CompteId && c.UtilisateurId == cle.UtilisateurId,
            cancellationToken);
        if (existe)
        {
            _db.ClesEpinglees.Update(cle);
        }
        else
        {
            _db.ClesEpinglees.Add(cle);
        }
        await EnregistrerAsync(cancellationToken);
    }

    /// <remarks>
    /// Annuaire local intégral, sans suivi.
    /// </remarks>
    public async Task<IReadOnlyList<FicheAnnuaireLocale>> ListerAnnuaireAsync(
        CancellationToken cancellationToken = default)
        => await _db.Annuaire.AsNoTracking().ToListAsync(cancellationToken);

    /// <remarks>
    /// Remplacement intégral de l'annuaire dans une transaction : tout ou rien.
    /// </remarks>
    public async Task RemplacerAnnuaireAsync(
        IReadOnlyList<FicheAnnuaireLocale> fiches,
        CancellationToken cancellationToken = default)
    {
        // The delete and the inserts run in one transaction. If saving or committing fails,
        // disposing the transaction without a commit rolls back, and the old directory stays in
        // place.
        await using Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction
            transaction = await _db.Database.BeginTransactionAsync(cancellationToken);
        // The old directory is removed before the new entries are added. An empty list therefore
        // leaves the directory empty once committed.
        await _db.Annuaire.ExecuteDeleteAsync(cancellationToken);
        _db.Annuaire.AddRange(fiches);
        await EnregistrerAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);
    }

    /// <remarks>
    /// Fusion incrémentale : les fiches reçues sont insérées ou mettent à jour
    /// la ligne locale par UtilisateurId ; les lignes absentes du lot restent.
    /// </remarks>
    public async Task FusionnerAnnuaireAsync(
        IReadOnlyList<FicheAnnuaireLocale> fiches,
        CancellationToken cancellationToken = default)
    {
        // An empty batch changes nothing, and returning early skips the database query.
        if (fiches.Count == 0)
        {
            return;
        }

        List<string> ids = fiches.Select(f => f.UtilisateurId).ToList();
        // Only the ids are read, without tracking, so nothing is tracked when Update later
        // attaches each incoming entry.
        List<string> existants = await _db.Annuaire.AsNoTracking()
            .Where(f => ids.Contains(f.UtilisateurId))
            .Select(f => f.UtilisateurId)
            .ToListAsync(cancellationToken);
        // Each UtilisateurId is expected at most once in the batch. A second entry with the same
        // key would be attached twice in one context.
        foreach (FicheAnnuaireLocale fiche in fiches)
        {
            if (existants.Contains(fiche.UtilisateurId))
            {
                // Update marks every column of the entry as modified, so the incoming entry
                // overwrites the whole local row.
                _db.Annuaire.Update(fiche);
            }
            else
            {
                _db.Annuaire.Add(fiche);
            }
        }
        await EnregistrerAsync(cancellationToken);
    }

    /// <remarks>État de relève du compte, sans suivi ; un état vierge pour le
    /// compte s'il n'existe pas encore.</remarks>
    public async Task<EtatReleve> GetEtatReleveAsync(Guid compteId, CancellationToken cancellationToken = default)
    {
        EtatReleve? etat = await _db.EtatsReleve
            .AsNoTracking()
            .FirstOrDefaultAsync(e => e.CompteId == compteId, cancellationToken);
        // The blank state is not saved here. EnregistrerEtatReleveAsync inserts it on the first
        // save.
        if (etat is null)
        {
            etat = new EtatReleve();
            etat.CompteId = compteId;
        }

        return etat;
    }

    /// <remarks>Upsert par CompteId.</remarks>
    public async Task EnregistrerEtatReleveAsync(EtatReleve etat, CancellationToken cancellationToken = default)
    {
        // An existing row is updated in full from the given instance; otherwise a new row is
        // inserted.
        if (await _db.EtatsReleve.AnyAsync(e => e.CompteId == etat.CompteId, cancellationToken))
        {
            _db.EtatsReleve.Update(etat);
        }
        else
        {
            _db.EtatsReleve.Add(etat);
        }

        await EnregistrerAsync(cancellationToken);
    }

    /// <summary>
    /// Enregistre puis vide le change-tracker, même en cas d'échec.
    /// </summary>
    private async Task EnregistrerAsync(CancellationToken cancellationToken)
    {
        // The tracker is cleared even when saving fails. This keeps entities from a failed save
        // from being sent again on the next SaveChanges through this context.
        try
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
        finally
        {
            _db.ChangeTracker.Clear();
        }
    }

    /// <summary>
    /// The backslash must be replaced first; otherwise the backslashes added before % and _ would
    /// be doubled too. For example, "a_b\c" becomes "a\_b\\c", which matches those four characters
    /// literally.
    /// </summary>
    private static string EchapperLike(string texte)
        => texte.Replace("\\", @"\\").Replace("%", @"\%").Replace("_", @"\_");
}
