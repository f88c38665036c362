using System.Globalization;
using System.Text.Json;
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Organigramme;

namespace LanbeLia.Infrastructure.Messagerie;

/// <summary>
/// Relais asynchrone de la messagerie, fondé sur un répertoire partagé entre les
/// structures (partage SMB, Syncthing, ou tout volume synchronisé).
///
/// Disposition du répertoire :
///
/// <code>
/// annuaire/&lt;utilisateur&gt;.json          Fiche de publication d'un utilisateur.
/// coffres/&lt;utilisateur&gt;.json           Coffre scellé d'un utilisateur.
/// messages/&lt;messageId&gt;.json            Enveloppe déposée par un expéditeur.
/// blocs/&lt;messageId&gt;/&lt;pj&gt;/&lt;n&gt;.bin         Blocs chiffrés des pièces jointes.
/// accuses/&lt;guid&gt;.json                  Accusés de réception.
/// propositions/&lt;id&gt;.json               Propositions de modification de l'organigramme.
/// referentiel/organigramme.json        Version du référentiel d'organisation.
/// referentiel/structures.json          Structures du référentiel.
/// </code>
///
/// Choix de conception :
/// - Aucune initialisation n'est requise : le répertoire et ses sous-dossiers sont
///   créés à la première écriture.
/// - Chaque écriture dépose un fichier unique, remplacé de façon atomique.
/// - Chaque hôte horodate ses dépôts avec sa propre horloge, qui peut différer d'une
///   structure à l'autre, et la synchronisation du dossier peut livrer un dépôt en retard :
///   le prélèvement ne filtre donc pas sur l'heure de dépôt, et l'appelant écarte ce qu'il
///   détient déjà.
/// - Les répertoires sont listés explicitement et triés en mémoire.
/// </summary>
public sealed class RelaisDossierPartage
    : ITransportMessagerie, IAnnuaireDistant, IAdministrationAnnuaireDistant,
      IReferentielDistant, IPropositionsOrganigrammeDistant
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading, shared by every file this
    /// relay writes and reads.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    private readonly string _racine;
    private readonly TimeProvider _horloge;
    private readonly object _verrouHorloge = new();
    /// <summary>
    /// MinValue makes the first call always take the clock's time.
    /// </summary>
    private DateTimeOffset _dernierDepot = DateTimeOffset.MinValue;

    public RelaisDossierPartage(string racine, TimeProvider horloge)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(racine);
        _racine = racine;
        _horloge = horloge;
    }

    // -------------------------------------------------------------------- messages

    public async Task DeposerAsync(
        MessageChiffre message,
        IReadOnlyList<BlocsPieceJointe> piecesJointes,
        CancellationToken cancellationToken = default)
    {
        Verifier(message.MessageId);

        foreach (var pj in piecesJointes)
        {
            for (var n = 0; n < pj.Blocs.Count; n++)
            {
                // Blocks are written before the envelope, so a reader who sees the envelope in
                // messages/ finds its attachment blocks already in place.
                await EcrireAsync(CheminBloc(message.MessageId, pj.PieceJointeId, n), pj.Blocs[n], cancellationToken);
            }
        }

        // The recipient list is copied into the deposit record, because ReleverAsync filters on
        // this copy.
        var depot = new DepotMessage(message, [.. message.Destinataires], Horodater());
        // The envelope is stamped by this relay after all blocks are written. Its DeposeLe is
        // therefore later than every stamp issued before it.
        await EcrireJsonAsync(Chemin("messages", message.MessageId + ".json"), depot, cancellationToken);
    }

    public async Task<IReadOnlyList<MessageDistant>> ReleverAsync(
        string destinataireId,
        DateTimeOffset? depuis,
        CancellationToken cancellationToken = default)
    {
        var depots = await LireTousAsync<DepotMessage>("messages", cancellationToken);
        return depots
            .Where(d => d.Destinataires.Contains(destinataireId, StringComparer.Ordinal))
            .OrderBy(d => d.DeposeLe)
            .Select(d => new MessageDistant(d.Message, d.DeposeLe))
            .ToList();
    }

    public async Task<IReadOnlyList<byte[]>> TelechargerBlocsAsync(
        string messageId,
        Guid pieceJointeId,
        CancellationToken cancellationToken = default)
    {
        Verifier(messageId);
        var dossier = Path.Combine(_racine, "blocs", messageId, pieceJointeId.ToString("N"));
        if (!Directory.Exists(dossier))
        {
            // A missing folder gives an empty list, not an error.
            return Array.Empty<byte[]>();
        }

        // Tri numérique explicite : l'ordre des blocs doit être conservé à l'identique.
        var fichiers = Directory.GetFiles(dossier, "*.bin")
            .Select(f => (Chemin: f, Ordre: int.TryParse(Path.GetFileNameWithoutExtension(f), NumberStyles.None,
                CultureInfo.InvariantCulture, out var i) ? i : -1))
            .Where(f => f.Ordre >= 0)
            .OrderBy(f => f.Ordre)
            .ToList();

        var blocs = new List<byte[]>(fichiers.Count);
        foreach (var fichier in fichiers)
        {
            blocs.Add(await File.ReadAllBytesAsync(fichier.Chemin, cancellationToken));
        }

        return blocs;
    }

    // ---------------------------------------------------------------------- accusés

    public async Task DeposerAccusesAsync(
        IReadOnlyList<AccuseDistant> accuses,
        CancellationToken cancellationToken = default)
    {
        foreach (var accuse in accuses)
        {
            // A fresh name per receipt means two receipts never overwrite each other, even for the
            // same message.
            var nom = $"{Guid.NewGuid():N}.json";
            await EcrireJsonAsync(Chemin("accuses", nom), new DepotAccuse(accuse, Horodater()), cancellationToken);
        }
    }

    public async Task<IReadOnlyList<(AccuseDistant Accuse, DateTimeOffset DeposeLe)>> ReleverAccusesAsync(
        string expediteurId,
        DateTimeOffset? depuis,
        CancellationToken cancellationToken = default)
    {
        var depots = await LireTousAsync<DepotAccuse>("accuses", cancellationToken);
        return depots
            .Where(d => d.Accuse.ExpediteurId == expediteurId)
            .OrderBy(d => d.DeposeLe)
            .Select(d => (d.Accuse, d.DeposeLe))
            .ToList();
    }

    // ---------------------------------------------------------------------- purges

    public Task PurgerAsync(string messageId, CancellationToken cancellationToken = default)
    {
        Verifier(messageId);

        var enveloppe = Chemin("messages", messageId + ".json");
        if (File.Exists(enveloppe))
        {
            // The envelope is removed before the blocks, so a reader stops seeing the message
            // before its blocks disappear.
            File.Delete(enveloppe);
        }

        var blocs = Path.Combine(_racine, "blocs", messageId);
        if (Directory.Exists(blocs))
        {
            Directory.Delete(blocs, recursive: true);
        }

        return Task.CompletedTask;
    }

    // Seules les pièces jointes sont retirées ; l'enveloppe, elle, reste en place.
    public Task PurgerPiecesJointesAsync(
        string messageId,
        CancellationToken cancellationToken = default)
    {
        Verifier(messageId);

        var blocs = Path.Combine(_racine, "blocs", messageId);
        if (Directory.Exists(blocs))
        {
            Directory.Delete(blocs, recursive: true);
        }

        return Task.CompletedTask;
    }

    public async Task<int> PurgerExpiresAsync(
        string expediteurId,
        DateTimeOffset deposesAvant,
        CancellationToken cancellationToken = default)
    {
        var depots = await LireTousAsync<DepotMessage>("messages", cancellationToken);
        var expires = depots
            .Where(d => d.Message.ExpediteurId == expediteurId && d.DeposeLe < deposesAvant)
            .ToList();

        foreach (var depot in expires)
        {
            await PurgerAsync(depot.Message.MessageId, cancellationToken);
        }

        // This is the number of envelopes found expired, counted before deletion.
        return expires.Count;
    }

    // --------------------------------------------------------------------- annuaire

    public async Task<IReadOnlyList<FicheAnnuaire>> ListerAsync(
        DateTimeOffset? depuis = null,
        CancellationToken cancellationToken = default)
    {
        // Lecture intégrale à chaque interrogation.
        // Every entry is returned, as for messages: MajLe comes from the publishing host's clock.
        return await LireTousAsync<FicheAnnuaire>("annuaire", cancellationToken);
    }

    public async Task<FicheAnnuaire?> LireFicheAsync(
        string utilisateurId,
        CancellationToken cancellationToken = default)
    {
        Verifier(utilisateurId);
        var chemin = Chemin("annuaire", utilisateurId + ".json");
        // Returns null when the user has no entry.
        return File.Exists(chemin) ? await LireJsonAsync<FicheAnnuaire>(chemin, cancellationToken) : null;
    }

    public Task PublierFicheAsync(FicheAnnuaire fiche, CancellationToken cancellationToken = default)
    {
        Verifier(fiche.UtilisateurId);
        // MajLe is always replaced by the relay's stamp, whatever the sender put in it.
        var horodatee = fiche with { MajLe = Horodater() };
        return EcrireJsonAsync(Chemin("annuaire", fiche.UtilisateurId + ".json"), horodatee, cancellationToken);
    }

    public async Task<IReadOnlyList<FicheAnnuaire>> ListerInscriptionsAsync(
        CancellationToken cancellationToken = default)
    {
        var fiches = await LireTousAsync<FicheAnnuaire>("annuaire", cancellationToken);
        // Registrations are the entries not yet active.
        return fiches.Where(f => !f.EstActif).ToList();
    }

    public async Task DefinirActifAsync(
        string utilisateurId,
        bool actif,
        CancellationToken cancellationToken = default)
    {
        var fiche = await LireFicheAsync(utilisateurId, cancellationToken);
        if (fiche is null)
        {
            // An unknown user is ignored silently.
            return;
        }

        // L'horodatage est posé par PublierFicheAsync : il doit l'être
        // aussi ici, faute de quoi le « plus récent gagne » laisserait la publication
        // périodique de l'hôte revalider un compte que l'administration vient de suspendre.
        await EcrireJsonAsync(
            Chemin("annuaire", utilisateurId + ".json"),
            fiche with { EstActif = actif, MajLe = Horodater() },
            cancellationToken);
    }

    public async Task DefinirRoleAsync(
        string utilisateurId,
        string niveauAdministration,
        CancellationToken cancellationToken = default)
    {
        var fiche = await LireFicheAsync(utilisateurId, cancellationToken);
        if (fiche is null)
        {
            return;
        }

        // The role change is stamped for the same reason as DefinirActifAsync. Without it, an
        // older periodic publication could win.
        await EcrireJsonAsync(
            Chemin("annuaire", utilisateurId + ".json"),
            fiche with { NiveauAdministration = niveauAdministration, MajLe = Horodater() },
            cancellationToken);
    }

    // ----------------------------------------------------------------- référentiel

    public async Task<OrganigrammePublie?> LireOrganigrammeAsync(
        CancellationToken cancellationToken = default)
    {
        var chemin = Chemin("referentiel", "organigramme.json");
        return File.Exists(chemin) ? await LireJsonAsync<OrganigrammePublie>(chemin, cancellationToken) : null;
    }

    public Task PublierOrganigrammeAsync(
        OrganigrammePublie organigramme,
        CancellationToken cancellationToken = default)
        => EcrireJsonAsync(Chemin("referentiel", "organigramme.json"), organigramme, cancellationToken);

    public Task PublierStructuresAsync(
        IReadOnlyList<StructureReferentielDto> structures,
        CancellationToken cancellationToken = default)
        => EcrireJsonAsync(Chemin("referentiel", "structures.json"), structures, cancellationToken);

    public async Task<IReadOnlyList<StructureReferentielDto>> LireStructuresAsync(
        CancellationToken cancellationToken = default)
    {
        var chemin = Chemin("referentiel", "structures.json");
        if (!File.Exists(chemin))
        {
            return [];
        }

        // A file holding JSON null gives an empty list.
        return await LireJsonAsync<List<StructureReferentielDto>>(chemin, cancellationToken) ?? [];
    }

    public Task SoumettrePropositionAsync(
        PropositionOrganigrammeDto proposition,
        CancellationToken cancellationToken = default)
    {
        // The Id is formatted to text so the same character rule as other identifiers applies.
        Verifier($"{proposition.Id}");
        return EcrireJsonAsync(Chemin("propositions", proposition.Id + ".json"), proposition, cancellationToken);
    }

    public async Task<IReadOnlyList<PropositionOrganigrammeDto>> ListerPropositionsAsync(
        string? statut = null,
        CancellationToken cancellationToken = default)
    {
        var toutes = await LireTousAsync<PropositionOrganigrammeDto>("propositions", cancellationToken);
        return statut is null
            ? toutes
            : toutes.Where(p => p.Statut == statut).ToList();
    }

    public async Task MettreAJourPropositionAsync(
        string id, string statut, string? intitule, string? traitePar,
        CancellationToken cancellationToken = default)
    {
        Verifier(id);
        var chemin = Chemin("propositions", id + ".json");
        // A missing file makes File.OpenRead throw FileNotFoundException. The ?? covers a file
        // holding JSON null.
        var original = await LireJsonAsync<PropositionOrganigrammeDto>(chemin, cancellationToken)
            ?? throw new FileNotFoundException("Proposition introuvable.");
        // Fields are copied one by one, so a field added to the DTO is dropped here unless it is
        // listed. DateTraitement comes from the relay clock.
        var maj = new PropositionOrganigrammeDto
        {
            Id = original.Id,
            Type = original.Type,
            StructureParentId = original.StructureParentId,
            StructureParentSigle = original.StructureParentSigle,
            Intitule = intitule ?? original.Intitule,
            Sigle = original.Sigle,
            TypeStructure = original.TypeStructure,
            PosteId = original.PosteId,
            AuteurId = original.AuteurId,
            AuteurNom = original.AuteurNom,
            Statut = statut,
            TraitePar = traitePar,
            DateDemande = original.DateDemande,
            DateTraitement = Horodater()
        };
        await EcrireJsonAsync(chemin, maj, cancellationToken);
    }

    public Task<string?> LireVersionMinimaleAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<string?>(null);

    // --------------------------------------------------------------------- coffres

    public async Task<CoffreScelle?> LireCoffreAsync(
        string utilisateurId,
        CancellationToken cancellationToken = default)
    {
        Verifier(utilisateurId);
        var chemin = Chemin("coffres", utilisateurId + ".json");
        // Returns null when the user has no vault.
        return File.Exists(chemin) ? await LireJsonAsync<CoffreScelle>(chemin, cancellationToken) : null;
    }

    public Task DeposerCoffreAsync(
        string utilisateurId,
        CoffreScelle coffre,
        CancellationToken cancellationToken = default)
    {
        Verifier(utilisateurId);
        // A new vault replaces the previous one.
        return EcrireJsonAsync(Chemin("coffres", utilisateurId + ".json"), coffre, cancellationToken);
    }

    // ------------------------------------------------------------------- internes

    /// <summary>
    /// Horloge du relais : l'heure locale du relais prime sur celle de l'hôte expéditeur.
    /// L'inégalité stricte garantit l'unicité d'une clé même si
    /// deux messages partent dans le même tick d'horloge.
    /// </summary>
    private DateTimeOffset Horodater()
    {
        lock (_verrouHorloge)
        {
            var maintenant = _horloge.GetUtcNow();
            // Each stamp is strictly later than the previous one. If the clock returns the same
            // instant twice, or goes back, the new stamp is the last stamp plus one tick. Example:
            // last = 10:00:00.0000000 and clock = 10:00:00.0000000 (or 09:59:59) gives
            // 10:00:00.0000001.
            _dernierDepot = maintenant > _dernierDepot
                ? maintenant
                : _dernierDepot.AddTicks(1);
            return _dernierDepot;
        }
    }

    private string Chemin(string dossier, string fichier)
        => Path.Combine(_racine, dossier, fichier);

    private string CheminBloc(string messageId, Guid pieceJointeId, int index)
        => Path.Combine(_racine, "blocs", messageId, pieceJointeId.ToString("N"), index.ToString(CultureInfo.InvariantCulture) + ".bin");

    private Task EcrireJsonAsync<T>(string chemin, T valeur, CancellationToken cancellationToken)
        => EcrireAsync(chemin, JsonSerializer.SerializeToUtf8Bytes(valeur, Options), cancellationToken);

    /// <summary>
    /// Écriture atomique : fichier temporaire puis déplacement. Indispensable sur un
    /// partage SMB, où un lecteur d'une autre structure pourrait sinon récupérer un
    /// JSON tronqué pendant l'écriture.
    /// </summary>
    private static async Task EcrireAsync(string chemin, byte[] contenu, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(chemin)!);
        // The temporary file sits in the same folder as the target, so the move is a rename within
        // one volume. The Guid keeps concurrent writers of the same target apart. The .tmp suffix
        // keeps it out of the *.json and *.bin listings.
        var temporaire = $"{chemin}.{Guid.NewGuid():N}.tmp";
        await File.WriteAllBytesAsync(temporaire, contenu, cancellationToken);
        // Overwrite lets republishing replace the earlier file in one step.
        File.Move(temporaire, chemin, overwrite: true);
    }

    private static async Task<T?> LireJsonAsync<T>(string chemin, CancellationToken cancellationToken)
    {
        await using var flux = File.OpenRead(chemin);
        return await JsonSerializer.DeserializeAsync<T>(flux, Options, cancellationToken);
    }

    private async Task<List<T>> LireTousAsync<T>(string dossier, CancellationToken cancellationToken)
    {
        var chemin = Path.Combine(_racine, dossier);
        if (!Directory.Exists(chemin))
        {
            // A folder not yet created means nothing has been deposited, so the result is empty.
            return [];
        }

        var resultats = new List<T>();
        // Only *.json files are read, so temporary files from an ongoing write are skipped.
        foreach (var fichier in Directory.GetFiles(chemin, "*.json"))
        {
            try
            {
                var valeur = await LireJsonAsync<T>(fichier, cancellationToken);
                if (valeur is not null)
                {
                    resultats.Add(valeur);
                }
            }
            catch (Exception ex) when (ex is FileNotFoundException or JsonException)
            {
                // Un fichier retiré ou incomplet entre le listage et la lecture ne doit
                // pas faire échouer tout le relevé : il sera simplement relu au prochain.
            }
        }

        return resultats;
    }

    /// <summary>
    /// Garde-fou contre la traversée de chemin : l'identifiant provient du réseau et
    /// sert à composer un nom de fichier.
    /// </summary>
    private static void Verifier(string identifiant)
    {
        // Only ASCII letters, digits, '-' and '_' pass. This excludes '.', '/', '\\' and ':', so
        // the ID cannot leave its folder. Empty or blank IDs are rejected too.
        if (string.IsNullOrWhiteSpace(identifiant) || !identifiant.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_'))
        {
            throw new ArgumentException("Identifiant de relais invalide.", nameof(identifiant));
        }
    }

    // Champs minimaux nécessaires au relais et à son prélèvement.
    private sealed record DepotMessage(MessageChiffre Message, IReadOnlyList<string> Destinataires, DateTimeOffset DeposeLe);

    /// <summary>
    /// The deposit stamp travels with the receipt so the sender can page by relay time.
    /// </summary>
    private sealed record DepotAccuse(AccuseDistant Accuse, DateTimeOffset DeposeLe);
}
