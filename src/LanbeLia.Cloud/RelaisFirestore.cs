/*
 * Stores and reads secure-messaging data, a user directory, reference data, proposals and sealed
 * vaults as Firestore documents, all through one shared ClientFirestore. Writes are built as
 * JsonObject operations (Creer, MettreAJour, Remplacer, Supprimer) and sent in lists to
 * ValiderAsync. Reads go through LireAsync for a single document or RequeteAsync for filtered
 * queries. Reads rebuild domain records field by field and skip documents that lack required
 * fields. Message bodies and the structure list are stored as JSON bytes serialized with the
 * shared Options, so the same options must read them back.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Organigramme;

namespace LanbeLia.Cloud;

/// <summary>
/// Messagerie, annuaire et référentiel sur Firestore : la boîte aux lettres est la
/// collection <c>messages</c>, un document par message filtré sur ses <c>destinataires</c>, avec ses blocs
/// de pièces jointes en sous-collection ; l'annuaire public est la collection <c>annuaire</c> ; le référentiel
/// tient dans les documents <c>referentiel/organigramme</c> et <c>referentiel/structures</c>.
/// </summary>
public sealed class RelaisFirestore : ITransportMessagerie, IAnnuaireDistant, IAdministrationAnnuaireDistant,
    IReferentielDistant, IPropositionsOrganigrammeDistant
{
    /// <summary>
    /// Upper bound on writes per ValiderAsync call in the purge paths. Each chunk is committed
    /// separately, so a multi-chunk purge is not all-or-nothing.
    /// </summary>
    private const int EcrituresParLot = 400;

    /// <summary>
    /// The single client behind every read and write in this class.
    /// </summary>
    private readonly ClientFirestore _client;

    internal RelaisFirestore(ClientFirestore client) => _client = client;

    public async Task DeposerAsync(
        MessageChiffre message,
        IReadOnlyList<BlocsPieceJointe> piecesJointes,
        CancellationToken cancellationToken = default)
    {
        // Message and block paths are built from ids, so the same message always maps to the same
        // documents. For example, MessageId "abc" gives "messages/abc".
        var racine = $"messages/{message.MessageId}";

        // Une écriture atomique (`Documents:commit`, « tout ou rien ») : le message et ses blocs
        // sont déposés en un seul lot. Un dépôt qui échouerait à mi-parcours laisserait un message
        // sans tous les blocs de ses pièces jointes.
        var ecritures = new List<JsonObject>
        {
            _client.Creer(racine, new JsonObject
            {
                ["messageId"] = ValeursFirestore.Texte(message.MessageId),
                ["expediteurId"] = ValeursFirestore.Texte(message.ExpediteurId),
                ["destinataires"] = ValeursFirestore.Textes(message.Destinataires),
                ["version"] = ValeursFirestore.Entier(message.VersionProtocole),
                ["contenu"] = ValeursFirestore.Octets(JsonSerializer.SerializeToUtf8Bytes(message, Options)),
    }, ["deposeLe"]),
        };

        // Each block gets the id "<piece id in N format>-<index>", for example "…-0", "…-1". The
        // index is also stored as a field so TelechargerBlocsAsync can restore the order.
        foreach (var jointe in piecesJointes)
        {
            for (var index = 0; index < jointe.Blocs.Count; index++)
            {
                // The whole MessageChiffre is also kept as JSON bytes in "contenu". The top-level
                // fields only serve queries and the consistency checks in ReleverAsync.
                ecritures.Add(_client.Creer(
                    $"{racine}/blocs/{jointe.PieceJointeId:N}-{index}",
                    new JsonObject
                    {
                        ["pieceJointeId"] = ValeursFirestore.Texte(jointe.PieceJointeId.ToString("N")),
                        ["index"] = ValeursFirestore.Entier(index),
                        ["donnees"] = ValeursFirestore.Octets(jointe.Blocs[index]),
                    }));
            }
        }

        // Because the document ids are fixed, a repeated deposit of the same message fails instead
        // of creating a duplicate.
        try
        {
            await _client.ValiderAsync(ecritures, cancellationToken);
        }
        catch (InvalidOperationException)
        {
            // Refused because this message of ours is already there: an earlier deposit went
            // through and its answer was lost. The commit is all or nothing, so its blocks went
            // with it, and the message counts as deposited.
            if (ValeursFirestore.LireTexte(await _client.LireAsync(racine, cancellationToken), "expediteurId") != message.ExpediteurId)
            {
                // The existing document is missing or has another sender, so this is a real
                // failure and it propagates.
                throw;
            }
        }
    }

    public async Task<IReadOnlyList<MessageDistant>> ReleverAsync(
        string destinataireId, DateTimeOffset? depuis, CancellationToken cancellationToken = default)
    {
        // Array-contains filter: only messages whose destinataires list holds this recipient are
        // returned.
        var filtre = ClientFirestore.Contient("destinataires", ValeursFirestore.Texte(destinataireId));
        if (depuis is not null)
        {
            // With no depuis, every message for the recipient is returned.
            filtre = ClientFirestore.Et(filtre, ClientFirestore.APartirDe("deposeLe", depuis.Value));
        }

        var documents = await _client.RequeteAsync(
            cheminParent: null,
            ClientFirestore.Requete("messages", filtre),
            cancellationToken);

        var resultats = new List<MessageDistant>();
        foreach (var (nom, champs) in documents)
        {
            // A message with no readable deposeLe cannot be ordered or compared with depuis, so it
            // is skipped.
            var deposeLe = ValeursFirestore.LireDate(champs, "deposeLe");
            if (deposeLe is null)
            {
                continue;
            }

            // Deuxième garde-fou du filtre, avec le même seuil inclusif.
            if (depuis is not null && deposeLe.Value < depuis.Value)
            {
                continue;
            }

            // The payload bytes are the source of truth. A document without them is skipped.
            var brut = ValeursFirestore.LireOctets(champs, "contenu");
            if (brut is null)
            {
                continue;
            }

            MessageChiffre? message;
            try
            {
                // Uses the same Options as DeposerAsync, so the property names match.
                message = JsonSerializer.Deserialize<MessageChiffre>(brut, Options);
            }
            catch (JsonException)
            {
                continue; // document corrompu : on l'ignore
            }

            // The document id and the outer expediteurId must match the embedded message. A
            // document whose indexed fields disagree with its payload is dropped.
            if (message is null || message.MessageId != nom
                || ValeursFirestore.LireTexte(champs, "expediteurId") != message.ExpediteurId)
            {
                continue;
            }

            resultats.Add(new MessageDistant(message, deposeLe.Value));
        }

        // Oldest first, by deposit time, whatever order the query returned.
        return resultats.OrderBy(m => m.DeposeLe).ToList();
    }

    public async Task<IReadOnlyList<byte[]>> TelechargerBlocsAsync(
        string messageId, Guid pieceJointeId, CancellationToken cancellationToken = default)
    {
        // Queries only this message's blocs subcollection, filtered on the attachment id in the
        // same N format used when depositing.
        var documents = await _client.RequeteAsync(
            cheminParent: $"messages/{messageId}",
            ClientFirestore.Requete(
                "blocs", ClientFirestore.Egal("pieceJointeId", ValeursFirestore.Texte(pieceJointeId.ToString("N")))),
            cancellationToken);

        // Blocks missing index or data are dropped. The rest are sorted by index, so documents
        // returned as 2,0,1 come back as 0,1,2.
        return documents
            .Select(d => (index: ValeursFirestore.LireEntier(d.Champs, "index"),
                          donnees: ValeursFirestore.LireOctets(d.Champs, "donnees")))
            .Where(b => b.index is not null && b.donnees is not null)
            .OrderBy(b => b.index!.Value)
            .Select(b => b.donnees!)
            .ToList();
    }

    public async Task PurgerAsync(string messageId, CancellationToken cancellationToken = default)
    {
        // Firestore ne supprime pas récursivement : on recense les blocs puis on supprime par lot.
        var racine = $"messages/{messageId}";
        // The message delete is appended last, so it lands in the final chunk. For example, 850
        // blocks plus the message make 851 writes, sent as chunks of 400, 400 and 51.
        var ecritures = (await _client.RequeteAsync(racine, ClientFirestore.Requete("blocs"), cancellationToken))
            .Select(b => _client.Supprimer($"{racine}/blocs/{b.Nom}"))
            .Append(_client.Supprimer(racine))
            .ToList();

        // If a later chunk fails, earlier blocks are already gone but the message document
        // remains. A new call lists only the remaining blocks.
        foreach (var lot in ecritures.Chunk(EcrituresParLot))
        {
            await _client.ValiderAsync(lot, cancellationToken);
        }
    }

    /// <summary>
    /// Deletes only the blocks. The message document stays, so ReleverAsync still returns it and
    /// TelechargerBlocsAsync then returns an empty list.
    /// </summary>
    public async Task PurgerPiecesJointesAsync(string messageId, CancellationToken cancellationToken = default)
    {
        var racine = $"messages/{messageId}";
        var blocs = await _client.RequeteAsync(racine, ClientFirestore.Requete("blocs"), cancellationToken);
        foreach (var lot in blocs.Select(b => _client.Supprimer($"{racine}/blocs/{b.Nom}")).Chunk(EcrituresParLot))
        {
            await _client.ValiderAsync(lot, cancellationToken);
        }
    }

    public async Task<int> PurgerExpiresAsync(
        string expediteurId, DateTimeOffset deposesAvant, CancellationToken cancellationToken = default)
    {
        // Selects this sender's messages deposited before the cutoff.
        var filtre = ClientFirestore.Et(
            ClientFirestore.Egal("expediteurId", ValeursFirestore.Texte(expediteurId)),
            ClientFirestore.Avant("deposeLe", deposesAvant));

        // At most 200 messages per call. A return value of 200 means more may remain.
        var expires = await _client.RequeteAsync(
            cheminParent: null,
            ClientFirestore.Requete("messages", filtre, limite: 200),
            cancellationToken);

        // Each message is purged in turn with all its blocks. A failure stops the loop and leaves
        // the rest for a later call.
        foreach (var (nom, _) in expires)
        {
            await PurgerAsync(nom, cancellationToken);
        }

        return expires.Count;
    }

    /// <summary>
    /// Each receipt gets a fresh random document id, so depositing the same receipt twice stores it
    /// twice. The whole list goes in one commit, and the time "le" is stored as Unix milliseconds.
    /// </summary>
    public Task DeposerAccusesAsync(
        IReadOnlyList<AccuseDistant> accuses, CancellationToken cancellationToken = default) =>
        _client.ValiderAsync(accuses.Select(a => _client.Creer($"accuses/{Guid.NewGuid():N}", new JsonObject
        {
            ["messageId"] = ValeursFirestore.Texte(a.MessageId),
            ["expediteurId"] = ValeursFirestore.Texte(a.ExpediteurId),
            ["destinataireId"] = ValeursFirestore.Texte(a.DestinataireId),
            ["type"] = ValeursFirestore.Texte(a.Type.ToString()),
            ["le"] = ValeursFirestore.Entier(a.Le.ToUnixTimeMilliseconds()),
            ["signature"] = ValeursFirestore.Octets(a.Signature),
        }, ["deposeLe"])).ToList(), cancellationToken);

    /// <summary>
    /// Returns this sender's receipts deposited at or after depuis, paired with their deposit time,
    /// and deletes the older ones.
    /// </summary>
    public async Task<IReadOnlyList<(AccuseDistant Accuse, DateTimeOffset DeposeLe)>> ReleverAccusesAsync(
        string expediteurId, DateTimeOffset? depuis, CancellationToken cancellationToken = default)
    {
        // Capped at 5000 documents per call, with no ordering requested.
        var documents = await _client.RequeteAsync(
            cheminParent: null,
            ClientFirestore.Requete("accuses", ClientFirestore.Egal("expediteurId", ValeursFirestore.Texte(expediteurId)), limite: 5000),
            cancellationToken);

        var retenus = new List<(AccuseDistant, DateTimeOffset)>();
        var aSupprimer = new List<JsonObject>();
        foreach (var (nom, champs) in documents)
        {
            // Receipts without deposeLe are neither returned nor deleted.
            var deposeLe = ValeursFirestore.LireDate(champs, "deposeLe");
            if (deposeLe is null)
            {
                continue;
            }

            // depuis is both a filter and a cleanup threshold: older receipts are queued for
            // deletion, never returned.
            if (depuis is not null && deposeLe.Value < depuis.Value)
            {
                aSupprimer.Add(_client.Supprimer($"accuses/{nom}"));
                continue;
            }

            // An unknown type name or a missing time skips the receipt but leaves it stored.
            if (!Enum.TryParse<TypeAccuse>(ValeursFirestore.LireTexte(champs, "type"), out var type)
                || ValeursFirestore.LireEntier(champs, "le") is not { } le)
            {
                continue;
            }

            // Missing text fields become empty strings and a missing signature becomes an empty
            // array, so signature checks downstream see empty data.
            retenus.Add((new AccuseDistant(
                ValeursFirestore.LireTexte(champs, "messageId") ?? string.Empty,
                ValeursFirestore.LireTexte(champs, "expediteurId") ?? string.Empty,
                ValeursFirestore.LireTexte(champs, "destinataireId") ?? string.Empty,
                type,
                DateTimeOffset.FromUnixTimeMilliseconds(le),
                ValeursFirestore.LireOctets(champs, "signature") ?? Array.Empty<byte>()), deposeLe.Value));
        }

        // Deletion runs only after the whole list is built. If a commit fails, the exception
        // propagates and the built list is not returned.
        foreach (var lot in aSupprimer.Chunk(EcrituresParLot))
        {
            await _client.ValiderAsync(lot, cancellationToken);
        }

        return retenus;
    }

    public async Task<IReadOnlyList<FicheAnnuaire>> ListerAsync(
        DateTimeOffset? depuis = null, CancellationToken cancellationToken = default)
    {
        // majLe is named in every directory write, so with depuis set, only entries touched since
        // then come back.
        var filtre = depuis is null ? null : ClientFirestore.APartirDe("majLe", depuis.Value);
        var documents = await _client.RequeteAsync(null, ClientFirestore.Requete("annuaire", filtre, limite: 5000), cancellationToken);
        // Entries that VersFiche rejects (no valid posteId) are dropped.
        return documents.Select(d => VersFiche(d.Nom, d.Champs)).OfType<FicheAnnuaire>().ToList();
    }

    public async Task<FicheAnnuaire?> LireFicheAsync(string utilisateurId, CancellationToken cancellationToken = default)
    {
        var champs = await _client.LireAsync($"annuaire/{utilisateurId}", cancellationToken);
        // Null both when the document is absent and when its posteId is unreadable.
        return champs is null ? null : VersFiche(utilisateurId, champs);
    }

    public async Task PublierFicheAsync(FicheAnnuaire fiche, CancellationToken cancellationToken = default)
    {
        var chemin = $"annuaire/{fiche.UtilisateurId}";
        // Only the public fields. A null grade is stored as an empty string.
        var personnels = new JsonObject
        {
            ["nomAffiche"] = ValeursFirestore.Texte(fiche.NomAffiche),
            ["grade"] = ValeursFirestore.Texte(fiche.Grade ?? string.Empty),
            ["chiffrementSpki"] = ValeursFirestore.Octets(fiche.Cles?.ChiffrementSpki),
            ["signatureSpki"] = ValeursFirestore.Octets(fiche.Cles?.SignatureSpki),
        };

        // The read decides between creating and updating. The read and the write are two separate
        // calls.
        var existante = await _client.LireAsync(chemin, cancellationToken);
        if (existante is null)
        {
            // Création : l'identité constitutive, une inscription inactive et aucun niveau d'administration.
            personnels["utilisateurId"] = ValeursFirestore.Texte(fiche.UtilisateurId);
            // CompteId in N format. VersFiche accepts both this and the D format written for
            // posteId, since Guid.TryParse reads both.
            personnels["compteId"] = ValeursFirestore.Texte(fiche.CompteId?.ToString("N"));
            personnels["posteId"] = ValeursFirestore.Texte(fiche.PosteId.ToString());
            // A new entry starts inactive, so it shows in ListerInscriptionsAsync until
            // DefinirActifAsync sets it.
            personnels["actif"] = ValeursFirestore.Booleen(false);
            personnels["niveauAdministration"] = ValeursFirestore.Texte("Aucun");
            await _client.ValiderAsync([_client.Creer(chemin, personnels, ["majLe"])], cancellationToken);
        }
        else
        {
            // Mise à jour : UNIQUEMENT l'état public — nom, grade, clés. Le statut actif et le niveau
            // d'administration ne sont pas écrasés.
            await _client.ValiderAsync([_client.MettreAJour(chemin, personnels, ["majLe"])], cancellationToken);
        }
    }

    /// <summary>
    /// Lists every entry whose actif is false: new sign-ups and entries deactivated later, up to
    /// 1000.
    /// </summary>
    public async Task<IReadOnlyList<FicheAnnuaire>> ListerInscriptionsAsync(
        CancellationToken cancellationToken = default)
    {
        var documents = await _client.RequeteAsync(
            cheminParent: null,
            ClientFirestore.Requete("annuaire", ClientFirestore.Egal("actif", ValeursFirestore.Booleen(false)), limite: 1000),
            cancellationToken);
        return documents.Select(d => VersFiche(d.Nom, d.Champs)).OfType<FicheAnnuaire>().ToList();
    }

    /// <summary>
    /// Changes only actif and names majLe, so a later ListerAsync with depuis sees the change.
    /// </summary>
    public Task DefinirActifAsync(string utilisateurId, bool actif, CancellationToken cancellationToken = default) =>
        _client.ValiderAsync([_client.MettreAJour($"annuaire/{utilisateurId}",
            new JsonObject { ["actif"] = ValeursFirestore.Booleen(actif) }, ["majLe"])], cancellationToken);

    /// <summary>
    /// Fixe le <b>niveau d'administration</b> d'une fiche — distinct du <b>statut</b> actif.
    /// <see cref="PublierFicheAsync"/> ne réécrit pas ce niveau sur une fiche existante.
    /// </summary>
    public Task DefinirRoleAsync(string utilisateurId, string niveauAdministration, CancellationToken cancellationToken = default) =>
        _client.ValiderAsync([_client.MettreAJour($"annuaire/{utilisateurId}",
            new JsonObject { ["niveauAdministration"] = ValeursFirestore.Texte(niveauAdministration) }, ["majLe"])], cancellationToken);

    /// <summary>
    /// Turns directory fields into a FicheAnnuaire, or null when posteId is not a valid GUID.
    /// </summary>
    internal static FicheAnnuaire? VersFiche(string id, JsonObject champs)
    {
        if (!Guid.TryParse(ValeursFirestore.LireTexte(champs, "posteId"), out var posteId))
        {
            return null;
        }

        // Keys are exposed only when both are present. One missing key gives null for the whole
        // pair.
        var chiffrement = ValeursFirestore.LireOctets(champs, "chiffrementSpki");
        var signature = ValeursFirestore.LireOctets(champs, "signatureSpki");
        var compteId = Guid.TryParse(ValeursFirestore.LireTexte(champs, "compteId"), out var c) ? c : (Guid?)null;

        // Defaults for missing fields: name "?", inactive, majLe at DateTimeOffset.MinValue, level
        // "Aucun". This class never writes accreditations, so an absent value reads as 7.
        return new FicheAnnuaire(id, compteId, ValeursFirestore.LireTexte(champs, "nomAffiche") ?? "?",
            ValeursFirestore.LireTexte(champs, "grade"), posteId,
            ValeursFirestore.LireBooleen(champs, "actif") ?? false,
            chiffrement is null || signature is null ? null : new ClesPubliques(chiffrement, signature),
            ValeursFirestore.LireDate(champs, "majLe") ?? DateTimeOffset.MinValue,
            // Niveau d'administration, distinct du statut actif.
            ValeursFirestore.LireTexte(champs, "niveauAdministration") ?? "Aucun",
            (int)(ValeursFirestore.LireEntier(champs, "accreditations") ?? 7));
    }

    // ------------------------------------------------------------------
    // Le référentiel
    // ------------------------------------------------------------------

    public async Task<OrganigrammePublie?> LireOrganigrammeAsync(CancellationToken cancellationToken = default)
    {
        // Null unless the document exists and has both a version and contenu.
        var champs = await _client.LireAsync("referentiel/organigramme", cancellationToken);
        return champs is not null && ValeursFirestore.LireEntier(champs, "version") is { } version
            && ValeursFirestore.LireOctets(champs, "contenu") is { } contenu
            ? new OrganigrammePublie(version, contenu)
            : null;
    }

    /// <summary>
    /// Replaces the whole document with the given version and bytes. No comparison with the stored
    /// version happens here.
    /// </summary>
    public Task PublierOrganigrammeAsync(OrganigrammePublie organigramme, CancellationToken cancellationToken = default) =>
        _client.ValiderAsync([_client.Remplacer("referentiel/organigramme", new JsonObject
        {
            ["version"] = ValeursFirestore.Entier(organigramme.Version),
            ["contenu"] = ValeursFirestore.Octets(organigramme.Contenu),
        }, ["publieLe"])], cancellationToken);

    public Task PublierStructuresAsync(IReadOnlyList<StructureReferentielDto> structures, CancellationToken cancellationToken = default)
    {
        // The list is stored as JSON bytes, with its count kept beside it in "nombre".
        return _client.ValiderAsync([_client.Remplacer("referentiel/structures", new JsonObject
        {
            ["contenu"] = ValeursFirestore.Octets(JsonSerializer.SerializeToUtf8Bytes(structures, Options)),
            ["nombre"] = ValeursFirestore.Entier(structures.Count),
        }, ["publieLe"])], cancellationToken);
    }

    public async Task<IReadOnlyList<StructureReferentielDto>> LireStructuresAsync(CancellationToken cancellationToken = default)
    {
        // Document public : la demande de compte le lit avant que le compte existe.
        var champs = await _client.LireAsync("referentiel/structures", cancellationToken, anonyme: true);
        // A missing document or missing contenu gives an empty list, not null.
        if (champs is null || ValeursFirestore.LireOctets(champs, "contenu") is not { } contenu)
        {
            return Array.Empty<StructureReferentielDto>();
        }

        // Malformed contenu throws JsonException to the caller. A JSON null gives an empty list.
        return JsonSerializer.Deserialize<List<StructureReferentielDto>>(contenu, Options) ?? new List<StructureReferentielDto>();
    }

    // ------------------------------------------------------------------
    // Propositions d'organigramme
    // ------------------------------------------------------------------

    public Task SoumettrePropositionAsync(PropositionOrganigrammeDto proposition, CancellationToken cancellationToken = default)
    {
        // The path comes from the proposal's own Id. With Remplacer, resubmitting the same Id
        // overwrites every field, statut included.
        var chemin = $"propositions/{proposition.Id}";
        // Optional properties map to null entries. Guids use the D format and dates use Unix
        // milliseconds, which VersProposition parses back.
        var champs = new JsonObject
        {
            ["type"] = ValeursFirestore.Texte(proposition.Type),
            ["structureParentId"] = ValeursFirestore.Texte(proposition.StructureParentId.ToString("D")),
            ["intitule"] = ValeursFirestore.Texte(proposition.Intitule),
            ["sigle"] = proposition.Sigle is null ? null : ValeursFirestore.Texte(proposition.Sigle),
            ["typeStructure"] = proposition.TypeStructure is null ? null : ValeursFirestore.Texte(proposition.TypeStructure),
            ["posteId"] = proposition.PosteId is null ? null : ValeursFirestore.Texte(proposition.PosteId.Value.ToString("D")),
            ["auteurId"] = ValeursFirestore.Texte(proposition.AuteurId),
            ["auteurNom"] = proposition.AuteurNom is null ? null : ValeursFirestore.Texte(proposition.AuteurNom),
            ["statut"] = ValeursFirestore.Texte(proposition.Statut),
            ["traitePar"] = proposition.TraitePar is null ? null : ValeursFirestore.Texte(proposition.TraitePar),
            ["dateDemande"] = ValeursFirestore.Entier(proposition.DateDemande.ToUnixTimeMilliseconds()),
            ["dateTraitement"] = proposition.DateTraitement is { } dt ? ValeursFirestore.Entier(dt.ToUnixTimeMilliseconds()) : null,
        };
        return _client.ValiderAsync([_client.Remplacer(chemin, champs, ["majLe"])], cancellationToken);
    }

    public async Task<IReadOnlyList<PropositionOrganigrammeDto>> ListerPropositionsAsync(
        string? statut = null, CancellationToken cancellationToken = default)
    {
        // Without a statut, every proposal is listed, up to 500.
        var filtre = statut is not null ? ClientFirestore.Egal("statut", ValeursFirestore.Texte(statut)) : null;
        var documents = await _client.RequeteAsync(null, ClientFirestore.Requete("propositions", filtre, limite: 500), cancellationToken);
        // Only the last path segment is kept as the Id, so a full resource name and a bare id give
        // the same result.
        return documents.Select(d => VersProposition(d.Nom.Split('/').Last(), d.Champs)).ToList();
    }

    public Task MettreAJourPropositionAsync(string id, string statut, string? intitule, string traitePar, CancellationToken cancellationToken = default)
    {
        // dateTraitement takes the local clock in UTC at call time.
        var champs = new JsonObject
        {
            ["statut"] = ValeursFirestore.Texte(statut),
            ["traitePar"] = ValeursFirestore.Texte(traitePar),
            ["dateTraitement"] = ValeursFirestore.Entier(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()),
        };
        // When intitule is null, it is left out and MettreAJour keeps the stored title.
        if (intitule is not null)
        {
            champs["intitule"] = ValeursFirestore.Texte(intitule);
        }
        return _client.ValiderAsync([_client.MettreAJour($"propositions/{id}", champs, ["majLe"])], cancellationToken);
    }

    /// <summary>
    /// Missing fields fall back to type "Poste", Guid.Empty parent, empty title and author, status
    /// "EnAttente", and DateTimeOffset.MinValue for the request date.
    /// </summary>
    private static PropositionOrganigrammeDto VersProposition(string id, JsonObject champs) => new()
    {
        Id = id,
        Type = ValeursFirestore.LireTexte(champs, "type") ?? "Poste",
        StructureParentId = Guid.TryParse(ValeursFirestore.LireTexte(champs, "structureParentId"), out var sp) ? sp : Guid.Empty,
        Intitule = ValeursFirestore.LireTexte(champs, "intitule") ?? string.Empty,
        Sigle = ValeursFirestore.LireTexte(champs, "sigle"),
        TypeStructure = ValeursFirestore.LireTexte(champs, "typeStructure"),
        PosteId = Guid.TryParse(ValeursFirestore.LireTexte(champs, "posteId"), out var pid) ? pid : null,
        AuteurId = ValeursFirestore.LireTexte(champs, "auteurId") ?? string.Empty,
        AuteurNom = ValeursFirestore.LireTexte(champs, "auteurNom"),
        Statut = ValeursFirestore.LireTexte(champs, "statut") ?? "EnAttente",
        TraitePar = ValeursFirestore.LireTexte(champs, "traitePar"),
        DateDemande = ValeursFirestore.LireEntier(champs, "dateDemande") is { } dd ? DateTimeOffset.FromUnixTimeMilliseconds(dd) : DateTimeOffset.MinValue,
        DateTraitement = ValeursFirestore.LireEntier(champs, "dateTraitement") is { } dt ? DateTimeOffset.FromUnixTimeMilliseconds(dt) : null,
    };

    // ----- Coordination des mises à jour -----

    public async Task<string?> LireVersionMinimaleAsync(CancellationToken cancellationToken = default)
    {
        // Reads field versionMinimale of config/app. The read result goes straight to LireTexte,
        // even when the document is absent.
        return ValeursFirestore.LireTexte(await _client.LireAsync("config/app", cancellationToken), "versionMinimale");
    }

    public async Task<CoffreScelle?> LireCoffreAsync(string utilisateurId, CancellationToken cancellationToken = default)
    {
        var champs = await _client.LireAsync($"coffres/{utilisateurId}", cancellationToken);
        // All four fields are required. If any one is missing, the vault reads as absent.
        if (champs is null
            || ValeursFirestore.LireEntier(champs, "version") is not { } version
            || ValeursFirestore.LireEntier(champs, "iterations") is not { } iterations
            || ValeursFirestore.LireOctets(champs, "nonce") is not { } nonce
            || ValeursFirestore.LireOctets(champs, "chiffre") is not { } chiffre)
        {
            return null;
        }

        // Stored integers are read as long and narrowed to int here.
        return new CoffreScelle((int)version, (int)iterations, nonce, chiffre);
    }

    /// <summary>
    /// Replaces the user's whole vault document with the four sealed fields.
    /// </summary>
    public Task DeposerCoffreAsync(string utilisateurId, CoffreScelle coffre, CancellationToken cancellationToken = default) =>
        _client.ValiderAsync([_client.Remplacer($"coffres/{utilisateurId}", new JsonObject
        {
            ["version"] = ValeursFirestore.Entier(coffre.Version),
            ["iterations"] = ValeursFirestore.Entier(coffre.IterationsDerivation),
            ["nonce"] = ValeursFirestore.Octets(coffre.Nonce),
            ["chiffre"] = ValeursFirestore.Octets(coffre.Chiffre),
        }, ["majLe"])], cancellationToken);

    /// <summary>
    /// Web defaults (camelCase names, case-insensitive reading) shape the stored message and
    /// structure JSON. Changing them affects how existing documents are read.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);
}
