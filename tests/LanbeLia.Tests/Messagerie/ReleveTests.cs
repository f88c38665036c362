/*
 * Tests of the relève cycle that collects messages and receipts. They cover quarantine of altered
 * or unknown-sender messages, a non-delivery notice after 48 hours that a late receipt corrects,
 * restoration on a new PC, a relay that never answers, a shared-folder deposit that arrives late,
 * purging of deposits over 30 days old, a minimum app version and an imported chart publication.
 * Most tests share ReseauDeTest with two activated PCs and advance its clock to trigger time
 * rules.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Application.Services;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Infrastructure.Data;
using Microsoft.Extensions.DependencyInjection;
using static LanbeLia.Tests.Messagerie.ReseauDeTest;

namespace LanbeLia.Tests.Messagerie;

public sealed class ReleveTests
{
    [Fact]
    public async Task Un_message_altere_ou_d_un_inconnu_va_en_quarantaine_sans_accuse()
    {
        await using var reseau = await DemarrerAsync();
        var (a, b) = await reseau.DeuxPostesActivesAsync();
        var crypto = a.Get<ICryptoMessagerie>();
        // B's public keys are taken from B's own key ring, so both forged messages are truly
        // addressed to B.
        var pourB = new DestinataireCle(Id(b), crypto.ClesPubliquesDe(await b.Get<ContexteMessagerie>().TrousseauAsync()));
        // Encrypts [1, 2, 3] under a fresh id, with the test clock's time, from the given sender
        // id and private key, for B only.
        MessageChiffre Chiffrer(string expediteur, TrousseauPrive cle) => crypto.Chiffrer(
            new MessageAChiffrer(Guid.NewGuid().ToString("N"), expediteur, reseau.Horloge.GetUtcNow(), [1, 2, 3]), cle, [pourB]);
        // A genuine message signed by A with A's own key ring.
        var signe = Chiffrer(Id(a), await a.Get<ContexteMessagerie>().TrousseauAsync());
        var transport = a.Get<ITransportMessagerie>();
        // The reversed ciphertext changes the content after signing.
        await transport.DeposerAsync(signe with { Chiffre = [.. signe.Chiffre.Reverse()] }, []);
        // The sender id is not in the directory and the key ring is freshly generated.
        await transport.DeposerAsync(Chiffrer("inconnu", crypto.GenererTrousseau().Prive), []);

        var releve = await b.Get<IReleveMessagerieService>().ReleverAsync(false);

        // Neither message counts as received; both go to quarantine.
        Assert.Equal((0, 2), (releve.Recus, releve.Quarantaine));
        var motifs = new List<string?>();
        foreach (var m in await b.Get<IMessagerieService>().ListerAsync("Quarantaine"))
            motifs.Add((await b.Get<IMessagerieService>().OuvrirAsync(m.Id))!.MotifQuarantaine);
        Assert.Contains(motifs, m => m!.Contains("signature de l'expéditeur est invalide"));
        Assert.Contains(motifs, m => m!.Contains("inconnu de l'annuaire"));
        // Quarantined messages produce no receipt for A.
        Assert.Empty(await transport.ReleverAccusesAsync(Id(a), null));
    }

    [Fact]
    public async Task Sans_accuse_sous_48_heures_l_expediteur_recoit_un_avis_que_corrige_un_accuse_tardif()
    {
        await using var reseau = await DemarrerAsync();
        var (a, b) = await reseau.DeuxPostesActivesAsync();
        var envoye = await a.Get<IMessagerieService>().EnvoyerAsync(Message(b));

        // 49 hours is past the 48-hour wait with no receipt.
        reseau.Horloge.Avancer(TimeSpan.FromHours(49));
        await a.Get<IReleveMessagerieService>().ReleverAsync(false);

        // The recipient is marked NonDistribue, and A gets a notice in its own inbox.
        Assert.Equal("NonDistribue", await EtatDestinataireAsync(a, envoye.Id));
        Assert.Contains(await a.Get<IMessagerieService>().ListerAsync("Reception"), m => m.Objet == "Non distribué : Point de situation");
        // B collects the message, then A collects the late receipt, and the state returns to Recu.
        await b.Get<IReleveMessagerieService>().ReleverAsync(false);
        await a.Get<IReleveMessagerieService>().ReleverAsync(false);
        Assert.Equal("Recu", await EtatDestinataireAsync(a, envoye.Id));
        // Un envoi suivant fait avancer le curseur des accusés : le premier accusé, consommé, quitte le relais.
        reseau.Horloge.Avancer(TimeSpan.FromHours(3));
        await a.Get<IMessagerieService>().EnvoyerAsync(Message(b, "Suite"));
        await b.Get<IReleveMessagerieService>().ReleverAsync(false);
        await a.Get<IReleveMessagerieService>().ReleverAsync(false);
        await a.Get<IReleveMessagerieService>().ReleverAsync(false);

        // A restaure sa messagerie sur un nouveau PC : ses copies relevées du relais, accusées sur le premier, n'attendent rien.
        var a2 = await reseau.PosteAsync("alpha", PlanificationSeedIds.PosteChefDivisionOperations, NiveauAdministration.SuperAdmin,
            a.Get<ISessionUtilisateur>().CompteId);
        // Restores with the recovery key kept by the network fixture from A's activation.
        await a2.Get<IActivationMessagerieService>().RestaurerAsync(MotDePasse, reseau.CleSecoursA!);
        await a2.Get<IReleveMessagerieService>().ReleverAsync(false);
        // Both sent messages come back into Envoyes, and no non-delivery notice appears, although
        // 49 + 3 = 52 hours have passed since the first send.
        Assert.Equal(2, (await a2.Get<IMessagerieService>().ListerAsync("Envoyes")).Count);
        Assert.Empty(await a2.Get<IMessagerieService>().ListerAsync("Reception"));
    }

    /// <summary>Relais qui accepte la connexion sans jamais répondre : chaque appel finit comme le délai dépassé d'un HttpClient.</summary>
    private sealed class RelaisMuet : ITransportMessagerie
    {
        /// <summary>
        /// Builds the faulted task each member returns; members with no result use
        /// Delai&lt;bool&gt;, whose Task&lt;bool&gt; is also a Task.
        /// </summary>
        private static Task<T> Delai<T>() => Task.FromException<T>(new TaskCanceledException("Délai dépassé.", new TimeoutException(), new CancellationToken(true)));
        public Task DeposerAsync(MessageChiffre m, IReadOnlyList<BlocsPieceJointe> p, CancellationToken c = default) => Delai<bool>();
        public Task<IReadOnlyList<MessageDistant>> ReleverAsync(string d, DateTimeOffset? depuis, CancellationToken c = default) => Delai<IReadOnlyList<MessageDistant>>();
        public Task<IReadOnlyList<byte[]>> TelechargerBlocsAsync(string m, Guid p, CancellationToken c = default) => Delai<IReadOnlyList<byte[]>>();
        public Task DeposerAccusesAsync(IReadOnlyList<AccuseDistant> a, CancellationToken c = default) => Delai<bool>();
        public Task<IReadOnlyList<(AccuseDistant Accuse, DateTimeOffset DeposeLe)>> ReleverAccusesAsync(string e, DateTimeOffset? depuis, CancellationToken c = default)
            => Delai<IReadOnlyList<(AccuseDistant, DateTimeOffset)>>();
        public Task PurgerAsync(string m, CancellationToken c = default) => Delai<bool>();
        public Task PurgerPiecesJointesAsync(string m, CancellationToken c = default) => Delai<bool>();
        public Task<int> PurgerExpiresAsync(string e, DateTimeOffset avant, CancellationToken c = default) => Delai<int>();
    }

    [Fact]
    public async Task Un_relais_qui_ne_repond_plus_est_une_panne_reseau()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        // A PC on the Firebase emulator whose transport is replaced by RelaisMuet after the
        // default registrations.
        await using var pc = await PosteDeTest.CreerAsync(fb.Options, apres: s => s.AddSingleton<ITransportMessagerie>(new RelaisMuet()));
        // Activates through the cloud relay test helper with an account address.
        await Cloud.RelaisDeTest.ActiverAsync(pc, "agent@plan.example");

        // The timeout surfaces as an error text starting with "Relais injoignable", not as an
        // exception.
        Assert.StartsWith("Relais injoignable", (await pc.Get<IReleveMessagerieService>().ReleverAsync(false)).Erreur);
    }

    [Fact]
    public async Task Un_depot_que_le_dossier_partage_livre_en_retard_est_tout_de_meme_releve()
    {
        await using var reseau = await DemarrerAsync(Dossier);
        var (a, b) = await reseau.DeuxPostesActivesAsync();
        await a.Get<IMessagerieService>().EnvoyerAsync(Message(b, "En retard"));
        // La synchronisation du dossier tarde : ce dépôt n'arrive chez B qu'après un dépôt plus récent.
        var depot = Assert.Single(Directory.GetFiles(Path.Combine(reseau.DossierPartage!, "messages")));
        File.Move(depot, depot + ".retard");
        // Three hours later, so the second deposit is strictly more recent than the hidden one.
        reseau.Horloge.Avancer(TimeSpan.FromHours(3));
        await a.Get<IMessagerieService>().EnvoyerAsync(Message(b, "À l'heure"));
        // B collects only the on-time message.
        Assert.Equal(1, (await b.Get<IReleveMessagerieService>().ReleverAsync(false)).Recus);

        File.Move(depot + ".retard", depot);

        // After the name is restored, the older deposit is still collected, giving two messages in
        // the inbox.
        Assert.Equal(1, (await b.Get<IReleveMessagerieService>().ReleverAsync(false)).Recus);
        Assert.Equal(2, (await b.Get<IMessagerieService>().ListerAsync("Reception")).Count);
    }

    [Fact]
    public async Task La_releve_purge_du_relais_les_messages_deposes_il_y_a_plus_de_30_jours()
    {
        await using var reseau = await DemarrerAsync();
        var (a, b) = await reseau.DeuxPostesActivesAsync();
        await a.Get<IMessagerieService>().EnvoyerAsync(Message(b, "Ancien"));
        // 31 days is past the 30-day limit for the first deposit.
        reseau.Horloge.Avancer(TimeSpan.FromDays(31));
        await a.Get<IMessagerieService>().EnvoyerAsync(Message(b, "Récent"));

        // It is A's relève, not B's, that purges the old deposit.
        await a.Get<IReleveMessagerieService>().ReleverAsync(false);

        // B finds only the recent message.
        Assert.Equal(1, (await b.Get<IReleveMessagerieService>().ReleverAsync(false)).Recus);
        Assert.Equal("Récent", Assert.Single(await b.Get<IMessagerieService>().ListerAsync("Reception")).Objet);
    }

    [Fact]
    public async Task Une_version_sous_le_minimum_de_l_organisation_ne_releve_plus()
    {
        await using var reseau = await DemarrerAsync();
        var (a, b) = await reseau.DeuxPostesActivesAsync();
        await a.Get<IMessagerieService>().EnvoyerAsync(Message(b));

        // A minimum version that this build is below.
        reseau.FixerVersionMinimale("999.0");
        var releve = await b.Get<IReleveMessagerieService>().ReleverAsync(false);

        Assert.Contains("n'est plus acceptée (minimum 999.0)", releve.Erreur);
        // Nothing is received once the version is refused.
        Assert.Equal(0, releve.Recus);
        // B has stored the organisation's minimum as 999.0.
        Assert.Equal(new Version(999, 0), await b.Get<IReferentielOrganigrammeService>().VersionMinimaleAsync());
    }

    [Fact]
    public async Task L_organigramme_publie_par_le_super_administrateur_est_importe_une_fois_a_la_releve()
    {
        await using var reseau = await DemarrerAsync();
        var (a, b) = await reseau.DeuxPostesActivesAsync(valider: false);
        var document = await a.Get<IOrganigrammeService>().ExporterDepuisBaseAsync();
        var nouveau = Guid.NewGuid();
        // The Dsmaa node's posts are replaced by a single new post with a fresh id.
        document = document with
        {
            Noeuds = document.Noeuds.Select(n => n.Id != PlanificationSeedIds.Dsmaa ? n
                : n with { Postes = [new() { Id = nouveau, Code = "DSMAA-MED", Intitule = "Médecin chef" }] }).ToList()
        };
        // The modified chart is first applied to A's database.
        Assert.True((await a.Get<IOrganigrammeImportService>().ImporterAsync(document)).EstApplique);

        // Publishing returns 1.
        Assert.Equal(1, await a.Get<IReferentielOrganigrammeService>().PublierAsync());

        // B's relève imports the published chart and reports it as a warning.
        Assert.Equal("Organigramme commun mis à jour.", (await b.Get<IReleveMessagerieService>().ReleverAsync(false)).Avertissement);
        // The new post now exists on B.
        Assert.Equal("DSMAA-MED", (await b.Get<IPosteEmploiService>().GetByIdAsync(nouveau)).Code);
        // A later sync finds nothing new and returns null, so the import happens only once.
        Assert.Null(await b.Get<IReferentielOrganigrammeService>().SynchroniserAsync());
        // B cannot publish the chart.
        await Assert.ThrowsAsync<DomainException>(() => b.Get<IReferentielOrganigrammeService>().PublierAsync());
    }
}
