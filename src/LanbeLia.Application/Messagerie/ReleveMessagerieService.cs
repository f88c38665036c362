using System.Text;
using System.Text.Json;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Contracts.Messagerie;
using LanbeLia.Contracts.Organigramme;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Messagerie;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// La relève (cahier §4.3) : publication des messages sortants, téléchargement des nouveaux,
/// traitement des accusés (signature vérifiée), notification des non-distributions.
/// </summary>
public sealed partial class ReleveMessagerieService : IReleveMessagerieService
{
    /// <summary>Marge de recouvrement du curseur, pour ne pas manquer les dépôts enregistrés en retard.</summary>
    private static readonly TimeSpan MargeCurseur = TimeSpan.FromHours(2);

    /// <summary>Quarante-huit heures avant de signaler un destinataire « non distribué » (§4.3).</summary>
    public static readonly TimeSpan DelaiNonDistribution = TimeSpan.FromHours(48);

    /// <summary>Durée de rétention du relais (§5.3) ; au-delà, purge.</summary>
    public static readonly TimeSpan DureeRetention = TimeSpan.FromDays(30);

    /// <summary>Taille des pages de recherche en base.</summary>
    private const int TaillePage = 200;

    private readonly ContexteMessagerie _contexte;
    private readonly IMessagerieRepository _depot;
    private readonly ITransportMessagerie _transport;
    private readonly IAnnuaireMessagerieService _annuaire;
    private readonly IReferentielOrganigrammeService _referentiel;
    private readonly IVersionApplication _version;
    private readonly ICryptoMessagerie _crypto;
    private readonly IChiffrementPiecesJointes _piecesJointes;
    private readonly IStockagePiecesJointes _stockage;
    private readonly TimeProvider _horloge;
    private readonly FenetreSynchronisation _fenetre =
        FenetreSynchronisation.ParDefaut;

    /// <summary>Crée le service au-dessus du contexte, du dépôt local et des ports techniques.</summary>
    public ReleveMessagerieService(ContexteMessagerie contexte, IMessagerieRepository depot,
        ITransportMessagerie transport, IAnnuaireMessagerieService annuaire,
        IReferentielOrganigrammeService referentiel, IVersionApplication version,
        ICryptoMessagerie crypto,
        IChiffrementPiecesJointes piecesJointes,
        IStockagePiecesJointes stockage, TimeProvider horloge)
    {
        _contexte = contexte;
        _depot = depot;
        _transport = transport;
        _annuaire = annuaire;
        _referentiel = referentiel;
        _version = version;
        _crypto = crypto;
        _piecesJointes = piecesJointes;
        _stockage = stockage;
        _horloge = horloge;
    }

    /// <inheritdoc />
    public async Task<ResultatReleveDto> ReleverAsync(bool manuelle,
        CancellationToken cancellationToken = default)
    {
        EtatReleve etat = await _depot.GetEtatReleveAsync(
            _contexte.CompteId, cancellationToken);

        // The delay check applies only to manual pickups and throws before any network call is
        // made.
        if (manuelle)
        {
            VerifierDelaiManuel(etat);
        }

        Avancement avancement = new()
        {
            CurseurMessages = etat.CurseurMessages,
            CurseurAccuses = etat.CurseurAccuses,
        };
        string? erreur = null;
        string? avertissement = null;

        try
        {
            // Version minimale, puis synchronisation de l'organigramme commun (§8.4).
            string? refus = await VersionObsoleteAsync(cancellationToken);

            // An obsolete version stops here without sending, receiving or saving any state.
            if (refus is not null)
            {
                return new ResultatReleveDto { Erreur = refus };
            }

            // The directory and pinned keys are synchronised before being loaded, so this pickup
            // verifies against the latest data.
            avertissement = await SynchroniserOrganigrammeAsync(cancellationToken);
            await _annuaire.SynchroniserAsync(cancellationToken);

            IReadOnlyDictionary<string,
                    FicheAnnuaireLocale> annuaire =
                await _contexte.AnnuaireAsync(cancellationToken);
            IReadOnlyDictionary<string,
                    CleEpinglee> cles =
                await _contexte.ClesEpingleesAsync(cancellationToken);
            OrganisationMessagerie organisation = await _contexte.OrganisationAsync(cancellationToken);
            Contexte contexte = new(annuaire, cles, organisation);

            // The outbox is sent before receiving, so own copies of newly deposited messages can
            // come back in the same pickup.
            await ViderBoiteEnvoiAsync(avancement, cancellationToken);
            await ReleverMessagesAsync(contexte, avancement, cancellationToken);
            await TraiterAccusesAsync(contexte, avancement, cancellationToken);
            // Undelivered notices run after accusés are applied, so a recipient confirmed in this
            // pickup is not reported as undelivered.
            await SignalerNonDistribuesAsync(cancellationToken);

            // Purge du relais (§5.3) au-delà de la durée de rétention.
            await _transport.PurgerExpiresAsync(_contexte.UtilisateurId,
                _horloge.GetUtcNow() - DureeRetention, cancellationToken);
        }
        catch (Exception ex) when (MessagerieService.EstPanneReseau(ex))
        {
            // Relais injoignable ou trop sollicité : erreur rapportée, nouvel essai à la prochaine relève.
            erreur = ex is HttpRequestException http
                && http.StatusCode == System.Net.HttpStatusCode.TooManyRequests
                    ? ex.Message
                    : "Relais injoignable : vérifiez la connexion Internet. "
                        + "Nouvel essai à la prochaine relève.";
        }
        catch (AccesDistantRefuseException ex)
        {
            // The message is passed through as is, because the problem is on this workstation, not
            // on the relay.
            erreur = ex.Message; // secret d'équipe absent (§5.2) : problème de poste, pas de relais.
        }

        // The cursors are saved even when the pickup fails, so the progress made is kept.
        // DerniereReleve is set only on success, so a failed pickup does not count against the
        // manual-pickup delay. Exceptions other than the two caught above skip this save entirely.
        await EnregistrerAvancementAsync(avancement, erreur is null, cancellationToken);

        return new ResultatReleveDto
        {
            Recus = avancement.Recus,
            Envoyes = avancement.Envoyes,
            Quarantaine = avancement.Quarantaine,
            Accuses = avancement.Accuses,
            Erreur = erreur,
            Avertissement = avertissement,
        };
    }

    /// <summary>
    /// Compare la version d'exécution à la version minimale de l'organigramme commun indexé : une
    /// version obsolète ne peut plus relever (§4.3) et reçoit un message l'invitant à se mettre à jour.
    /// </summary>
    private async Task<string?> VersionObsoleteAsync(CancellationToken cancellationToken)
    {
        Version? minimale = await _referentiel.VersionMinimaleAsync(cancellationToken);

        // When no minimum version is published, every version is accepted.
        return minimale is not null && _version.Courante < minimale
            ? $"Cette version ({_version.Courante.ToString(3)}) n'est plus acceptée "
                + $"(minimum {minimale}) : fermez puis relancez la suite "
                + "pour installer la mise à jour."
            : null;
    }

    /// <summary>
    /// Synchronisation de l'organigramme commun (§8.3–8.4) : échec signalé sans bloquer la
    /// relève, et traduit en texte utilisateur.
    /// </summary>
    private async Task<string?> SynchroniserOrganigrammeAsync(CancellationToken cancellationToken)
    {
        try
        {
            RapportImportDto? rapport =
                await _referentiel.SynchroniserAsync(cancellationToken);

            // At most three import errors are joined into the warning text.
            return rapport is null ? null
                : rapport.EstApplique ? "Organigramme commun mis à jour."
                : "Organigramme commun non importé : "
                    + string.Join(" ; ", rapport.Erreurs.Take(3).Select(e => e.Message));
        }
        catch (DomainException ex)
        {
            // A synchronisation failure becomes a warning and does not stop the pickup.
            return ex.Message;
        }
    }

    /// <summary>Refuse une relève manuelle trop rapprochée de la précédente (§4.3).</summary>
    private void VerifierDelaiManuel(EtatReleve etat)
    {
        // DerniereReleve is stored as UTC and converted to local time, because the window is
        // computed against local time.
        DateTime? derniere = etat.DerniereReleve is null
            ? null
            : DateTime.SpecifyKind(etat.DerniereReleve.Value, DateTimeKind.Utc).ToLocalTime();
        TimeSpan attente = _fenetre.DelaiAvantReleveManuelle(derniere, _horloge.GetLocalNow().DateTime);

        if (attente > TimeSpan.Zero)
        {
            throw new DomainException(
                $"Relève récente : nouvelle relève possible dans {Math.Ceiling(attente.TotalMinutes)} min "
                + "(quota partagé).");
        }
    }

    /// <summary>Persiste les curseurs et, si tout s'est bien passé, l'horodatage de relève.</summary>
    private async Task EnregistrerAvancementAsync(Avancement avancement, bool reussie,
        CancellationToken cancellationToken)
    {
        // The state is read again rather than reusing the one read at the start. Only the cursors
        // and, on success, the timestamp are overwritten.
        EtatReleve etat = await _depot.GetEtatReleveAsync(
            _contexte.CompteId, cancellationToken);
        etat.CurseurMessages = avancement.CurseurMessages;
        etat.CurseurAccuses = avancement.CurseurAccuses;

        if (reussie)
        {
            etat.DerniereReleve = _horloge.GetUtcNow().UtcDateTime;
        }

        await _depot.EnregistrerEtatReleveAsync(etat, cancellationToken);
    }

    // ------------------------------------------------------------------ Envoi

    /// <summary>Dépose les messages en attente d'envoi (boîte d'envoi persistée, §4.1).</summary>
    private async Task ViderBoiteEnvoiAsync(Avancement avancement, CancellationToken cancellationToken)
    {
        IReadOnlyList<MessageLocal> enAttente =
            await _depot.ListerAsync(_contexte.CompteId,
                DossierMessage.BoiteEnvoi, null, 0, TaillePage,
                cancellationToken);

        // Only the first page of at most TaillePage outbox entries is read. Entries without a
        // protected payload are skipped, and the rest are sent oldest first.
        foreach (MessageLocal message in enAttente
            .Where(m => m.EnvoiEnAttenteProtege is not null)
            .OrderBy(m => m.DateCreation))
        {
            EnvoiEnAttente envoi;

            try
            {
                envoi = EnvoiEnAttente.Lire(_contexte.OuvrirArchive(message.EnvoiEnAttenteProtege!));
            }
            catch (Exception ex) when (ex is JsonException
                || ex is EchecCryptographiqueException)
            {
                // The entry stays in the outbox unchanged, so it is tried again at every pickup.
                continue; // archive illisible : on la retentera à la prochaine relève.
            }

            // The local record is moved to Envoyes only after the deposit returns. A deposit that
            // throws leaves the message in the outbox.
            await _transport.DeposerAsync(envoi.Message, envoi.PiecesJointes, cancellationToken);

            message.Dossier = DossierMessage.Envoyes;
            message.EtatDistribution = EtatDistribution.Envoye;
            // A recipient whose accusé already came back (a deposit whose answer was lost) keeps it.
            foreach (DestinataireMessageLocal d in message.Destinataires
                .Where(d => d.Etat == EtatDistribution.EnAttenteEnvoi))
            {
                d.Etat = EtatDistribution.Envoye;
            }
            message.EnvoiEnAttenteProtege = null;
            await _depot.MettreAJourAsync(message, cancellationToken);
            avancement.Envoyes++;
        }
    }

    // ------------------------------------------------------------------ Réception

    /// <summary>Télécharge, vérifie, déchiffre et range les nouveaux messages (§4.3 étapes 3–5).</summary>
    private async Task ReleverMessagesAsync(Contexte contexte, Avancement avancement,
        CancellationToken cancellationToken)
    {
        string moi = _contexte.UtilisateurId;
        IReadOnlyList<MessageDistant>
            distants = await _transport.ReleverAsync(moi,
                avancement.CurseurMessages is { } curseur ? curseur - MargeCurseur : null, cancellationToken);

        foreach (MessageDistant distant in distants
            .OrderBy(d => d.DeposeLe))
        {
            await TraiterMessageAsync(distant.Message, contexte, avancement, cancellationToken);

            // The cursor only moves forward, and only after the message has been handled. Because
            // the list is sorted by DeposeLe, a failure partway through leaves the cursor on the
            // last message that was handled. That cursor is still saved, since
            // EnregistrerAvancementAsync runs after the network catch.
            if (avancement.CurseurMessages is null || distant.DeposeLe > avancement.CurseurMessages)
            {
                avancement.CurseurMessages = distant.DeposeLe;
            }
        }
    }

    /// <summary>Traite un message relevé : ignoré s'il est déjà en base hors quarantaine, sinon reçu,
    /// rangé, compté, et accusé à l'expéditeur sauf quarantaine ou auto-copie.</summary>
    private async Task TraiterMessageAsync(MessageChiffre message,
        Contexte contexte, Avancement avancement, CancellationToken cancellationToken)
    {
        if (await _depot.GetParMessageIdAsync(_contexte.CompteId, message.MessageId, cancellationToken) is { } deja)
        {
            // A copy held in quarantine is received again (a new key may have been accepted since).
            if (deja.Dossier != DossierMessage.Quarantaine)
            {
                return;
            }

            await _depot.SupprimerAsync(_contexte.CompteId, deja.Id, cancellationToken);
        }

        MessageLocal local = await RecevoirAsync(message, contexte, cancellationToken);
        await _depot.AjouterAsync(local, cancellationToken);

        if (local.Dossier == DossierMessage.Quarantaine)
        {
            avancement.Quarantaine++;
            return;
        }

        avancement.Recus++;

        if (message.ExpediteurId != _contexte.UtilisateurId)
        {
            await AccuserReceptionAsync(message, cancellationToken);
        }
    }

    /// <summary>Dépose un accusé de réception signé à l'attention de l'expéditeur.</summary>
    private async Task AccuserReceptionAsync(MessageChiffre message,
        CancellationToken cancellationToken)
    {
        AccuseDistant accuse = await AccusesSignes.CreerAsync(_contexte, _crypto, message.MessageId,
            message.ExpediteurId, TypeAccuse.Recu, _horloge.GetUtcNow(), cancellationToken);
        // The receipt is signed for this user and deposited addressed to the original sender.
        await _transport.DeposerAccusesAsync([accuse], cancellationToken);
    }

    /// <summary>Vérifie, déchiffre, valide hiérarchiquement un message reçu et récupère ses pièces
    /// jointes ; tout échec produit un message en quarantaine.</summary>
    private async Task<MessageLocal> RecevoirAsync(
        MessageChiffre message, Contexte contexte,
        CancellationToken cancellationToken)
    {
        string moi = _contexte.UtilisateurId;
        FicheAnnuaireLocale? fiche =
            contexte.Annuaire.GetValueOrDefault(message.ExpediteurId);
        bool deMoi = message.ExpediteurId == moi;

        // Les clés avec lesquelles le message doit vérifier : les miennes pour mon propre message
        // (dossier Envoyés), les épinglées pour un autre expéditeur.
        (ClesPubliques? Cles, string? Motif)
            clesExpediteur = await ClesExpediteurAsync(message.ExpediteurId, deMoi, contexte, cancellationToken);

        // A key problem (unknown sender or changed pinned key) sends the message to quarantine
        // before any decryption is attempted.
        if (clesExpediteur.Motif is not null)
        {
            return Quarantaine(message, fiche, clesExpediteur.Motif);
        }

        ChargeMessage charge;

        try
        {
            byte[] contenu = _crypto.Dechiffrer(message, moi, await _contexte.TrousseauAsync(cancellationToken),
                clesExpediteur.Cles!);
            charge = ChargeMessage.Lire(contenu);
        }
        catch (EchecCryptographiqueException ex)
        {
            return Quarantaine(message, fiche, ex.Message);
        }
        catch (JsonException)
        {
            return Quarantaine(message, fiche, "Contenu illisible (format inconnu).");
        }

        // §4.5 : sens hiérarchique déduit de l'organisation pour un expéditeur connu de l'annuaire.
        SensHierarchique sens = deMoi || fiche is null
            ? SensHierarchique.Transverse
            : contexte.Organisation.Sens(fiche.PosteId, _contexte.PosteId);

        // §4.5 : un message dont le type n'est pas admis depuis ce poste est mis en quarantaine
        // (jamais accepté silencieusement), avec son motif.
        if (!deMoi && !RegleHierarchieMessages.TypesAutorises(sens)
            .Contains(charge.Type))
        {
            return Quarantaine(message, fiche,
                $"Type « {RegleHierarchieMessages.Libelle(charge.Type)} » " +
                "non admis depuis ce poste.");
        }

        MessageLocal local = Construire(message, charge, fiche, sens, deMoi);

        // Pièces jointes : chiffrées par blocs (§5.5), vérifiées au déchiffrement avec leur empreinte.
        try
        {
            // A failure on any single attachment quarantines the whole message, not just that
            // attachment.
            foreach (ChargePieceJointe pj in charge.PiecesJointes)
            {
                IReadOnlyList<byte[]> chiffrees =
                    await _transport.TelechargerBlocsAsync(message.MessageId, pj.Id, cancellationToken);
                byte[] contenu = _piecesJointes.Dechiffrer(pj.Id, pj.Cle, chiffrees, pj.Empreinte);
                local.PiecesJointes.Add(new PieceJointeLocale
                {
                    Id = pj.Id,
                    Nom = NomsFichiers.Assainir(pj.Nom),
                    Taille = contenu.Length,
                    NomFichierLocal = await _stockage.EnregistrerAsync(_contexte.CompteId,
                        _contexte.ProtegerArchive(contenu), cancellationToken),
                });
            }
        }
        catch (EchecCryptographiqueException ex)
        {
            return Quarantaine(message, fiche, ex.Message);
        }

        return local;
    }

    /// <summary>Clés avec lesquelles un message doit vérifier (les miennes pour l'auto-copie).</summary>
    private async Task<(ClesPubliques? Cles, string? Motif)> ClesExpediteurAsync(
        string expediteurId, bool deMoi, Contexte contexte, CancellationToken cancellationToken)
    {
        if (deMoi)
        {
            TrousseauLocal? trousseau = await _depot.GetTrousseauAsync(
                _contexte.CompteId, cancellationToken);
            return (trousseau is null ? null : new ClesPubliques(
                trousseau.ChiffrementSpki, trousseau.SignatureSpki), null);
        }

        // A sender without a pinned key cannot be verified and is quarantined.
        if (!contexte.Cles.TryGetValue(expediteurId, out CleEpinglee? epinglee))
        {
            return (null, "Expéditeur inconnu de l'annuaire : message non vérifiable.");
        }

        // A pinned key marked in conflict is never used for verification, even if the stored key
        // bytes are still present.
        return epinglee.EstEnConflit
            ? (null, "La clé de l'expéditeur a changé : vérifiez son code de sécurité.")
            : (new ClesPubliques(
                epinglee.ChiffrementSpki, epinglee.SignatureSpki), null);
    }

    /// <summary>Construit l'enregistrement local d'un message authentifié.</summary>
    private MessageLocal Construire(
        MessageChiffre message, ChargeMessage charge,
        FicheAnnuaireLocale? fiche,
        SensHierarchique sens, bool deMoi)
    {
        ActionAttendue action =
            RegleHierarchieMessages.ActionPour(charge.Type);

        return new MessageLocal
        {
            Id = Guid.NewGuid(),
            CompteId = _contexte.CompteId,
            MessageId = message.MessageId,
            ConversationId = string.IsNullOrWhiteSpace(charge.ConversationId) ? message.MessageId
                : charge.ConversationId,
            Dossier = deMoi ? DossierMessage.Envoyes
                : DossierMessage.Reception,
            ExpediteurId = message.ExpediteurId,
            // Nom vérifié par l'annuaire, à défaut le nom déclaré dans la charge.
            ExpediteurNom = fiche?.NomAffiche ?? charge.ExpediteurNom,
            ExpediteurPosteCode = charge.ExpediteurPosteCode,
            Objet = charge.Objet,
            CorpsProtege = _contexte.ProtegerArchive(Encoding.UTF8.GetBytes(charge.Corps)),
            Type = charge.Type,
            Precedence = charge.Precedence,
            Classification = charge.Classification,
            Sens = sens,
            ActionAttendue = action,
            EtatAction = deMoi || action == ActionAttendue.Aucune
                ? null : EtatAction.AFaire,
            EcheanceReponse = charge.EcheanceReponse,
            ReponseAMessageId = charge.ReponseAMessageId,
            DateCreation = message.CreeLe.UtcDateTime,
            DateReception = _horloge.GetUtcNow().UtcDateTime,
            EtatDistribution = deMoi ? EtatDistribution.Envoye
                : EtatDistribution.Recu,
            EstLu = deMoi,
            TacheJointeJson = charge.Tache is null ? null : ChargeMessage.SerialiserTache(charge.Tache),
            Destinataires = charge.Destinataires.Select(d =>
                new DestinataireMessageLocal
                {
                    Id = Guid.NewGuid(),
                    UtilisateurId = d.UtilisateurId,
                    Nom = d.Nom,
                    PosteCode = d.PosteCode,
                    EstCopie = d.EstCopie,
                    Etat = EtatDistribution.Envoye,
                }).ToList(),
        };
    }

    /// <summary>Range le message en quarantaine avec le motif, sans entité métier (§4.5).</summary>
    private MessageLocal Quarantaine(
        MessageChiffre message,
        FicheAnnuaireLocale? fiche, string motif) =>
        new()
        {
            Id = Guid.NewGuid(),
            CompteId = _contexte.CompteId,
            MessageId = message.MessageId,
            ConversationId = message.MessageId,
            Dossier = DossierMessage.Quarantaine,
            ExpediteurId = message.ExpediteurId,
            ExpediteurNom = fiche?.NomAffiche ?? "Expéditeur non vérifié",
            Objet = "(message non vérifié)",
            DateCreation = message.CreeLe.UtcDateTime,
            DateReception = _horloge.GetUtcNow().UtcDateTime,
            EtatDistribution = EtatDistribution.Recu,
            MotifQuarantaine = motif,
        };

    // ------------------------------------------------------------------ Accusés & NDR

    /// <summary>Traite les accusés de mes messages : signature vérifiée, état montant uniquement.</summary>
    private async Task TraiterAccusesAsync(Contexte contexte, Avancement avancement,
        CancellationToken cancellationToken)
    {
        string moi = _contexte.UtilisateurId;
        IReadOnlyList<(AccuseDistant Accuse, DateTimeOffset DeposeLe)> distants =
            await _transport.ReleverAccusesAsync(
                moi, avancement.CurseurAccuses is { } curseur ? curseur - MargeCurseur : null, cancellationToken);

        // The list is sorted by deposit before grouping, so each message's accusés are applied in
        // chronological order. Each message is then written at most once per pickup.
        foreach (IGrouping<string, (AccuseDistant Accuse, DateTimeOffset DeposeLe)> parMessage in distants
            .OrderBy(d => d.DeposeLe).GroupBy(d => d.Accuse.MessageId))
        {
            MessageLocal? mon = await _depot.GetParMessageIdAsync(
                _contexte.CompteId, parMessage.Key, cancellationToken);

            // Seulement mes propres messages (spoofing d'accusé, §5.5).
            if (mon is null || mon.ExpediteurId != _contexte.UtilisateurId)
            {
                continue;
            }

            bool modifie = false;

            foreach ((AccuseDistant Accuse, DateTimeOffset DeposeLe) element in parMessage)
            {
                AccuseDistant accuse = element.Accuse;
                DestinataireMessageLocal? destinataire =
                    mon.Destinataires.FirstOrDefault(d => d.UtilisateurId == accuse.DestinataireId);

                // The recipient must appear on the original message. Its pinned key may be absent,
                // in which case null is passed to the authenticity check.
                if (destinataire is null || !AccusesSignes.EstAuthentique(_crypto, accuse,
                    contexte.Cles.GetValueOrDefault(accuse.DestinataireId)))
                {
                    continue; // signature absente ou invalide : on n'agit pas sur la base de l'accusé.
                }

                EtatDistribution nouveau = accuse.Type == TypeAccuse.Lu
                    ? EtatDistribution.Lu
                    : EtatDistribution.Recu;

                // Un accusé tardif corrige un « non distribué » ; sinon l'état ne fait que monter.
                if (destinataire.Etat != EtatDistribution.NonDistribue
                    && destinataire.Etat >= nouveau)
                {
                    continue;
                }

                destinataire.Etat = nouveau;
                // The recorded date is the one signed into the accusé, not the time it was
                // fetched.
                destinataire.DateAccuse = accuse.Le.UtcDateTime;
                avancement.Accuses++;
                modifie = true;
            }

            if (!modifie)
            {
                continue;
            }

            await _depot.MettreAJourAsync(mon, cancellationToken);

            // Une fois tous les destinataires servis, les pièces jointes n'ont plus besoin du relais.
            if (mon.Destinataires.All(d => d.Etat is
                EtatDistribution.Recu
                or EtatDistribution.Lu))
            {
                await _transport.PurgerPiecesJointesAsync(mon.MessageId, cancellationToken);
            }
        }

        // The accusé cursor jumps to the latest deposit of every accusé fetched, including those
        // ignored above. An ignored accusé is seen again only while it stays inside the two-hour
        // margin.
        if (distants.Count > 0)
        {
            DateTimeOffset max = distants.Max(d => d.DeposeLe);
            if (avancement.CurseurAccuses is null || max > avancement.CurseurAccuses)
            {
                avancement.CurseurAccuses = max;
            }
        }
    }

    /// <summary>Signale aux expéditeurs les destinataires toujours injoignables après 48 h (§4.3, §8.6).</summary>
    private async Task SignalerNonDistribuesAsync(CancellationToken cancellationToken)
    {
        DateTime maintenant = _horloge.GetUtcNow().UtcDateTime;
        IReadOnlyList<MessageLocal> candidats =
            await _depot.ListerEnSouffranceAsync(_contexte.CompteId, maintenant - DureeRetention,
                maintenant - DelaiNonDistribution, cancellationToken);

        foreach (MessageLocal message in candidats)
        {
            // Only recipients still at Envoye are marked NonDistribue. Recipients already Recu
            // or Lu are left as they are.
            List<DestinataireMessageLocal> absents = message.Destinataires
                .Where(d => d.Etat == EtatDistribution.Envoye).ToList();

            foreach (DestinataireMessageLocal destinataire in absents)
            {
                destinataire.Etat = EtatDistribution.NonDistribue;
            }

            await _depot.MettreAJourAsync(message, cancellationToken);
            // The notice is written only after the recipient states have been updated for the
            // message.
            await _depot.AjouterAsync(AvisNonDistribution(message, absents, maintenant), cancellationToken);
        }
    }

    /// <summary>Avis local « Message non distribué » (§4.3) dans votre Boîte de réception.</summary>
    private MessageLocal AvisNonDistribution(
        MessageLocal origine,
        IReadOnlyList<DestinataireMessageLocal> absents,
        DateTime maintenant)
    {
        string liste = string.Join(Environment.NewLine,
            absents.Select(d => $"  - {d.Nom} ({d.PosteCode})"));
        string corps = $"Votre message « {origine.Objet} » du "
            + $"{DateTime.SpecifyKind(origine.DateCreation, DateTimeKind.Utc).ToLocalTime():dd/MM/yyyy HH:mm} "
            + $"n'a pas été relevé dans les {DelaiNonDistribution.TotalHours:0} heures par :{Environment.NewLine}"
            + $"{liste}{Environment.NewLine}{Environment.NewLine}"
            + "Adresse inaccessible : poste non connecté, compte non activé ou désactivé. Le message reste disponible "
            + $"sur le relais jusqu'à {DureeRetention.TotalDays:0} jours après l'envoi ; s'il est relevé d'ici là, "
            + "l'accusé de réception vous parviendra.";

        return new MessageLocal
        {
            Id = Guid.NewGuid(),
            CompteId = _contexte.CompteId,
            MessageId = $"ndr-{origine.MessageId}-{maintenant.Ticks}",
            ConversationId = origine.ConversationId,
            Dossier = DossierMessage.Reception,
            ExpediteurId = "mailer-daemon",
            ExpediteurNom = "Mailer-Daemon (système)",
            ExpediteurPosteCode = "SYSTEME",
            Objet = $"Non distribué : {origine.Objet}",
            CorpsProtege = _contexte.ProtegerArchive(Encoding.UTF8.GetBytes(corps)),
            Type = TypeMessage.Information,
            Precedence = Precedence.Flash,
            Classification = Classification.NonProtege,
            Sens = SensHierarchique.Transverse,
            ActionAttendue = ActionAttendue.Aucune,
            ReponseAMessageId = origine.MessageId,
            DateCreation = maintenant,
            DateReception = maintenant,
            EtatDistribution = EtatDistribution.Recu,
        };
    }

    /// <summary>Annuaire local, clés épinglées et organisation encadrant une relève.</summary>
    private sealed record Contexte(
        IReadOnlyDictionary<string, FicheAnnuaireLocale> Annuaire,
        IReadOnlyDictionary<string, CleEpinglee> Cles,
        OrganisationMessagerie Organisation);

    /// <summary>Curseurs et compteurs d'une relève en cours.</summary>
    private sealed class Avancement
    {
        /// <summary>Curseur des messages relevés.</summary>
        public DateTimeOffset? CurseurMessages { get; set; }

        /// <summary>Curseur des accusés relevés.</summary>
        public DateTimeOffset? CurseurAccuses { get; set; }

        /// <summary>Messages reçus.</summary>
        public int Recus { get; set; }

        /// <summary>Messages mis en quarantaine.</summary>
        public int Quarantaine { get; set; }

        /// <summary>Messages déposés.</summary>
        public int Envoyes { get; set; }

        /// <summary>Accusés traités.</summary>
        public int Accuses { get; set; }
    }
}
