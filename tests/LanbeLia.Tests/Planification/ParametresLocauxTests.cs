/*
 * Tests reading and updating the workstation's local settings (active structure, planning year,
 * place, reference prefix, active post) and how they open the user session. A minimal session on a
 * post has no account, no administration level and only the Annuaire accreditation. Amorce helpers
 * add or deactivate posts for the scenarios.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Organization;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using static LanbeLia.Infrastructure.Data.PlanificationSeedIds;

namespace LanbeLia.Tests.Planification;

public sealed class ParametresLocauxTests
{
    [Fact]
    public async Task Lecture_des_parametres_locaux_amorces()
    {
        await using var pc = await PosteDeTest.CreerAsync();

        var p = await pc.Get<IParametresLocauxService>().GetAsync();

        // The seeded values for structure, planning role, year, place and prefix.
        Assert.Equal(("EMAA", "Operatif", 2026, "Brazzaville", "FAC/EMAA/EM.-"), (p.StructureSigle, p.RolePlanification, p.AnneePlanification, p.Lieu, p.PrefixeReference));
        Assert.Equal(((Guid?)PosteChefDivisionOperations, "EMAA-DOPS-CHEF"), (p.PosteActifId, p.PosteActifCode));
    }

    [Fact]
    public async Task Mise_a_jour_des_parametres_ouvre_une_session_minimale_sur_le_poste_choisi()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var parametres = pc.Get<IParametresLocauxService>();
        // A post in DIAA is added so the active post can be switched to it.
        var posteDiaa = await Amorce.AjouterPosteAsync(pc, "DIAA-OFF", Diaa);

        await parametres.UpdateAsync(new UpdateParametresLocauxRequest
        {
            StructureActiveId = Diaa, AnneePlanification = 2027, Lieu = " Kinshasa ", PosteActifId = posteDiaa,
        });

        var p = await parametres.GetAsync();
        // The place is trimmed. The prefix stays unchanged because the request did not set it.
        Assert.Equal(("DIAA", 2027, "Kinshasa", "FAC/EMAA/EM.-", "DIAA-OFF"), (p.StructureSigle, p.AnneePlanification, p.Lieu, p.PrefixeReference, p.PosteActifCode));
        var session = pc.Get<ISessionUtilisateur>();
        // The session is opened on the chosen post with no account, no admin level and directory
        // access only.
        Assert.Equal((posteDiaa, (Guid?)null, NiveauAdministration.Aucun, Accreditations.Annuaire),
            (session.PosteId!.Value, session.CompteId, session.Niveau, session.Accreditations));

        // Une session déjà ouverte n'est jamais écrasée ; sans poste demandé, le poste reste.
        await parametres.UpdateAsync(new UpdateParametresLocauxRequest { StructureActiveId = Emaa, PosteActifId = PosteChefDivisionOperations });
        // The session stays on the DIAA post even though the settings now name the chief post.
        Assert.Equal(posteDiaa, session.PosteId);
        await parametres.UpdateAsync(new UpdateParametresLocauxRequest { StructureActiveId = Emaa });
        // The post stored by the previous call is still there after a request that names no post.
        Assert.Equal(PosteChefDivisionOperations, (await parametres.GetAsync()).PosteActifId);
    }

    [Fact]
    public async Task Ouverture_de_la_session_du_poste_actif_puis_fermeture_si_le_poste_est_desactive()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var parametres = pc.Get<IParametresLocauxService>();
        var session = pc.Get<ISessionUtilisateur>();

        // Opens a session on the seeded active post.
        await parametres.OuvrirSessionPosteActifAsync();

        Assert.Equal(PosteChefDivisionOperations, session.PosteId);
        Assert.True(session.AAcces(Accreditations.Annuaire));
        // A minimal session does not grant planning access.
        Assert.False(session.AAcces(Accreditations.Planification));
        Assert.False(session.EstAdministrateur);

        await Amorce.DesactiverPosteAsync(pc, PosteChefDivisionOperations);
        // Reopening while the active post is deactivated closes the session rather than leaving
        // the old one.
        await parametres.OuvrirSessionPosteActifAsync();
        Assert.False(session.EstOuverte);
    }

    [Fact]
    public async Task Parametres_refuses_sur_structure_ou_poste_inconnu_ou_inactif()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var parametres = pc.Get<IParametresLocauxService>();
        await pc.Get<IStructureOrganisationnelleService>().DeactivateAsync(Ba);
        var inactif = await Amorce.AjouterPosteAsync(pc, "DIAA-OFF", Diaa);
        await Amorce.DesactiverPosteAsync(pc, inactif);
        // Each refused request also sets Lieu to "Ailleurs", so the final check can show nothing
        // was partly saved.
        async Task<string> Refus(Guid structure, Guid? poste = null) => (await Assert.ThrowsAsync<DomainException>(() =>
            parametres.UpdateAsync(new UpdateParametresLocauxRequest { StructureActiveId = structure, PosteActifId = poste, Lieu = "Ailleurs" }))).Message;

        // The checks run in this order: structure found, structure active, post found, post
        // active.
        Assert.Equal("Structure active introuvable.", await Refus(Guid.NewGuid()));
        Assert.Equal("Impossible d'activer une structure inactive.", await Refus(Ba));
        Assert.Equal("Poste d'emploi introuvable.", await Refus(Diaa, Guid.NewGuid()));
        Assert.Equal("Impossible de choisir un poste d'emploi inactif.", await Refus(Diaa, inactif));
        // After all the refusals the settings are unchanged, including the place.
        Assert.Equal(("EMAA", "Brazzaville"), ((await parametres.GetAsync()).StructureSigle, (await parametres.GetAsync()).Lieu));
        // Refused updates do not open a session.
        Assert.False(pc.Get<ISessionUtilisateur>().EstOuverte);
    }
}
