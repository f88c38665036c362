/*
 * Starts a local Firebase server for each test, attaches one or more PCs to it through the
 * RelaisDeTest helpers, and drives sign-in, token refresh, restart, account copy and password
 * change through services taken from each PC. The PCs share only the server and its file. Whatever
 * one PC sees of another's actions must therefore have been stored online. ModifierDocument writes
 * straight into that file to act as an operator validating or changing directory entries.
 */
using System.Text.Json.Nodes;
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Services;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Securite;
using LanbeLia.Infrastructure.Data;
using static LanbeLia.Tests.Cloud.RelaisDeTest;

namespace LanbeLia.Tests.Cloud;

/// <summary>Comptes et sessions en ligne : Firebase Auth à travers le remplaçant local.</summary>
public sealed class ConnexionFirebaseTests
{
    /// <summary>
    /// With creerSiAbsent true the remote account is created. With false it is only signed into.
    /// Refusal messages differ between a wrong password and an address that already exists.
    /// </summary>
    [Fact]
    public async Task Connexion_distante_cree_puis_retrouve_le_compte_et_interprete_les_refus()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var pc = await PosteAsync(fb);
        var compte = await ConnecterAsync(pc, "agent@plan.example");
        var connexion = pc.Get<IConnexionDistante>();

        await connexion.ConnecterAsync(compte.Id, compte.Identifiant, "secret-distant", creerSiAbsent: true);
        var uid = pc.Get<IIdentiteMessagerie>().UtilisateurIdCourant;
        Assert.NotNull(uid);
        // Signing in without creation must reach the account created just above, so the current
        // uid is unchanged.
        await connexion.ConnecterAsync(compte.Id, compte.Identifiant, "secret-distant", creerSiAbsent: false);
        Assert.Equal(uid, pc.Get<IIdentiteMessagerie>().UtilisateurIdCourant);

        // Mauvais mot de passe : refus ; à la création, l'adresse existe déjà et n'est pas écrasée.
        var refus = await Assert.ThrowsAsync<DomainException>(() =>
            connexion.ConnecterAsync(compte.Id, compte.Identifiant, "autre-secret", creerSiAbsent: false));
        Assert.Contains("mot de passe différent", refus.Message);
        // Same wrong password, but with creation allowed: the address is already taken, so the
        // refusal says so and the existing account keeps its password.
        var existant = await Assert.ThrowsAsync<DomainException>(() =>
            connexion.ConnecterAsync(compte.Id, compte.Identifiant, "autre-secret", creerSiAbsent: true));
        Assert.Contains("existe déjà", existant.Message);
        // An unknown address is refused when creation is not allowed.
        await Assert.ThrowsAsync<DomainException>(() =>
            connexion.ConnecterAsync(Guid.NewGuid(), "inconnu@plan.example", "secret-distant", creerSiAbsent: false));
    }

    [Fact]
    public async Task Jeton_expire_est_rafraichi_avant_l_appel_ou_apres_un_401()
    {
        // The PC and the server get separate clocks, so each side's view of token expiry can be
        // moved on its own.
        var horlogePoste = new HorlogeDeTest();
        var horlogeServeur = new HorlogeDeTest();
        await using var fb = await FirebaseDeTest.DemarrerAsync(horlogeServeur);
        await using var pc = await PosteAsync(fb, horlogePoste);
        var uid = await EnLigneAsync(pc, "agent@plan.example");
        var annuaire = pc.Get<IAnnuaireDistant>();

        // Expiré des deux côtés : le poste rafraîchit de lui-même.
        horlogePoste.Avancer(TimeSpan.FromHours(2));
        horlogeServeur.Avancer(TimeSpan.FromHours(2));
        // EnLigneAsync stores no vault, so null here means the read went through after the refresh
        // instead of failing.
        Assert.Null(await annuaire.LireCoffreAsync(uid));

        // Expiré pour le seul serveur : 401, rafraîchissement, nouvel essai.
        horlogeServeur.Avancer(TimeSpan.FromHours(2));
        // Only the server clock moves: the PC still trusts its token, the server answers 401, and
        // the test expects a refresh, a retry and the same null result.
        Assert.Null(await annuaire.LireCoffreAsync(uid));

        // Jetons révoqués par un changement de mot de passe ailleurs : le rafraîchissement est refusé.
        await using var autre = await PosteAsync(fb, horlogeServeur);
        var compte = await ConnecterAsync(autre, "agent@plan.example");
        await autre.Get<IConnexionDistante>().ConnecterAsync(compte.Id, compte.Identifiant, "secret-distant", creerSiAbsent: false);
        await autre.Get<IConnexionDistante>().ChangerMotDePasseAsync("nouveau-secret");
        // After the password change made on the other PC, the first PC's refresh is refused and
        // surfaces as AccesDistantRefuseException.
        await Assert.ThrowsAsync<AccesDistantRefuseException>(() => annuaire.LireCoffreAsync(uid));
    }

    [Fact]
    public async Task Session_en_ligne_est_reprise_apres_un_redemarrage()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var premier = await PosteAsync(fb);
        var uid = await EnLigneAsync(premier, "agent@plan.example");

        // Reusing the first PC's folder lets the restarted PC find the stored online session. A
        // local sign-in alone then restores the same uid and allows online calls.
        await using var redemarre = await PosteAsync(fb, dossier: premier.Dossier);
        var resultat = await redemarre.Get<IAuthentificationService>().ConnecterAsync("agent@plan.example", MotDePasse);

        Assert.True(resultat.Succes, resultat.Message);
        Assert.Equal(uid, redemarre.Get<IIdentiteMessagerie>().UtilisateurIdCourant);
        Assert.Null(await redemarre.Get<IAnnuaireDistant>().LireCoffreAsync(uid));
    }

    /// <summary>
    /// The origin PC activates messaging, which publishes an inactive directory entry. The second
    /// PC has no local account, so its sign-in can only copy the account down, in three stages.
    /// </summary>
    [Fact]
    public async Task Connexion_en_ligne_recopie_un_compte_inconnu_si_sa_fiche_est_active_et_son_poste_connu()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var origine = await PosteAsync(fb);
        var uid = await ActiverAsync(origine, "agent@plan.example");
        var compteId = origine.Get<ISessionUtilisateur>().CompteId;
        await using var pc = await PosteAsync(fb);
        var auth = pc.Get<IAuthentificationService>();

        // Fiche publiée mais pas encore validée : rien n'est recopié.
        Assert.Equal(AuthentificationService.MessageEchecHorsLigne, (await auth.ConnecterAsync("agent@plan.example", MotDePasse)).Message);

        // Validée par l'opérateur, mais sur un poste absent de ce PC.
        ModifierDocument(fb, "annuaire/" + uid, f =>
        {
            // The operator marks the entry active but points posteId at a random post this PC does
            // not have, so the sign-in reports that the post is not yet in the org chart.
            f["actif"] = new JsonObject { ["booleanValue"] = true };
            f["posteId"] = new JsonObject { ["stringValue"] = Guid.NewGuid().ToString() };
        });
        Assert.Contains("pas encore dans l'organigramme", (await auth.ConnecterAsync("agent@plan.example", MotDePasse)).Message);

        // Pointing posteId at a seeded post removes the last obstacle to the copy.
        ModifierDocument(fb, "annuaire/" + uid, f =>
            f["posteId"] = new JsonObject { ["stringValue"] = PlanificationSeedIds.PosteChefDivisionOperations.ToString() });
        // The identifier is typed in mixed case, yet the lookup below in lower case finds the
        // copied account.
        var resultat = await auth.ConnecterAsync("Agent@Plan.example", MotDePasse);

        Assert.True(resultat.Succes, resultat.Message);
        var recopie = await pc.Get<ICompteUtilisateurRepository>().GetByIdentifiantAsync("agent@plan.example");
        // The copied account keeps the origin's Id and a password hash that verifies against the
        // same password.
        Assert.Equal(compteId, recopie!.Id);
        Assert.True(MotDePasseHasher.Verifier(MotDePasse, recopie.HashMotDePasse));
        Assert.Equal(uid, pc.Get<IIdentiteMessagerie>().UtilisateurIdCourant);

        // L'identité réservée, SuperAdmin dans l'annuaire en ligne, le reste une fois recopiée.
        await using var autre = await PosteAsync(fb);
        // The reserved identifier takes its SuperAdmin level from the online directory once
        // copied.
        var reserve = await ActiverAsync(autre, PolitiqueComptes.IdentifiantSuperAdministrateur);
        ModifierDocument(fb, "annuaire/" + reserve, f =>
        {
            f["actif"] = new JsonObject { ["booleanValue"] = true };
            f["niveauAdministration"] = new JsonObject { ["stringValue"] = "SuperAdmin" };
        });
        Assert.Equal("SuperAdmin", (await auth.ConnecterAsync(PolitiqueComptes.IdentifiantSuperAdministrateur, MotDePasse)).NiveauAdministration);
    }

    /// <summary>
    /// The origin activates messaging with the old password and keeps the rescue key. Its entry is
    /// set active so another PC may copy the account. The new password must then open both the
    /// online account and the vault on a second PC.
    /// </summary>
    [Fact]
    public async Task Changement_de_mot_de_passe_est_propage_en_ligne()
    {
        const string nouveau = "Nouveau-Mot-2025";
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var origine = await PosteAsync(fb);
        await ConnecterAsync(origine, "agent@plan.example");
        var secours = (await origine.Get<IActivationMessagerieService>().ActiverAsync(MotDePasse)).CleSecoursAImprimer;
        var uid = origine.Get<IIdentiteMessagerie>().UtilisateurIdCourant;
        ModifierDocument(fb, "annuaire/" + uid, f => f["actif"] = new JsonObject { ["booleanValue"] = true });

        // Null is the success result of ChangerMotDePasseAsync here.
        Assert.Null(await origine.Get<IAuthentificationService>().ChangerMotDePasseAsync(MotDePasse, nouveau));

        // Sur un autre PC : seul le nouveau mot de passe ouvre le compte en ligne et le coffre rescellé.
        await using var pc = await PosteAsync(fb);
        var auth = pc.Get<IAuthentificationService>();
        Assert.False((await auth.ConnecterAsync("agent@plan.example", MotDePasse)).Succes);
        Assert.True((await auth.ConnecterAsync("agent@plan.example", nouveau)).Succes);
        // Restoring with the new password and the rescue key printed at activation shows that the
        // vault was resealed under the new password.
        await pc.Get<IActivationMessagerieService>().RestaurerAsync(nouveau, secours!);
    }
}
