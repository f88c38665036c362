using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Domain.Exceptions;
using static LanbeLia.Tests.Messagerie.ReseauDeTest;

namespace LanbeLia.Tests.Messagerie;

public sealed class AnnuaireTests
{
    [Fact]
    public async Task L_annuaire_synchronise_trouve_le_correspondant_et_borne_les_types_par_la_hierarchie()
    {
        await using var reseau = await DemarrerAsync();
        var (a, b) = await reseau.DeuxPostesActivesAsync();
        var annuaire = a.Get<IAnnuaireMessagerieService>();

        var trouve = Assert.Single(await annuaire.RechercherAsync("bravo adjoint"));
        Assert.Equal((Id(b), true, false, "Subordonné"), (trouve.UtilisateurId, trouve.PeutRecevoir, trouve.CleEnConflit, trouve.Sens));
        Assert.Empty(await annuaire.RechercherAsync("bravo dpmaa"));
        Assert.Contains("Ordre", await annuaire.TypesAutorisesAsync([Id(b)]));
        var versLeChef = await b.Get<IAnnuaireMessagerieService>().TypesAutorisesAsync([Id(a)]);
        Assert.Contains("CompteRendu", versLeChef);
        Assert.DoesNotContain("Ordre", versLeChef);
        Assert.Equal((await b.Get<IMessagerieService>().EtatAsync()).EmpreinteCompte, await annuaire.EmpreinteAsync(Id(b)));
    }

    [Fact]
    public async Task Une_cle_publiee_differente_attend_d_etre_acceptee_avant_tout_envoi()
    {
        await using var reseau = await DemarrerAsync();
        var (a, b) = await reseau.DeuxPostesActivesAsync();
        var nouvelles = b.Get<ICryptoMessagerie>().GenererTrousseau().Publiques;
        var distant = b.Get<IAnnuaireDistant>();
        await distant.PublierFicheAsync((await distant.LireFicheAsync(Id(b)))! with { Cles = nouvelles });
        var annuaire = a.Get<IAnnuaireMessagerieService>();

        await annuaire.SynchroniserAsync();

        Assert.True(Assert.Single(await annuaire.RechercherAsync("bravo")).CleEnConflit);
        var refus = await Assert.ThrowsAsync<DomainException>(() => a.Get<IMessagerieService>().EnvoyerAsync(Message(b)));
        Assert.Contains("a changé", refus.Message);
        var empreinte = a.Get<ICryptoMessagerie>().Empreinte(nouvelles);
        Assert.Equal(empreinte, await annuaire.EmpreinteAsync(Id(b), nouvelle: true));
        await annuaire.AccepterNouvelleCleAsync(Id(b));
        Assert.Equal(empreinte, await annuaire.EmpreinteAsync(Id(b)));
        Assert.False(Assert.Single(await annuaire.RechercherAsync("bravo")).CleEnConflit);
    }
}
