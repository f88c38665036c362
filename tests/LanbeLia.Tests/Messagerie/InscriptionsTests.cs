/*
 * Tests how an administrator handles messaging registrations. Three PCs activate, B submits a
 * chart proposal for a new post, and A's validation service lists, rejects and then validates
 * registrations, but only within A's scope. C stays out of reach, and B, lacking rights, cannot
 * list anything.
 */
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Organigramme;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Infrastructure.Data;
using static LanbeLia.Tests.Messagerie.ReseauDeTest;

namespace LanbeLia.Tests.Messagerie;

public sealed class InscriptionsTests
{
    [Fact]
    public async Task L_administrateur_liste_rejette_et_valide_les_inscriptions_de_son_perimetre_seulement()
    {
        await using var reseau = await DemarrerAsync();
        var a = await reseau.PosteAsync("alpha", PlanificationSeedIds.PosteChefDivisionOperations);
        var b = await reseau.PosteAsync("bravo", PosteAdjoint);
        var c = await reseau.PosteAsync("charlie", PosteDpmaa);
        foreach (var pc in new[] { a, b, c }) await pc.Get<IActivationMessagerieService>().ActiverAsync(MotDePasse);
        // The proposal for a new post under the operations division; B's pending registration
        // carries its id.
        var proposition = await b.Get<IPropositionsOrganigrammeService>().SoumettreAsync(new SoumettrePropositionRequest
        {
            Type = "Poste", StructureParentId = PlanificationSeedIds.EmaaDivisionOperations, Intitule = "Adjoint opérations",
        });
        var inscriptions = a.Get<IValidationInscriptionsService>();

        var enAttente = await inscriptions.ListerEnAttenteAsync();
        Assert.Equal(proposition.Id, Assert.Single(enAttente, i => i.UtilisateurId == Id(b)).PropositionId);
        // C is outside A's scope, so it is not listed and validating it is refused.
        Assert.DoesNotContain(enAttente, i => i.UtilisateurId == Id(c));
        var horsPerimetre = await Assert.ThrowsAsync<DomainException>(() => inscriptions.ValiderAsync(Id(c)));
        Assert.Contains("hors de votre périmètre", horsPerimetre.Message);

        // Rejecting marks B's proposal Rejetee and leaves B out of the active users.
        await inscriptions.RejeterAsync(Id(b));
        Assert.Equal("Rejetee", Assert.Single(await b.Get<IPropositionsOrganigrammeDistant>().ListerPropositionsAsync()).Statut);
        Assert.DoesNotContain(await inscriptions.ListerActifsAsync(), i => i.UtilisateurId == Id(b));

        // Validation after a rejection still works: B becomes active and can receive.
        await inscriptions.ValiderAsync(Id(b));
        Assert.Contains(await inscriptions.ListerActifsAsync(), i => i.UtilisateurId == Id(b));
        Assert.True(Assert.Single(await a.Get<IAnnuaireMessagerieService>().RechercherAsync("bravo")).PeutRecevoir);
        // B has no administration rights, so listing is refused.
        await Assert.ThrowsAsync<DomainException>(() => b.Get<IValidationInscriptionsService>().ListerEnAttenteAsync());
    }
}
