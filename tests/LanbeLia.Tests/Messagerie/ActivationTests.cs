/*
 * Integration tests for messaging activation. Each test starts a simulated network, creates one or
 * more PCs (postes) tied to an account and resolves services from each PC. Activation must create
 * keys, publish a sealed vault and a directory entry, and refuse to run twice. A second PC on the
 * same account restores the same keys from the password and the recovery key, a password change
 * reseals the vault, and input that does not match the account is refused without activating
 * anything.
 */
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Application.Services;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Infrastructure.Data;
using static LanbeLia.Tests.Messagerie.ReseauDeTest;

namespace LanbeLia.Tests.Messagerie;

public sealed class ActivationTests
{
    /// <summary>
    /// Seeded post used for every PC in these tests.
    /// </summary>
    private static readonly Guid PosteChef = PlanificationSeedIds.PosteChefDivisionOperations;

    [Fact]
    public async Task Activation_cree_les_cles_publie_le_coffre_scelle_et_la_fiche()
    {
        await using var reseau = await DemarrerAsync();
        var a = await reseau.PosteAsync("alpha", PosteChef);
        var activation = a.Get<IActivationMessagerieService>();

        var resultat = await activation.ActiverAsync(MotDePasse);

        Assert.True(await activation.EstActiveeAsync());
        Assert.True(await activation.ExisteCoffreDistantAsync());
        var fiche = (await a.Get<IAnnuaireDistant>().LireFicheAsync(Id(a)))!;
        // The fingerprint returned by activation matches the keys read back from the published
        // entry.
        Assert.Equal(resultat.Empreinte, a.Get<ICryptoMessagerie>().Empreinte(fiche.Cles!));
        // The published entry starts out inactive.
        Assert.False(fiche.EstActif);
        // The recovery key is printed as six hyphen-separated groups of five uppercase letters or
        // digits, which is 30 characters without the hyphens.
        Assert.Matches("^([0-9A-Z]{5}-){5}[0-9A-Z]{5}$", resultat.CleSecoursAImprimer);
        // A second activation on the same PC is refused.
        await Assert.ThrowsAsync<DomainException>(() => activation.ActiverAsync(MotDePasse));
    }

    [Fact]
    public async Task Restauration_sur_un_second_PC_retrouve_les_cles_avec_le_mot_de_passe_et_la_cle_de_secours()
    {
        await using var reseau = await DemarrerAsync();
        // Both PCs share this account id, so pc2 finds the vault that pc1 published.
        var compte = Guid.NewGuid();
        var pc1 = await reseau.PosteAsync("alpha", PosteChef, compteId: compte);
        var activation = await pc1.Get<IActivationMessagerieService>().ActiverAsync(MotDePasse);
        var pc2 = await reseau.PosteAsync("alpha", PosteChef, compteId: compte);

        var restauration = await pc2.Get<IActivationMessagerieService>()
            .RestaurerAsync(MotDePasse, activation.CleSecoursAImprimer!.ToLowerInvariant());

        // An equal fingerprint means pc2 recovered the same key ring.
        Assert.Equal(activation.Empreinte, restauration.Empreinte);
        Assert.True(await pc2.Get<IActivationMessagerieService>().EstActiveeAsync());
    }

    [Fact]
    public async Task Changer_de_mot_de_passe_rescelle_le_coffre_pour_le_nouveau()
    {
        const string nouveau = "Nouveau-Secret-77";
        await using var reseau = await DemarrerAsync();
        var compte = Guid.NewGuid();
        var pc1 = await reseau.PosteAsync("alpha", PosteChef, compteId: compte);
        var activation = await pc1.Get<IActivationMessagerieService>().ActiverAsync(MotDePasse);

        // The test expects null from a successful password change.
        Assert.Null(await pc1.Get<IAuthentificationService>().ChangerMotDePasseAsync(MotDePasse, nouveau));

        // pc2 logs in with the new password. Restoring with it and the unchanged recovery key
        // yields the original fingerprint, so the vault was resealed for the new password.
        var pc2 = await reseau.PosteAsync("alpha", PosteChef, compteId: compte, motDePasse: nouveau);
        var restauration = await pc2.Get<IActivationMessagerieService>().RestaurerAsync(nouveau, activation.CleSecoursAImprimer!);
        Assert.Equal(activation.Empreinte, restauration.Empreinte);
    }

    [Fact]
    public async Task Reactivation_et_restauration_refusent_ce_qui_ne_correspond_pas_au_compte()
    {
        await using var reseau = await DemarrerAsync();
        var compte = Guid.NewGuid();
        var pc1 = await reseau.PosteAsync("alpha", PosteChef, compteId: compte);
        await pc1.Get<IActivationMessagerieService>().ActiverAsync(MotDePasse);
        var pc2 = await reseau.PosteAsync("alpha", PosteChef, compteId: compte);
        var activation = pc2.Get<IActivationMessagerieService>();
        // A well-formed recovery key that is not the one this account's vault was sealed with.
        var autreCle = pc2.Get<ICoffreCles>().GenererCleSecours().Texte;

        // Local helper: the action must throw DomainException with a message containing the given
        // reason.
        async Task Refus(string motif, Func<Task> action)
            => Assert.Contains(motif, (await Assert.ThrowsAsync<DomainException>(action)).Message);

        // The account already has published keys, so activating again from another PC is refused.
        await Refus("déjà des clés", () => activation.ActiverAsync(MotDePasse));
        // A wrong password is reported even though the key is also wrong, so the password is the
        // first thing refused here.
        await Refus("Mot de passe incorrect", () => activation.RestaurerAsync("Autre-Secret-2026", autreCle));
        // Only two groups of five: refused on length before any vault opening.
        await Refus("30 caractères", () => activation.RestaurerAsync(MotDePasse, "ABCDE-FGHJK"));
        // Right password with a foreign recovery key.
        await Refus("Clé de secours incorrecte", () => activation.RestaurerAsync(MotDePasse, autreCle));
        // None of the refused attempts leaves pc2 activated.
        Assert.False(await activation.EstActiveeAsync());
    }
}
