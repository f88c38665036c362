/*
 * Provides the secure messaging operations for the current account: listing folders and threads,
 * opening messages and attachments, sending, and setting per-message flags. Every repository and
 * storage call is keyed by the context's account id, and ChargerAsync is the common gate that
 * turns a missing message into a DomainException. Sending runs in a fixed order: validate the
 * request, resolve recipients, check the hierarchy rule and daily quota, encrypt, save an outbox
 * copy, charge the quota, then try the deposit. Opening an unread received or archived message
 * marks it read and sends a signed read receipt. Both the deposit and the receipt use
 * EstPanneReseau to separate network failures from refusals.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Contracts.Messagerie;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Messagerie;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// La messagerie sécurisée interne : boîtes locales, chiffrement de bout en bout, accusés signés.
/// </summary>
public sealed class MessagerieService : IMessagerieService
{
    /// <summary>
    /// Pseudo-folder name that is not a DossierMessage value; ListerAsync sends it to a dedicated
    /// repository query that takes neither search text nor paging.
    /// </summary>
    public const string DossierATraiter = "ATraiter";

    /// <summary>Taille des blocs chiffrés : un bloc perdu ne coûte qu'un morceau, pas le fichier.</summary>
    public const int TailleBlocPieceJointe = 512 * 1024;

    /// <summary>
    /// Page n starts at offset n × 200, so page 2 reads messages 400 to 599. EtatAsync also reads
    /// just one page of the outbox, so its pending count stops at 200.
    /// </summary>
    private const int TaillePage = 200;
    /// <summary>
    /// Both limits count string characters and are checked by ValiderTexte; the subject is trimmed
    /// before it is counted.
    /// </summary>
    private const int ObjetLongueurMax = 256;
    private const int CorpsLongueurMax = 50_000;

    private readonly ContexteMessagerie _contexte;
    private readonly IMessagerieRepository _depot;
    private readonly ITransportMessagerie _transport;
    private readonly ICryptoMessagerie _crypto;
    private readonly IChiffrementPiecesJointes _piecesJointes;
    private readonly IStockagePiecesJointes _stockage;
    private readonly TimeProvider _horloge;
    /// <summary>
    /// Quotas and the sync window are fixed defaults, not constructor parameters.
    /// </summary>
    private readonly QuotasEnvoi _quotas = QuotasEnvoi.ParDefaut;
    private readonly FenetreSynchronisation _fenetre = FenetreSynchronisation.ParDefaut;

    public MessagerieService(
        ContexteMessagerie contexte,
        IMessagerieRepository depot,
        ITransportMessagerie transport,
        ICryptoMessagerie crypto,
        IChiffrementPiecesJointes piecesJointes,
        IStockagePiecesJointes stockage,
        TimeProvider horloge)
    {
        _contexte = contexte;
        _depot = depot;
        _transport = transport;
        _crypto = crypto;
        _piecesJointes = piecesJointes;
        _stockage = stockage;
        _horloge = horloge;
    }

    public async Task<IReadOnlyList<MessageResumeDto>> ListerAsync(
        string dossier, string? recherche = null, int page = 0,
        CancellationToken cancellationToken = default)
    {
        var compte = _contexte.CompteId;
        // Any other folder name goes through Enum.Parse, which is case-sensitive and throws
        // ArgumentException rather than DomainException for an unknown name. A negative page is
        // clamped to 0.
        var messages = dossier == DossierATraiter
            ? await _depot.ListerATraiterAsync(compte, cancellationToken)
            : await _depot.ListerAsync(
                compte,
                Enum.Parse<DossierMessage>(dossier),
                recherche,
                Math.Max(0, page) * TaillePage,
                TaillePage,
                cancellationToken);
        return messages.Select(MessagerieMapper.VersResume).ToList();
    }

    public async Task<IReadOnlyList<MessageResumeDto>> ConversationAsync(
        Guid id, CancellationToken cancellationToken = default)
    {
        var message = await ChargerAsync(id, cancellationToken);
        // The thread is found through the message's ConversationId, so any message of a
        // conversation lists the whole thread.
        var fil = await _depot.ListerConversationAsync(_contexte.CompteId, message.ConversationId, cancellationToken);
        return fil.Select(MessagerieMapper.VersResume).ToList();
    }

    public async Task<MessageDetailDto> OuvrirAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var message = await ChargerAsync(id, cancellationToken);
        // An empty protected body skips decryption and yields an empty text. Otherwise the
        // archive-protected bytes are unprotected and decoded as UTF-8.
        var corps = message.CorpsProtege.Length == 0
            ? string.Empty
            : Encoding.UTF8.GetString(_contexte.OuvrirArchive(message.CorpsProtege));

        // Only received or archived messages that are still unread qualify. The read state is
        // saved before the receipt is attempted, so a lost receipt does not block the open, and a
        // later open does not send the receipt again.
        if (message.Dossier is DossierMessage.Reception or DossierMessage.Archives
            && !message.EstLu)
        {
            message.EstLu = true;
            message.EtatDistribution = EtatDistribution.Lu;
            await _depot.MettreAJourAsync(message, cancellationToken);
            await EnvoyerAccuseLectureAsync(message, cancellationToken);
        }

        return MessagerieMapper.VersDetail(message, corps);
    }

    public async Task<byte[]> LirePieceJointeAsync(
        Guid messageId, Guid pieceJointeId, CancellationToken cancellationToken = default)
    {
        var message = await ChargerAsync(messageId, cancellationToken);
        // The attachment must belong to this message. Its stored file is archive-protected, and
        // the bytes returned are the unprotected content.
        var piece = message.PiecesJointes.FirstOrDefault(p => p.Id == pieceJointeId)
            ?? throw new DomainException("Pièce jointe introuvable.");
        var protegee = await _stockage.LireAsync(_contexte.CompteId, piece.NomFichierLocal, cancellationToken);
        return _contexte.OuvrirArchive(protegee);
    }

    public async Task<MessageResumeDto> EnvoyerAsync(
        NouveauMessageRequest demande, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(demande);
        // Each enum goes through Analyser, so an unknown or undefined value fails with a
        // DomainException naming the field. A null subject becomes empty and then fails the length
        // check.
        var type = Analyser<TypeMessage>(demande.Type, "type de message");
        var precedence = Analyser<Precedence>(demande.Precedence, "précédence");
        var classification = Analyser<Classification>(demande.Classification, "classification");
        var objet = demande.Objet?.Trim() ?? string.Empty;
        ValiderTexte(objet, demande.Corps);

        var destinataires = await ResoudreDestinatairesAsync(demande, cancellationToken);
        // Recipients are resolved first because the hierarchy rule needs each recipient's
        // direction relative to the sender's post.
        RegleHierarchieMessages.Verifier(type, destinataires.Select(d => d.Sens));

        var corps = Encoding.UTF8.GetBytes(demande.Corps ?? string.Empty);
        // Size in bytes, summed as long: a 1,000-byte UTF-8 body with two 512 KiB attachments
        // gives 1,000 + 1,048,576 = 1,049,576.
        var taille = corps.Length + demande.PiecesJointes.Sum(p => (long)p.Contenu.Length);
        var etat = await EtatDuJourAsync(cancellationToken);
        // The quota is checked against today's consumption before this message; the message itself
        // is charged later by CompterEnvoiAsync.
        _quotas.Verifier(taille, demande.PiecesJointes.Count, destinataires.Count,
            new ConsommationJour(etat.MessagesEnvoyesJour, etat.OctetsEnvoyesJour));

        // A reply inherits its parent's conversation. A new message has no conversation id and
        // later uses its own messageId as one.
        var (conversationId, reponseA) = await ConversationDeAsync(demande.EnReponseA, cancellationToken);
        // Network-wide id as 32 hex digits without hyphens, separate from the local row's Guid Id.
        var messageId = Guid.NewGuid().ToString("N");
        var maintenant = _horloge.GetUtcNow();
        var organisation = await _contexte.OrganisationAsync(cancellationToken);
        // If the sender's post is not in the organisation, the code is empty rather than an error.
        var monPosteCode = organisation.Postes.TryGetValue(_contexte.PosteId, out var mon) ? mon.Code : string.Empty;

        // Each attachment is encrypted once into 512 KiB blocks. That one result feeds the
        // encrypted payload (id, size, key, hash, block count) and the blocks that are deposited,
        // so the two always match.
        var piecesJointes = demande.PiecesJointes.Select(p => (
            Piece: p, Chiffrement: _piecesJointes.Chiffrer(p.Contenu, TailleBlocPieceJointe))).ToList();

        var charge = new ChargeMessage(
            objet, demande.Corps ?? string.Empty, type, precedence, classification,
            demande.EcheanceReponse, conversationId ?? messageId, reponseA,
            _contexte.NomAffiche, monPosteCode,
            destinataires.Select(d => new ChargeDestinataire(d.UtilisateurId, d.Nom, d.PosteCode, d.EstCopie)).ToList(),
            piecesJointes.Select(p => new ChargePieceJointe(
                p.Chiffrement.Id, NomsFichiers.Assainir(p.Piece.Nom), p.Chiffrement.Taille,
                p.Chiffrement.Cle, p.Chiffrement.Empreinte, p.Chiffrement.Blocs.Count)).ToList(),
            demande.Tache);

        var trousseau = await _contexte.TrousseauAsync(cancellationToken);
        var mesCles = await MesClesAsync(cancellationToken);
        // The sender's own public keys are added as a last recipient, so the encrypted message can
        // also be opened with the sender's keys. Recipient resolution already removed the sender,
        // so no one appears twice. MesClesAsync throws if messaging is not activated.
        var messageChiffre = _crypto.Chiffrer(
            new MessageAChiffrer(messageId, _contexte.UtilisateurId, maintenant, charge.Serialiser()),
            trousseau,
            [.. destinataires.Select(d => new DestinataireCle(d.UtilisateurId, d.Cles)),
                new DestinataireCle(_contexte.UtilisateurId, mesCles)]);

        // Each attachment's blocks are paired with its id. They travel with the encrypted message
        // in the deposit and in the protected pending payload.
        var blocs = piecesJointes.Select(p => new BlocsPieceJointe(p.Chiffrement.Id, p.Chiffrement.Blocs)).ToList();
        // The sender's own copy starts in the outbox and is already marked read. Its direction is
        // the recipients' shared direction. Mixed directions give Transverse, and so does an empty
        // recipient list, because Distinct().Count() is then 0, so index 0 is never read.
        var local = new MessageLocal
        {
            Id = Guid.NewGuid(),
            CompteId = _contexte.CompteId,
            MessageId = messageId,
            ConversationId = charge.ConversationId,
            Dossier = DossierMessage.BoiteEnvoi,
            ExpediteurId = _contexte.UtilisateurId,
            ExpediteurNom = _contexte.NomAffiche,
            ExpediteurPosteCode = monPosteCode,
            Objet = objet,
            CorpsProtege = _contexte.ProtegerArchive(corps),
            Type = type,
            Precedence = precedence,
            Classification = classification,
            Sens = destinataires.Select(d => d.Sens).Distinct().Count() == 1
                ? destinataires[0].Sens
                : SensHierarchique.Transverse,
            ActionAttendue = RegleHierarchieMessages.ActionPour(type),
            EcheanceReponse = demande.EcheanceReponse,
            ReponseAMessageId = reponseA,
            DateCreation = maintenant.UtcDateTime,
            EstLu = true,
            EtatDistribution = EtatDistribution.EnAttenteEnvoi,
            // Chiffré, comme chaque archivage du poste : posséder le compte Windows ne doit pas
            // suffire à lire les messages encore en attente que la base garde.
            EnvoiEnAttenteProtege = _contexte.ProtegerArchive(new EnvoiEnAttente(messageChiffre, blocs).Serialiser()),
            TacheJointeJson = demande.Tache == null ? null : ChargeMessage.SerialiserTache(demande.Tache),
            Destinataires = destinataires.Select(d => new DestinataireMessageLocal
            {
                Id = Guid.NewGuid(),
                UtilisateurId = d.UtilisateurId,
                Nom = d.Nom,
                PosteCode = d.PosteCode,
                EstCopie = d.EstCopie,
                Etat = EtatDistribution.EnAttenteEnvoi,
            }).ToList(),
        };
        // Each attachment's plaintext content is stored under archive protection, apart from the
        // encrypted blocks. The returned local file name is what LirePieceJointeAsync later reads.
        foreach (var p in piecesJointes)
        {
            local.PiecesJointes.Add(new PieceJointeLocale
            {
                Id = p.Chiffrement.Id,
                Nom = NomsFichiers.Assainir(p.Piece.Nom),
                Taille = p.Chiffrement.Taille,
                NomFichierLocal = await _stockage.EnregistrerAsync(
                    _contexte.CompteId, _contexte.ProtegerArchive(p.Piece.Contenu), cancellationToken),
            });
        }

        await _depot.AjouterAsync(local, cancellationToken);
        await CompterEnvoiAsync(taille, cancellationToken);

        // The local copy is stored and the quota is charged before the deposit is tried, so a
        // message that fails only for network reasons is already counted and waits in Envoi with
        // its protected payload. Only a successful deposit moves it out of Envoi, marks its
        // recipients as sent and clears that payload.
        if (await TenterDepotAsync(messageChiffre, blocs, cancellationToken))
        {
            local.Dossier = DossierMessage.Envoyes;
            local.EtatDistribution = EtatDistribution.Envoye;
            foreach (var d in local.Destinataires) d.Etat = EtatDistribution.Envoye;
            local.EnvoiEnAttenteProtege = null;
            await _depot.MettreAJourAsync(local, cancellationToken);
        }

        // The summary shows the message in Envoyes after a successful deposit, or still in the
        // outbox after a network failure.
        return MessagerieMapper.VersResume(local);
    }

    public async Task ArchiverAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var message = await ChargerAsync(id, cancellationToken);
        // An outbox message holds the pending payload for a retry; archiving it would move it out
        // of the outbox folder.
        if (message.Dossier == DossierMessage.BoiteEnvoi)
            throw new DomainException("Un message en attente d'envoi ne peut pas être archivé.");
        message.Dossier = DossierMessage.Archives;
        await _depot.MettreAJourAsync(message, cancellationToken);
    }

    public async Task MarquerSuiviAsync(Guid id, bool suivi, CancellationToken cancellationToken = default)
    {
        var message = await ChargerAsync(id, cancellationToken);
        message.EstSuivi = suivi;
        await _depot.MettreAJourAsync(message, cancellationToken);
    }

    public async Task MarquerNonLuAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var message = await ChargerAsync(id, cancellationToken);
        // Only the read flag is cleared and the delivery state is left alone. If the message is in
        // Reception or Archives, opening it again marks it read and sends another receipt.
        message.EstLu = false;
        await _depot.MettreAJourAsync(message, cancellationToken);
    }

    public async Task DefinirEtatActionAsync(Guid id, string etatAction, CancellationToken cancellationToken = default)
    {
        var message = await ChargerAsync(id, cancellationToken);
        // Checked before parsing, so an invalid state on a message that needs no action reports
        // the no-action error.
        if (message.ActionAttendue == ActionAttendue.Aucune)
            throw new DomainException("Ce message n'appelle aucune action.");
        message.EtatAction = Analyser<EtatAction>(etatAction, "état d'action");
        await _depot.MettreAJourAsync(message, cancellationToken);
    }

    public async Task<EtatMessagerieDto> EtatAsync(CancellationToken cancellationToken = default)
    {
        var compte = _contexte.CompteId;
        // Activation and connected mode both depend only on whether the account has a keyring.
        var trousseau = await _depot.GetTrousseauAsync(compte, cancellationToken);
        var etat = await _depot.GetEtatReleveAsync(compte, cancellationToken);
        var enAttente = await _depot.ListerAsync(compte, DossierMessage.BoiteEnvoi, null, 0, TaillePage, cancellationToken);
        var maintenant = _horloge.GetLocalNow();
        // The stored release time is treated as UTC whatever its Kind, so ToLocalTime actually
        // converts it.
        var derniereReleve = etat.DerniereReleve is { } releve
            ? DateTime.SpecifyKind(releve, DateTimeKind.Utc).ToLocalTime()
            : (DateTime?)null;
        return new EtatMessagerieDto
        {
            EstActivee = trousseau is not null,
            ModeConnecte = trousseau is not null,
            NonLus = await _depot.CompterNonLusAsync(compte, cancellationToken),
            ATraiter = await _depot.CompterATraiterAsync(compte, cancellationToken),
            EnAttenteEnvoi = enAttente.Count,
            DerniereReleve = derniereReleve,
            ProchaineReleve = _fenetre.ProchaineReleve(maintenant.DateTime),
            DelaiReleveManuelle = _fenetre.DelaiAvantReleveManuelle(derniereReleve, maintenant.DateTime),
            EmpreinteCompte = trousseau is null ? null : _crypto.Empreinte(new ClesPubliques(trousseau.ChiffrementSpki, trousseau.SignatureSpki)),
        };
    }

    /// <summary>Chaque destinataire requis doit avoir publié sa clé, non contestée.</summary>
    private async Task<List<DestinataireResolu>> ResoudreDestinatairesAsync(
        NouveauMessageRequest demande, CancellationToken cancellationToken)
    {
        var annuaire = await _contexte.AnnuaireAsync(cancellationToken);
        var cles = await _contexte.ClesEpingleesAsync(cancellationToken);
        var organisation = await _contexte.OrganisationAsync(cancellationToken);
        var moi = _contexte.UtilisateurId;
        // To recipients come before copies, the sender is removed, and DistinctBy keeps the first
        // entry. An id listed in both To and Cc is therefore a direct recipient, not a copy.
        var requis = demande.Destinataires.Select(id => (Id: id, Copie: false))
            .Concat(demande.Copies.Select(id => (Id: id, Copie: true)))
            .Where(d => d.Id != moi)
            .DistinctBy(d => d.Id).ToList();

        var resultats = new List<DestinataireResolu>();
        // The first recipient that fails a check aborts the whole send. The checks are: still
        // active in the directory, has a pinned key, and that key is not in conflict.
        foreach (var (id, copie) in requis)
        {
            if (!annuaire.TryGetValue(id, out var fiche) || !fiche.EstActif)
                throw new DomainException("Un destinataire n'existe plus dans l'annuaire : actualisez la liste.");
            if (!cles.TryGetValue(id, out var cle))
                throw new DomainException($"{fiche.NomAffiche} n'a pas encore activé sa messagerie sécurisée.");
            if (cle.EstEnConflit)
                throw new DomainException($"La clé de {fiche.NomAffiche} a changé : vérifiez son code de sécurité avant d'écrire.");
            var posteCode = organisation.Postes.TryGetValue(fiche.PosteId, out var poste) ? poste.Code : string.Empty;
            resultats.Add(new DestinataireResolu(
                id, fiche.NomAffiche, posteCode, copie,
                new ClesPubliques(cle.ChiffrementSpki, cle.SignatureSpki),
                organisation.Sens(_contexte.PosteId, fiche.PosteId)));
        }
        return resultats;
    }

    private async Task<(string? ConversationId, string? ReponseA)> ConversationDeAsync(
        Guid? enReponseA, CancellationToken cancellationToken)
    {
        // Without a parent, both values are null. With one, the parent must load for this account,
        // and ReponseA is its network MessageId, not its local Guid.
        if (enReponseA is not { } origine)
            return (null, null);
        var parent = await ChargerAsync(origine, cancellationToken);
        return (parent.ConversationId, parent.MessageId);
    }

    private async Task<ClesPubliques> MesClesAsync(CancellationToken cancellationToken)
    {
        // Used only while sending, so an account without a keyring cannot send.
        var trousseau = await _depot.GetTrousseauAsync(_contexte.CompteId, cancellationToken)
            ?? throw new DomainException("La messagerie sécurisée n'est pas encore activée sur ce poste.");
        return new ClesPubliques(trousseau.ChiffrementSpki, trousseau.SignatureSpki);
    }

    private async Task CompterEnvoiAsync(long taille, CancellationToken cancellationToken)
    {
        // Reloads through EtatDuJourAsync, so the counters reset if the day changed since the
        // check. For example, 3 messages and 10,000 bytes become 4 and 12,000 after a 2,000-byte
        // send.
        var etat = await EtatDuJourAsync(cancellationToken);
        etat.MessagesEnvoyesJour++;
        etat.OctetsEnvoyesJour += taille;
        await _depot.EnregistrerEtatReleveAsync(etat, cancellationToken);
    }

    private async Task<EtatReleve> EtatDuJourAsync(CancellationToken cancellationToken)
    {
        var etat = await _depot.GetEtatReleveAsync(_contexte.CompteId, cancellationToken);
        // The consumption day follows local time, so the quota resets at local midnight.
        var aujourdhui = DateOnly.FromDateTime(_horloge.GetLocalNow().DateTime);
        if (etat.JourConsommation != aujourdhui)
        {
            etat.JourConsommation = aujourdhui;
            etat.MessagesEnvoyesJour = 0;
            etat.OctetsEnvoyesJour = 0;
        }
        return etat;
    }

    /// <summary>
    /// Le dépôt immédiat, dès que la boîte répond. Un dépôt refusé par la boîte remonte son
    /// exception ; seule une panne de joignabilité garde la charge en attente pour un nouvel essai.
    /// </summary>
    private async Task<bool> TenterDepotAsync(
        MessageChiffre message, IReadOnlyList<BlocsPieceJointe> blocs, CancellationToken cancellationToken)
    {
        // Returns true once the deposit succeeds and false only for a network failure. Any refusal
        // propagates after the outbox copy is saved and the quota charged.
        try
        {
            await _transport.DeposerAsync(message, blocs, cancellationToken);
            return true;
        }
        catch (Exception ex) when (EstPanneReseau(ex))
        {
            return false;
        }
    }

    /// <summary>
    /// L'accusé part dès la boîte contactée. La perte réseau ne bloque jamais l'ouverture locale.
    /// </summary>
    private async Task EnvoyerAccuseLectureAsync(MessageLocal message, CancellationToken cancellationToken)
    {
        try
        {
            // The receipt is addressed to the original sender and refers to the message by its
            // network MessageId.
            var accuse = await AccusesSignes.CreerAsync(
                _contexte, _crypto, message.MessageId, message.ExpediteurId,
                TypeAccuse.Lu, _horloge.GetUtcNow(), cancellationToken);
            await _transport.DeposerAccusesAsync([accuse], cancellationToken);
        }
        catch (Exception ex) when (EstPanneReseau(ex))
        {
        }
    }

    /// <summary>
    /// A cancellation counts as a network failure when its own token was not cancelled, or when it
    /// carries a TimeoutException, which is how HttpClient reports its timeout; so a timeout keeps
    /// the message queued while a cancellation asked by the caller still propagates. Any other
    /// exception type is a refusal and is never swallowed here.
    /// </summary>
    internal static bool EstPanneReseau(Exception ex) => ex is HttpRequestException
        or IOException or TimeoutException
        or TaskCanceledException { CancellationToken.IsCancellationRequested: false }
        or TaskCanceledException { InnerException: TimeoutException };

    /// <summary>
    /// Every single-message operation loads through here with the context's account id, and a null
    /// result becomes a DomainException.
    /// </summary>
    private async Task<MessageLocal> ChargerAsync(Guid id, CancellationToken cancellationToken) =>
        await _depot.GetAsync(_contexte.CompteId, id, cancellationToken)
            ?? throw new DomainException("Message introuvable.");

    private static void ValiderTexte(string objet, string? corps)
    {
        // An empty subject or one over 256 characters is rejected. A null body passes, because a
        // null length never compares greater; 50,001 characters is rejected.
        if (objet.Length is 0 or > ObjetLongueurMax)
            throw new DomainException($"L'objet est obligatoire ({ObjetLongueurMax} caractères au plus).");
        if (corps?.Length > CorpsLongueurMax)
            throw new DomainException($"Le texte du message est limité à {CorpsLongueurMax} caractères : joignez un document.");
    }

    /// <summary>
    /// Parsing is case-sensitive. Enum.IsDefined rejects numeric strings that TryParse accepts but
    /// that match no member, and a null value fails TryParse, so both end in the DomainException.
    /// </summary>
    private static T Analyser<T>(string valeur, string libelle) where T : struct, Enum =>
        Enum.TryParse<T>(valeur, false, out var analyse) && Enum.IsDefined(analyse)
            ? analyse
            : throw new DomainException($"Valeur de {libelle} inconnue : « {valeur} ».");

    /// <summary>
    /// One recipient after resolution: display data for the local copy, the public keys to encrypt
    /// for, and the direction used by the hierarchy rule and the stored direction.
    /// </summary>
    private sealed record DestinataireResolu(
        string UtilisateurId, string Nom, string PosteCode, bool EstCopie, ClesPubliques Cles,
        SensHierarchique Sens);
}
