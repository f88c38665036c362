/*
 * Tests sign-in through the authentication service: the session opens with the level and rights
 * derived from the account and its post. The remaining tests cover the forced password change,
 * lockout after repeated failures, and refusals for unknown, disabled or post-disabled accounts.
 * Each test starts a test Firebase server, and AvecUnCompteAsync creates one account on the seeded
 * chief post under a super-administrator session. That session is then closed, so every login
 * starts from a closed session.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Services;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Infrastructure.Data;

namespace LanbeLia.Tests.Planification;

public sealed class ConnexionTests
{
    /// <summary>
    /// The identifier as stored; tests also log in with padded or mixed-case variants of it.
    /// </summary>
    private const string Chef = "chef.dops@fac.example";

    /// <summary>Base neuve, un compte sans niveau attribué sur le poste (chef) amorcé ; session fermée.</summary>
    private static async Task<PosteDeTest> AvecUnCompteAsync(FirebaseDeTest firebase)
    {
        // The options link this PC to the test Firebase server started by the caller.
        var pc = await PosteDeTest.CreerAsync(firebase.Options);
        // A new database holds no account; the super-administrator session below works without
        // one.
        Assert.False(await pc.Get<IAuthentificationService>().ExisteCompteAsync());
        Amorce.OuvrirSuperAdmin(pc);
        await Amorce.CreerCompteAsync(pc, Chef, PlanificationSeedIds.PosteChefDivisionOperations);
        // Closed so that each test opens the session only by logging in.
        pc.Get<ISessionUtilisateur>().Fermer();
        return pc;
    }

    [Fact]
    public async Task Connexion_ouvre_la_session_avec_le_niveau_et_les_droits_du_compte_et_du_poste()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var pc = await AvecUnCompteAsync(fb);
        var auth = pc.Get<IAuthentificationService>();

        // The padded, mixed-case identifier still matches after trimming and lowercasing.
        var resultat = await auth.ConnecterAsync("  Chef.DOPS@fac.example ", Amorce.MotDePasse);

        // The message is passed so that a failed assertion shows the refusal reason.
        Assert.True(resultat.Succes, resultat.Message);
        Assert.True(await auth.ExisteCompteAsync());
        // Le poste est chef de structure : le compte sans niveau attribué devient AdminComptes et
        // reçoit l'administration en plus de ses accréditations.
        Assert.Equal("AdminComptes", resultat.NiveauAdministration);
        Assert.Equal(["Planification", "Administration"], resultat.Accreditations);
        Assert.Equal("EMAA-DOPS-CHEF", resultat.PosteCode);
        var session = pc.Get<ISessionUtilisateur>();
        Assert.Equal(PlanificationSeedIds.PosteChefDivisionOperations, session.PosteId);
        Assert.Equal(NiveauAdministration.AdminComptes, session.Niveau);
        Assert.True(session.AAcces(Accreditations.Planification | Accreditations.Administration));
        // The structure comes from the post: the seeded chief post belongs to the operations
        // division.
        Assert.Equal(PlanificationSeedIds.EmaaDivisionOperations, session.StructureId);
        // Display name set by Amorce at creation.
        Assert.Equal("Titulaire " + Chef, session.NomAffiche);
    }

    [Fact]
    public async Task Changement_obligatoire_du_mot_de_passe_puis_deconnexion()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var pc = await AvecUnCompteAsync(fb);
        var auth = pc.Get<IAuthentificationService>();
        const string nouveau = "Autre#Secret-2027";

        // A new account logs in with the forced-change flag set.
        Assert.True((await auth.ConnecterAsync(Chef, Amorce.MotDePasse)).DoitChangerMotDePasse);
        // A null result means the change was accepted.
        Assert.Null(await auth.ChangerMotDePasseAsync(Amorce.MotDePasse, nouveau));
        auth.Deconnecter();
        Assert.False(pc.Get<ISessionUtilisateur>().EstOuverte);

        // The old password no longer works after the change.
        Assert.False((await auth.ConnecterAsync(Chef, Amorce.MotDePasse)).Succes);
        var resultat = await auth.ConnecterAsync(Chef, nouveau);
        Assert.True(resultat.Succes);
        // The change clears the forced-change flag.
        Assert.False(resultat.DoitChangerMotDePasse);
    }

    [Fact]
    public async Task Changement_de_mot_de_passe_refuse_sans_session_mauvais_actuel_identique_ou_faible()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var pc = await AvecUnCompteAsync(fb);
        var auth = pc.Get<IAuthentificationService>();

        // With no open session, the refusal names the missing session rather than either password.
        Assert.Equal("Aucun compte connecté.",
            (await Assert.ThrowsAsync<DomainException>(() => auth.ChangerMotDePasseAsync(Amorce.MotDePasse, "Autre#Secret-2027"))).Message);
        await auth.ConnecterAsync(Chef, Amorce.MotDePasse);
        Assert.Equal("Le mot de passe actuel est incorrect.",
            (await Assert.ThrowsAsync<DomainException>(() => auth.ChangerMotDePasseAsync("Faux#Secret-2027", "Autre#Secret-2027"))).Message);
        Assert.Equal("Le nouveau mot de passe doit être différent de l'actuel.",
            (await Assert.ThrowsAsync<DomainException>(() => auth.ChangerMotDePasseAsync(Amorce.MotDePasse, Amorce.MotDePasse))).Message);
        // A weak new password is refused; only the exception type is checked.
        await Assert.ThrowsAsync<DomainException>(() => auth.ChangerMotDePasseAsync(Amorce.MotDePasse, "court"));
    }

    [Fact]
    public async Task Connexion_refusee_verrouille_le_compte_au_seuil()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var pc = await AvecUnCompteAsync(fb);
        var auth = pc.Get<IAuthentificationService>();

        // Failures 1 to 4 each return the generic message without locking.
        for (var i = 1; i < 5; i++)
            Assert.Equal(AuthentificationService.MessageEchec, (await auth.ConnecterAsync(Chef, "Mauvais#Secret-" + i)).Message);
        // Le cinquième échec verrouille, et le bon mot de passe est alors refusé lui aussi.
        Assert.StartsWith("Compte verrouillé après 5 échecs", (await auth.ConnecterAsync(Chef, "Mauvais#Secret-5")).Message);
        // Once locked, even the right password fails.
        var pendant = await auth.ConnecterAsync(Chef, Amorce.MotDePasse);
        Assert.False(pendant.Succes);
        Assert.StartsWith("Compte verrouillé", pendant.Message);
        Assert.False(pc.Get<ISessionUtilisateur>().EstOuverte);
    }

    [Fact]
    public async Task Connexion_refusee_pour_identifiant_inconnu_compte_ou_poste_desactive()
    {
        await using var fb = await FirebaseDeTest.DemarrerAsync();
        await using var pc = await AvecUnCompteAsync(fb);
        var auth = pc.Get<IAuthentificationService>();
        // Posts go straight to the database. The session is reopened only to create the DIAA
        // account through the service, then closed before the login attempts.
        var autre = await Amorce.AjouterPosteAsync(pc, "DIAA-OFF", PlanificationSeedIds.Diaa);
        Amorce.OuvrirSuperAdmin(pc);
        var off = await Amorce.CreerCompteAsync(pc, "off.diaa@fac.example", autre);
        await pc.Get<ICompteUtilisateurService>().DefinirActifAsync(off.Id, false);
        pc.Get<ISessionUtilisateur>().Fermer();

        // Inconnu sur ce PC et sur le serveur en ligne.
        Assert.Equal(AuthentificationService.MessageEchecHorsLigne, (await auth.ConnecterAsync("inconnu@fac.example", Amorce.MotDePasse)).Message);
        // A blank identifier gets the plain failure message, not the offline one.
        Assert.Equal(AuthentificationService.MessageEchec, (await auth.ConnecterAsync(" ", Amorce.MotDePasse)).Message);
        Assert.Equal("Ce compte est désactivé : contactez l'administrateur.",
            (await auth.ConnecterAsync("off.diaa@fac.example", Amorce.MotDePasse)).Message);
        // Disabling the post blocks its holder even though the account itself is still active.
        await Amorce.DesactiverPosteAsync(pc, PlanificationSeedIds.PosteChefDivisionOperations);
        Assert.Equal("Le poste d'emploi de ce compte est désactivé : contactez l'administrateur.",
            (await auth.ConnecterAsync(Chef, Amorce.MotDePasse)).Message);
        // None of the refused attempts left a session open.
        Assert.False(pc.Get<ISessionUtilisateur>().EstOuverte);
    }
}
