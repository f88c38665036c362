/*
 * Keeps a local copy of a remote messaging directory, pins each user's public keys, and derives
 * recipient lists and allowed message types from the organisation tree. SynchroniserAsync pulls
 * directory entries, then walks every stored entry through EpinglerAsync to pin new keys or record
 * changed ones as pending. Search and recipient groups are both built by CorrespondantsAsync,
 * which joins stored entries with the organisation and the pinned keys supplied by the shared
 * context. A changed key stays pending until AccepterNouvelleCleAsync promotes it, marks it
 * verified and clears the message cursor in the account's fetch state.
 */
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Contracts.Messagerie;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Messagerie;
using LanbeLia.Domain.Models;

namespace LanbeLia.Application.Messagerie;

public sealed class AnnuaireMessagerieService : IAnnuaireMessagerieService
{
    /// <summary>
    /// Subtracted from the newest local MajLe so entries updated close to the last sync are fetched
    /// again; a newest entry at 10:00 UTC asks for changes since 08:00 UTC.
    /// </summary>
    private static readonly TimeSpan MargeAnnuaire = TimeSpan.FromHours(2);

    private readonly ContexteMessagerie _contexte;
    private readonly IMessagerieRepository _depot;
    private readonly IAnnuaireDistant _annuaire;
    private readonly ICryptoMessagerie _crypto;
    private readonly TimeProvider _horloge;

    public AnnuaireMessagerieService(
        ContexteMessagerie contexte,
        IMessagerieRepository depot,
        IAnnuaireDistant annuaire,
        ICryptoMessagerie crypto,
        TimeProvider horloge)
    {
        _contexte = contexte;
        _depot = depot;
        _annuaire = annuaire;
        _crypto = crypto;
        _horloge = horloge;
    }

    public async Task SynchroniserAsync(CancellationToken cancellationToken = default)
    {
        var locales = await _depot.ListerAnnuaireAsync(cancellationToken);

        // An empty local directory gives null, which requests a full listing. MajLe is stored as
        // UtcDateTime by VersLocale, so SpecifyKind labels it UTC before it becomes an offset.
        var depuis = locales.Count == 0
            ? (DateTimeOffset?)null
            : new DateTimeOffset(DateTime.SpecifyKind(locales.Max(f => f.MajLe), DateTimeKind.Utc)) - MargeAnnuaire;

        var recues = (await _annuaire.ListerAsync(depuis, cancellationToken))
            .Select(VersLocale)
            .ToList();

        // A full listing replaces the whole directory, while an incremental listing holds only
        // changed entries and is merged.
        if (depuis is null)
            await _depot.RemplacerAnnuaireAsync(recues, cancellationToken);
        else
            await _depot.FusionnerAnnuaireAsync(recues, cancellationToken);

        // The directory is re-read after writing so that pinning covers every stored entry, not
        // just those just received; entries lacking either key are skipped.
        var epinglees = await _contexte.ClesEpingleesAsync(cancellationToken);
        var toutes = await _depot.ListerAnnuaireAsync(cancellationToken);
        foreach (var fiche in toutes)
        {
            if (fiche == null || fiche.ChiffrementSpki == null || fiche.SignatureSpki == null)
                continue;
            await EpinglerAsync(fiche.UtilisateurId, new ClesPubliques(fiche.ChiffrementSpki, fiche.SignatureSpki),
                epinglees.GetValueOrDefault(fiche.UtilisateurId), cancellationToken);
        }
    }

    /// <summary>
    /// When the remote entry has no keys, both SPKI fields are null and the entry is stored but
    /// never pinned.
    /// </summary>
    private static FicheAnnuaireLocale VersLocale(FicheAnnuaire f) => new()
    {
        UtilisateurId = f.UtilisateurId,
        CompteId = f.CompteId,
        NomAffiche = f.NomAffiche,
        Grade = f.Grade,
        PosteId = f.PosteId,
        EstActif = f.EstActif,
        ChiffrementSpki = f.Cles?.ChiffrementSpki,
        SignatureSpki = f.Cles?.SignatureSpki,
        MajLe = f.MajLe.UtcDateTime
    };

    public async Task<IReadOnlyList<CorrespondantDto>> RechercherAsync(string texte, CancellationToken cancellationToken = default)
    {
        var correspondants = await CorrespondantsAsync(cancellationToken);

        if (string.IsNullOrWhiteSpace(texte))
            return correspondants;

        // Each space-separated term must match at least one of the five fields, ignoring case in
        // the current culture; "chef dir" matches a grade containing "chef" with a structure sigle
        // "DIR".
        var termes = texte.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return correspondants
            .Where(c => termes.All(t =>
                Contient(c.NomAffiche, t) || Contient(c.Grade, t) || Contient(c.PosteCode, t) ||
                Contient(c.PosteIntitule, t) || Contient(c.StructureSigle, t)))
            .ToList();
    }

    public async Task<IReadOnlyList<GroupeDestinatairesDto>> GroupesAsync(CancellationToken cancellationToken = default)
    {
        var organisation = await _contexte.OrganisationAsync(cancellationToken);
        // Only correspondents with a pinned key can be offered as group members.
        var correspondants = (await CorrespondantsAsync(cancellationToken))
            .Where(c => c.PeutRecevoir)
            .ToList();

        var maPosition = organisation.Postes.GetValueOrDefault(_contexte.PosteId);
        // If the current post is not in the organisation, no group can be placed, so none is
        // returned.
        if (maPosition is null)
            return Array.Empty<GroupeDestinatairesDto>();

        var maStructure = maPosition.StructureId;

        // A correspondent may belong to several groups. The subordinate-chiefs group reaches only
        // structures whose direct parent is mine, and the chain group keeps only structure chiefs
        // above me.
        var groupes = new List<GroupeDestinatairesDto>
        {
            Groupe("Ma structure", correspondants.Where(c => organisation.Postes.TryGetValue(c.PosteId, out var p) && p.StructureId == maStructure)),
            Groupe("Chefs des structures subordonnées",
                correspondants.Where(c =>
                    organisation.Postes.TryGetValue(c.PosteId, out var p) && p.EstChefStructure &&
                    organisation.Structures.TryGetValue(p.StructureId, out var s) && s.ParentId == maStructure)),
            Groupe("Tous mes subordonnés",
                correspondants.Where(c => organisation.Sens(_contexte.PosteId, c.PosteId) == SensHierarchique.Descendant)),
            Groupe("Ma chaîne hiérarchique",
                correspondants.Where(c =>
                    organisation.Sens(_contexte.PosteId, c.PosteId) == SensHierarchique.Montant &&
                    organisation.Postes.TryGetValue(c.PosteId, out var p) && p.EstChefStructure))
        };

        // Empty groups are dropped, so the result may hold fewer than four groups.
        return groupes.Where(g => g.Membres.Count > 0).ToList();
    }

    public async Task<IReadOnlyList<string>> TypesAutorisesAsync(IReadOnlyList<string> destinataires, CancellationToken cancellationToken = default)
    {
        var organisation = await _contexte.OrganisationAsync(cancellationToken);
        var annuaire = await _contexte.AnnuaireAsync(cancellationToken);

        // Recipients missing from the directory count as Transverse rather than being dropped, so
        // they still constrain the allowed types.
        var sens = destinataires
            .Select(id => annuaire.TryGetValue(id, out var fiche) ? organisation.Sens(_contexte.PosteId, fiche.PosteId) : SensHierarchique.Transverse)
            .ToList();

        // The rule receives one direction per recipient, in the order given, and the allowed types
        // come back as their enum names.
        return RegleHierarchieMessages.TypesAutorises(sens).Select(t => t.ToString()).ToList();
    }

    /// <summary>
    /// Returns null when the user has no pinned key. With nouvelle set, the fingerprint of the
    /// pending keys is returned only when the pin is in conflict; otherwise the stored fingerprint
    /// is returned.
    /// </summary>
    public async Task<string?> EmpreinteAsync(string utilisateurId, bool nouvelle = false, CancellationToken cancellationToken = default)
    {
        var epinglees = await _contexte.ClesEpingleesAsync(cancellationToken);
        if (!epinglees.TryGetValue(utilisateurId, out var cle))
            return null;

        return nouvelle && cle.EstEnConflit
            ? _crypto.Empreinte(new ClesPubliques(cle.NouvelleChiffrementSpki!, cle.NouvelleSignatureSpki!))
            : cle.Empreinte;
    }

    public async Task AccepterNouvelleCleAsync(string utilisateurId, CancellationToken cancellationToken = default)
    {
        var epinglees = await _contexte.ClesEpingleesAsync(cancellationToken);
        // Throws when the user has no pin or the pin has no conflict recorded.
        if (!epinglees.TryGetValue(utilisateurId, out var cle) || !cle.EstEnConflit)
            throw new DomainException("Aucune nouvelle clé n'est en attente pour ce correspondant.");

        cle.ChiffrementSpki = cle.NouvelleChiffrementSpki!;
        cle.SignatureSpki = cle.NouvelleSignatureSpki!;
        cle.Empreinte = _crypto.Empreinte(new ClesPubliques(cle.ChiffrementSpki, cle.SignatureSpki));
        cle.NouvelleChiffrementSpki = null;
        cle.NouvelleSignatureSpki = null;
        // The accepted keys become the pinned keys, the fingerprint is recomputed from them, and
        // the pending fields are cleared.
        cle.EstVerifiee = true;

        await _depot.EnregistrerCleEpingleeAsync(cle, cancellationToken);

        // This runs only after the pin is saved; the fetch state is then saved with a null message
        // cursor.
        var etat = await _depot.GetEtatReleveAsync(_contexte.CompteId, cancellationToken);
        etat.CurseurMessages = null;
        await _depot.EnregistrerEtatReleveAsync(etat, cancellationToken);
    }

    /// <summary>
    /// There are three cases. An unknown user gets a new pin with its fingerprint and first-seen
    /// time. Identical keys with no conflict need no write. Otherwise the pinned keys are kept and
    /// only the pending fields change.
    /// </summary>
    private async Task EpinglerAsync(string utilisateurId, ClesPubliques cles, CleEpinglee? existante, CancellationToken cancellationToken)
    {
        if (existante is null)
        {
            await _depot.EnregistrerCleEpingleeAsync(new CleEpinglee
            {
                CompteId = _contexte.CompteId,
                UtilisateurId = utilisateurId,
                ChiffrementSpki = cles.ChiffrementSpki,
                SignatureSpki = cles.SignatureSpki,
                Empreinte = _crypto.Empreinte(cles),
                DatePremiereVue = _horloge.GetUtcNow().UtcDateTime
            }, cancellationToken);
            return;
        }

        // Keys are compared byte by byte by content, not by array reference.
        var inchangee = existante.ChiffrementSpki.AsSpan().SequenceEqual(cles.ChiffrementSpki) &&
                        existante.SignatureSpki.AsSpan().SequenceEqual(cles.SignatureSpki);

        if (inchangee && !existante.EstEnConflit)
            return;

        // Pending keys are cleared when the directory again shows the pinned keys, and set to the
        // received keys when they differ.
        existante.NouvelleChiffrementSpki = inchangee ? null : cles.ChiffrementSpki;
        existante.NouvelleSignatureSpki = inchangee ? null : cles.SignatureSpki;
        await _depot.EnregistrerCleEpingleeAsync(existante, cancellationToken);
    }

    /// <summary>
    /// Inactive entries, the current user and posts missing from the organisation are filtered out,
    /// so the Postes indexer below always finds its key.
    /// </summary>
    private async Task<List<CorrespondantDto>> CorrespondantsAsync(CancellationToken cancellationToken)
    {
        var organisation = await _contexte.OrganisationAsync(cancellationToken);
        var epinglees = await _contexte.ClesEpingleesAsync(cancellationToken);
        var moi = _contexte.UtilisateurId;

        return (await _depot.ListerAnnuaireAsync(cancellationToken))
            .Where(f => f.EstActif && f.UtilisateurId != moi && organisation.Postes.ContainsKey(f.PosteId))
            .Select(f =>
            {
                var poste = organisation.Postes[f.PosteId];
                epinglees.TryGetValue(f.UtilisateurId, out var cle);
                return new CorrespondantDto
                {
                    UtilisateurId = f.UtilisateurId,
                    NomAffiche = f.NomAffiche,
                    Grade = f.Grade,
                    PosteId = poste.Id,
                    PosteCode = poste.Code,
                    PosteIntitule = poste.Intitule,
                    StructureSigle = organisation.SigleDe(poste.Id),
                    PeutRecevoir = cle is not null,
                    CleEnConflit = cle?.EstEnConflit ?? false,
                    Sens = LibelleRelation(organisation.Sens(_contexte.PosteId, poste.Id))
                };
            })
            .OrderBy(c => c.StructureSigle, StringComparer.CurrentCulture)
            .ThenBy(c => c.NomAffiche, StringComparer.CurrentCulture)
            .ToList();
    }

    private static GroupeDestinatairesDto Groupe(string libelle, IEnumerable<CorrespondantDto> membres) => new()
    {
        Libelle = libelle,
        Membres = membres.ToList()
    };

    /// <summary>
    /// Any direction other than descending or upward, Transverse included, is labelled
    /// "Transverse".
    /// </summary>
    private static string LibelleRelation(SensHierarchique sens) => sens switch
    {
        SensHierarchique.Descendant => "Subordonné",
        SensHierarchique.Montant => "Supérieur",
        _ => "Transverse"
    };

    /// <summary>
    /// A null field never matches a term.
    /// </summary>
    private static bool Contient(string? valeur, string terme)
        => valeur is not null && valeur.Contains(terme, StringComparison.CurrentCultureIgnoreCase);
}
