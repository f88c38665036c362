/*
 * Starts a local Firebase server for each test, brings a PC online through RelaisDeTest, and
 * checks one Firestore-backed service. The services covered are directory entries, org chart
 * proposals, the public structure list, the published org chart, the message drop box and
 * receipts. Values are read back through the same PC or an anonymous one to show what the server
 * kept. ModifierDocument stands for an operator's manual edit of config/app.
 */
using System.Text.Json.Nodes;
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Organigramme;
using LanbeLia.Domain.Enums;
using LanbeLia.Infrastructure.Data;
using static LanbeLia.Tests.Cloud.RelaisDeTest;

namespace LanbeLia.Tests.Cloud;

/// <summary>Annuaire, propositions, référentiel et boîte aux lettres : Firestore à travers le remplaçant local.</summary>
public sealed class RelaisFirestoreTests
{
    /// <summary>
    /// The entry is published claiming active status and SuperAdmin. It reads back inactive with
    /// Aucun, so publishing never sets status or role; only the administration calls do, and a
    /// later republish keeps them.
    /// </summary>
    [Fact]
    public async Task Annuaire_publie_liste_et_lit_les_fiches_sans_ecraser_statut_ni_role()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var pc = await PosteAsync(fb);
        var uid = await EnLigneAsync(pc, "agent@plan.example");
        var annuaire = pc.Get<IAnnuaireDistant>();
        var administration = pc.Get<IAdministrationAnnuaireDistant>();
        // One second in the past, so the entry published just after falls inside
        // ListerAsync(avant).
        var avant = DateTimeOffset.UtcNow.AddSeconds(-1);
        var fiche = new FicheAnnuaire(uid, Guid.NewGuid(), "Agent", "Capitaine", PlanificationSeedIds.PosteChefDivisionOperations,
            true, new ClesPubliques([1, 2], [3, 4]), avant, "SuperAdmin", 7);

        await annuaire.PublierFicheAsync(fiche);
        var publiee = await annuaire.LireFicheAsync(uid);
        Assert.Equal((false, "Aucun", fiche.CompteId, fiche.PosteId), (publiee!.EstActif, publiee.NiveauAdministration, publiee.CompteId, publiee.PosteId));
        Assert.Equal([3, 4], publiee.Cles!.SignatureSpki);
        // An inactive entry is listed as a pending registration; once activated it leaves that
        // list, as checked below.
        Assert.Equal(uid, Assert.Single(await administration.ListerInscriptionsAsync()).UtilisateurId);

        await administration.DefinirActifAsync(uid, true);
        await administration.DefinirRoleAsync(uid, "AdminComptes");
        await annuaire.PublierFicheAsync(fiche with { NomAffiche = "Agent renommé" });

        var relue = Assert.Single(await annuaire.ListerAsync(avant));
        Assert.Equal(("Agent renommé", true, "AdminComptes"), (relue.NomAffiche, relue.EstActif, relue.NiveauAdministration));
        Assert.True(relue.MajLe >= avant);
        // A start bound one hour ahead excludes the entry, so ListerAsync filters on the update
        // time.
        Assert.Empty(await annuaire.ListerAsync(DateTimeOffset.UtcNow.AddHours(1)));
        Assert.Empty(await administration.ListerInscriptionsAsync());
        // An unknown uid gives null, not an exception.
        Assert.Null(await annuaire.LireFicheAsync("inconnu"));
    }

    /// <summary>
    /// The submitted sigle "bdr" is stored as "BDR". Validation with a new title moves the proposal
    /// from pending to validated, recording who handled it and when.
    /// </summary>
    [Fact]
    public async Task Propositions_soumises_listees_puis_validees()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var pc = await PosteAsync(fb);
        var uid = await EnLigneAsync(pc, "chef@plan.example");
        var propositions = pc.Get<IPropositionsOrganigrammeService>();

        var soumise = await propositions.SoumettreAsync(new SoumettrePropositionRequest
        {
            Type = "SousStructure", StructureParentId = PlanificationSeedIds.EmaaDivisionOperations,
            Intitule = "Bureau des drones", Sigle = "bdr", TypeStructure = "Bureau",
        });
        var enAttente = Assert.Single(await propositions.ListerEnAttenteAsync());
        Assert.Equal((soumise.Id, "BDR", uid, (Guid?)null), (enAttente.Id, enAttente.Sigle, enAttente.AuteurId, enAttente.PosteId));
        // Dates are compared in milliseconds, the precision the test expects to survive the round
        // trip.
        Assert.Equal(soumise.DateDemande.ToUnixTimeMilliseconds(), enAttente.DateDemande.ToUnixTimeMilliseconds());

        await propositions.ValiderAsync(soumise.Id, "Bureau des systèmes sans pilote");

        Assert.Empty(await propositions.ListerEnAttenteAsync());
        var validee = Assert.Single(await propositions.ListerValideesAsync());
        Assert.Equal(("Bureau des systèmes sans pilote", uid, "BDR"), (validee.Intitule, validee.TraitePar, validee.Sigle));
        Assert.NotNull(validee.DateTraitement);
    }

    /// <summary>
    /// Before any publication the anonymous PC lists nothing. After a SuperAdmin publishes the
    /// structure reference, the same PC, still without a session, reads it with its parent links.
    /// </summary>
    [Fact]
    public async Task Structures_publiees_se_lisent_avant_toute_session()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var demandeur = await PosteAsync(fb);
        var anonyme = demandeur.Get<IPropositionsOrganigrammeService>();
        Assert.Empty(await anonyme.ListerStructuresPubliquesAsync());

        await using var pc = await PosteAsync(fb);
        await EnLigneAsync(pc, "super@plan.example", NiveauAdministration.SuperAdmin);
        await pc.Get<IPropositionsOrganigrammeService>().PublierReferentielStructuresAsync();

        var structures = await anonyme.ListerStructuresPubliquesAsync();
        var division = Assert.Single(structures, s => s.Id == PlanificationSeedIds.EmaaDivisionOperations);
        Assert.Equal(PlanificationSeedIds.EmaaEtatMajor, division.ParentId);
        // Les autres lectures restent fermées sans session.
        await Assert.ThrowsAsync<AccesDistantRefuseException>(() => demandeur.Get<IReferentielDistant>().LireOrganigrammeAsync());
    }

    /// <summary>
    /// Each publication returns the next version number, starting at 1. The stored content starts
    /// with the gzip magic bytes 0x1f 0x8b.
    /// </summary>
    [Fact]
    public async Task Organigramme_publie_monte_de_version_et_se_relit()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var pc = await PosteAsync(fb);
        await EnLigneAsync(pc, "super@plan.example", NiveauAdministration.SuperAdmin);
        var referentiel = pc.Get<IReferentielOrganigrammeService>();
        var distant = pc.Get<IReferentielDistant>();
        Assert.Null(await distant.LireOrganigrammeAsync());

        Assert.Equal(1, await referentiel.PublierAsync());
        Assert.Equal(2, await referentiel.PublierAsync());

        var publie = await distant.LireOrganigrammeAsync();
        Assert.Equal(2, publie!.Version);
        Assert.Equal([0x1f, 0x8b], publie.Contenu[..2]);
        // Right after this PC's own publication, the test expects null from SynchroniserAsync.
        Assert.Null(await referentiel.SynchroniserAsync());

        // Version minimale posée à la main par l'opérateur (config/app).
        ModifierDocument(fb, "config/app", f => f["versionMinimale"] = new JsonObject { ["stringValue"] = "2.1.0" });
        // The string "2.1.0" written by the operator is read back as a Version.
        Assert.Equal(new Version(2, 1, 0), await referentiel.VersionMinimaleAsync());
    }

    /// <summary>
    /// A message with envelopes for "destinataire" and "autre" is dropped with two attachments, and
    /// ReleverAsync only returns messages holding an envelope for the given id. The since bound is
    /// inclusive, since DeposeLe still returns the message. Purging with DeposeLe as the limit
    /// removes nothing, while one second later removes it, along with its blocks.
    /// </summary>
    [Fact]
    public async Task Message_depose_se_releve_avec_les_blocs_de_ses_pieces_jointes()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var pc = await PosteAsync(fb);
        var uid = await EnLigneAsync(pc, "agent@plan.example");
        var transport = pc.Get<ITransportMessagerie>();
        var message = new MessageChiffre(1, Guid.NewGuid().ToString("N"), uid, DateTimeOffset.UtcNow, [1], [2], [3], [4],
            [new CleEnveloppee("destinataire", [5], [6]), new CleEnveloppee("autre", [7], [8])], [9]);
        var piece = Guid.NewGuid();
        // Twelve blocks of two bytes, [i, 2i], so that their order and contents can be checked on
        // download.
        var blocs = Enumerable.Range(0, 12).Select(i => new[] { (byte)i, (byte)(i * 2) }).ToList();

        // The second attachment, with its single block [42], checks that blocks are kept per
        // attachment and not mixed.
        await transport.DeposerAsync(message, [new BlocsPieceJointe(piece, blocs), new BlocsPieceJointe(Guid.NewGuid(), [[42]])]);

        var releve = Assert.Single(await transport.ReleverAsync("destinataire", null));
        Assert.Equal((message.MessageId, uid, 2), (releve.Message.MessageId, releve.Message.ExpediteurId, releve.Message.Enveloppes.Count));
        Assert.Equal(blocs, await transport.TelechargerBlocsAsync(message.MessageId, piece));
        Assert.Empty(await transport.ReleverAsync("tiers", null));
        Assert.Empty(await transport.ReleverAsync("destinataire", releve.DeposeLe.AddSeconds(1)));
        Assert.Single(await transport.ReleverAsync("destinataire", releve.DeposeLe));

        // Un second dépôt du même message (réponse du premier perdue) vaut dépôt ; sous un autre
        // expéditeur, il reste refusé (409). La purge des expirés efface message et blocs.
        await transport.DeposerAsync(message, []);
        // Dropping the same message again under the same sender succeeds; under another sender it
        // is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => transport.DeposerAsync(message with { ExpediteurId = "autre" }, []));
        Assert.Equal(0, await transport.PurgerExpiresAsync(uid, releve.DeposeLe));
        Assert.Equal(1, await transport.PurgerExpiresAsync(uid, releve.DeposeLe.AddSeconds(1)));
        Assert.Empty(await transport.ReleverAsync("destinataire", null));
        Assert.Empty(await transport.TelechargerBlocsAsync(message.MessageId, piece));
    }

    /// <summary>
    /// Three receipts are dropped: two for "expediteur" on m1 and one for "autre" on m2. Once read,
    /// those for "expediteur" are no longer returned, while those for "autre" are still there.
    /// </summary>
    [Fact]
    public async Task Accuses_deposes_se_relevent_puis_les_anciens_sont_effaces()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var pc = await PosteAsync(fb);
        var uid = await EnLigneAsync(pc, "agent@plan.example");
        var transport = pc.Get<ITransportMessagerie>();
        // The current time is cut to whole milliseconds, so the value read back compares equal to
        // Le.
        var le = DateTimeOffset.FromUnixTimeMilliseconds(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());

        await transport.DeposerAccusesAsync([
            new AccuseDistant("m1", "expediteur", uid, TypeAccuse.Recu, le, [1, 2]),
            new AccuseDistant("m1", "expediteur", uid, TypeAccuse.Lu, le, [3]),
            new AccuseDistant("m2", "autre", uid, TypeAccuse.Recu, le, [4])]);

        var releves = await transport.ReleverAccusesAsync("expediteur", null);
        // Order() is applied so the check does not depend on the order in which receipts come
        // back.
        Assert.Equal([TypeAccuse.Recu, TypeAccuse.Lu], releves.Select(r => r.Accuse.Type).Order());
        var recu = releves.Single(r => r.Accuse.Type == TypeAccuse.Recu).Accuse;
        Assert.Equal(("m1", uid, le), (recu.MessageId, recu.DestinataireId, recu.Le));
        Assert.Equal([1, 2], recu.Signature);

        Assert.Empty(await transport.ReleverAccusesAsync("expediteur", DateTimeOffset.UtcNow.AddHours(1)));
        Assert.Empty(await transport.ReleverAccusesAsync("expediteur", null));
        Assert.Single(await transport.ReleverAccusesAsync("autre", null));
    }
}
