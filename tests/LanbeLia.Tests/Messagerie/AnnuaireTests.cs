/*
 * Integration tests for the messaging directory as seen from two activated PCs, A on alpha and B
 * on bravo. The first test checks search results, the direction of the hierarchical relation and
 * the message types allowed each way. The second simulates B replacing its keys by editing the
 * emulated server's JSON file. It then follows B's next message through quarantine on A, the
 * key-conflict flag, the acceptance of the new key and the release of the held message.
 */
using System.Text.Json.Nodes;
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Messagerie;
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

        // Exactly one entry matches: B, able to receive, with no key conflict, and a subordinate
        // as seen from A.
        var trouve = Assert.Single(await annuaire.RechercherAsync("bravo adjoint"));
        Assert.Equal((Id(b), true, false, "Subordonné"), (trouve.UtilisateurId, trouve.PeutRecevoir, trouve.CleEnConflit, trouve.Sens));
        Assert.Empty(await annuaire.RechercherAsync("bravo dpmaa"));
        // Ordre is allowed downward from A to B.
        Assert.Contains("Ordre", await annuaire.TypesAutorisesAsync([Id(b)]));
        // Upward from B to A, CompteRendu is allowed but Ordre is not.
        var versLeChef = await b.Get<IAnnuaireMessagerieService>().TypesAutorisesAsync([Id(a)]);
        Assert.Contains("CompteRendu", versLeChef);
        Assert.DoesNotContain("Ordre", versLeChef);
        // The fingerprint A holds for B equals the one B reports for its own account.
        Assert.Equal((await b.Get<IMessagerieService>().EtatAsync()).EmpreinteCompte, await annuaire.EmpreinteAsync(Id(b)));
    }

    [Fact]
    public async Task Une_cle_publiee_differente_attend_d_etre_acceptee_avant_tout_envoi()
    {
        await using var reseau = await DemarrerAsync();
        var (a, b) = await reseau.DeuxPostesActivesAsync();
        // B change de clés : l'opérateur efface son coffre (et active A), B réactive sa messagerie sur un nouveau PC et écrit à A.
        var fichier = JsonNode.Parse(File.ReadAllText(reseau.Serveur.Fichier))!;
        fichier["documents"]!.AsObject().Remove("coffres/" + Id(b));
        fichier["documents"]!["annuaire/" + Id(a)]!["fields"]!["actif"] = new JsonObject { ["booleanValue"] = true };
        File.WriteAllText(reseau.Serveur.Fichier, fichier.ToJsonString());
        // A new PC for B on the same account, which after the vault removal can activate with
        // fresh keys.
        var b2 = await reseau.PosteAsync("bravo", PosteAdjoint, compteId: b.Get<ISessionUtilisateur>().CompteId);
        var empreinte = (await b2.Get<IActivationMessagerieService>().ActiverAsync(MotDePasse)).Empreinte;
        // B2 syncs the directory before sending so that it has A's published keys.
        await b2.Get<IAnnuaireMessagerieService>().SynchroniserAsync();
        await b2.Get<IMessagerieService>().EnvoyerAsync(Message(a, "Compte rendu"));
        var annuaire = a.Get<IAnnuaireMessagerieService>();

        // A sees a message signed under a key it has not accepted, so the message is held in
        // quarantine.
        Assert.Equal(1, (await a.Get<IReleveMessagerieService>().ReleverAsync(false)).Quarantaine);

        Assert.True(Assert.Single(await annuaire.RechercherAsync("bravo")).CleEnConflit);
        // While the conflict is pending, sending to B is refused.
        var refus = await Assert.ThrowsAsync<DomainException>(() => a.Get<IMessagerieService>().EnvoyerAsync(Message(b)));
        Assert.Contains("a changé", refus.Message);
        // nouvelle: true returns the pending fingerprint, which is B2's.
        Assert.Equal(empreinte, await annuaire.EmpreinteAsync(Id(b), nouvelle: true));
        await annuaire.AccepterNouvelleCleAsync(Id(b));
        // After acceptance the current fingerprint is the new one.
        Assert.Equal(empreinte, await annuaire.EmpreinteAsync(Id(b)));
        Assert.False(Assert.Single(await annuaire.RechercherAsync("bravo")).CleEnConflit);

        // La relève suivante reprend le message gardé en quarantaine, et son accusé repart vers B.
        Assert.Equal(1, (await a.Get<IReleveMessagerieService>().ReleverAsync(false)).Recus);
        Assert.Equal("Compte rendu", Assert.Single(await a.Get<IMessagerieService>().ListerAsync("Reception")).Objet);
        Assert.Empty(await a.Get<IMessagerieService>().ListerAsync("Quarantaine"));
        // B2's relève collects the receipt for the released message.
        Assert.Equal(1, (await b2.Get<IReleveMessagerieService>().ReleverAsync(false)).Accuses);
    }
}
