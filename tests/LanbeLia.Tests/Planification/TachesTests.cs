/*
 * Tests the personal task service from the point of view of whichever poste is active in the
 * session. Each test builds a fresh PC with a seeded division chief and two added officer postes,
 * one in the chief's division and one in the DIAA. It then switches the active poste to create
 * tasks and checks what each poste can see, change or count. Because switching postes changes
 * whose tasks the service reads and writes, the order of Poste calls in each test matters.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Taches;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Infrastructure.Data;
using static LanbeLia.Infrastructure.Data.PlanificationSeedIds;

namespace LanbeLia.Tests.Planification;

public sealed class TachesTests
{
    /// <summary>
    /// Computed once from the local clock when the class loads, so every due date in these tests is
    /// relative to the same day.
    /// </summary>
    private static readonly DateOnly AujourdHui = DateOnly.FromDateTime(DateTime.Now);

    /// <summary>Le chef de la division (poste amorcé), un officier de sa division, un officier de la DIAA.</summary>
    private sealed record Division(PosteDeTest Pc, Guid OffDops, Guid OffDiaa)
    {
        /// <summary>
        /// Resolved from the PC's own scope on each access, so it shares that scope's session with
        /// Poste.
        /// </summary>
        public ITachePersonnelleService Taches => Pc.Get<ITachePersonnelleService>();

        /// <summary>
        /// Every later service call acts as this poste until another one is opened or the session
        /// is closed.
        /// </summary>
        public void Poste(Guid posteId) => Pc.Get<ISessionUtilisateur>().Ouvrir(posteId);

        public Task<TachePersonnelleDto> CreerAsync(string titre, string priorite = "Normale", DateOnly? echeance = null, params string[] etapes)
            => Taches.CreateAsync(new CreateTacheRequest { Titre = titre, Priorite = priorite, DateEcheance = echeance, Etapes = etapes });
    }

    private static async Task<Division> DivisionAsync()
    {
        // Each test gets its own temporary folder and migrated databases, so tests share no data.
        var pc = await PosteDeTest.CreerAsync();
        var division = new Division(pc,
            await Amorce.AjouterPosteAsync(pc, "DOPS-OFF", EmaaDivisionOperations),
            await Amorce.AjouterPosteAsync(pc, "DIAA-OFF", Diaa));
        // The chief's poste is opened only after both officer postes exist, so tests start as the
        // chief.
        division.Poste(PosteChefDivisionOperations);
        return division;
    }

    [Fact]
    public async Task Creation_et_liste_des_taches_visibles_selon_le_filtre()
    {
        var d = await DivisionAsync();
        // Disposing the PC at the end of the test deletes its temporary folder and databases.
        await using var _ = d.Pc;
        // The blank step " " is dropped and the title is trimmed, which is why the assertion below
        // expects two steps and a trimmed title.
        var creee = await d.CreerAsync(" Préparer la revue ", "Haute", null, "Rassembler", " ", "Rédiger");
        await d.CreerAsync("Classer les archives", "Basse");
        d.Poste(d.OffDops);
        await d.CreerAsync("Rapport mensuel", "Urgente");
        d.Poste(d.OffDiaa);
        await d.CreerAsync("Inventaire DIAA");
        d.Poste(PosteChefDivisionOperations);

        Assert.Equal(("Préparer la revue", "AFaire", "EMAA-DOPS-CHEF", 2), (creee.Titre, creee.Statut, creee.PosteProprietaireCode, creee.EtapesTotal));
        // Without subordinates, only the active poste's own tasks are listed; the officers' tasks
        // are excluded.
        Assert.Equal(["Préparer la revue", "Classer les archives"], (await d.Taches.ListVisiblesAsync(new FiltreTachesRequest())).Select(t => t.Titre));
        // The text filter matches the step "Rédiger" regardless of case, so the search covers step
        // labels as well as titles.
        Assert.Equal(["Préparer la revue"], (await d.Taches.ListVisiblesAsync(new FiltreTachesRequest { Texte = "RÉDIGER" })).Select(t => t.Titre));
        // Le chef voit aussi les tâches des postes de sa division, en lecture seule ; pas celles de la DIAA.
        var avecSubordonnes = await d.Taches.ListVisiblesAsync(new FiltreTachesRequest { InclureSubordonnes = true });
        // The chief also sees the officer's task, marked read-only, and the list is ordered by
        // priority, with Urgente before Haute before Basse, not by creation order.
        Assert.Equal([("Rapport mensuel", true), ("Préparer la revue", false), ("Classer les archives", false)],
            avecSubordonnes.Select(t => (t.Titre, t.EstLectureSeule)));
        d.Poste(d.OffDops);
        // Subordinates are only looked up downward: the officer does not see the chief's tasks.
        Assert.Equal(["Rapport mensuel"], (await d.Taches.ListVisiblesAsync(new FiltreTachesRequest { InclureSubordonnes = true })).Select(t => t.Titre));
    }

    [Fact]
    public async Task Mise_a_jour_d_une_tache()
    {
        var d = await DivisionAsync();
        await using var _ = d.Pc;
        var tache = await d.CreerAsync("Brouillon");

        await d.Taches.UpdateAsync(tache.Id, new UpdateTacheRequest
        {
            Titre = "Ordre d'opération", Description = " Rédiger l'OPORD ", DonneurOrdre = "CEMAA", Reference = "N°12",
            Priorite = "urgente", Statut = "EnCours", DateEcheance = AujourdHui.AddDays(3),
        });

        var lue = await d.Taches.GetByIdAsync(tache.Id);
        Assert.Equal(("Ordre d'opération", "Rédiger l'OPORD", "CEMAA", "N°12"), (lue.Titre, lue.Description, lue.DonneurOrdre, lue.Reference));
        // The lowercase "urgente" comes back as "Urgente", so priority names are matched without
        // regard to case and stored in their canonical form.
        Assert.Equal(("Urgente", "EnCours", (DateOnly?)AujourdHui.AddDays(3)), (lue.Priorite, lue.Statut, lue.DateEcheance));
    }

    [Fact]
    public async Task Changement_de_statut_cloture_puis_rouvre_la_tache()
    {
        var d = await DivisionAsync();
        await using var _ = d.Pc;
        var tache = await d.CreerAsync("Revue");

        // Moving to Terminee closes the task: it sets EstCloturee and DateCloture and hides the
        // task from the default list.
        var close = await d.Taches.ChangerStatutAsync(tache.Id, "Terminee");

        Assert.True(close.EstCloturee);
        Assert.NotNull((await d.Taches.GetByIdAsync(tache.Id)).DateCloture);
        Assert.Empty(await d.Taches.ListVisiblesAsync(new FiltreTachesRequest()));
        Assert.Single(await d.Taches.ListVisiblesAsync(new FiltreTachesRequest { InclureCloturees = true, Statut = "Terminee" }));
        Assert.Empty(await d.Taches.ListVisiblesAsync(new FiltreTachesRequest { InclureCloturees = true, Statut = "EnCours" }));
        // Reopening to AFaire clears DateCloture.
        await d.Taches.ChangerStatutAsync(tache.Id, "AFaire");
        Assert.Null((await d.Taches.GetByIdAsync(tache.Id)).DateCloture);
    }

    [Fact]
    public async Task Etapes_ajoutees_marquees_et_supprimees()
    {
        var d = await DivisionAsync();
        await using var _ = d.Pc;
        var tache = await d.CreerAsync("Revue", "Normale", null, "Rassembler", "Rédiger");

        await d.Taches.AjouterEtapeAsync(tache.Id, " Diffuser ");
        // The list is captured before the deletion, so etapes[1] still refers to "Rédiger".
        var etapes = (await d.Taches.GetByIdAsync(tache.Id)).Etapes;
        await d.Taches.MarquerEtapeAsync(tache.Id, etapes[0].Id, true);
        await d.Taches.SupprimerEtapeAsync(tache.Id, etapes[1].Id);

        var lue = await d.Taches.GetByIdAsync(tache.Id);
        // Deleting a step does not renumber the others: "Diffuser" keeps Ordre 3.
        Assert.Equal([("Rassembler", 1, true), ("Diffuser", 3, false)], lue.Etapes.Select(e => (e.Libelle, e.Ordre, e.EstFaite)));
        Assert.NotNull(lue.Etapes[0].DateFaite);
        // Progression is done steps over remaining steps, 1 of 2 after the deletion.
        Assert.Equal("1/2", lue.Progression);
        await d.Taches.MarquerEtapeAsync(tache.Id, etapes[0].Id, false);
        Assert.Null((await d.Taches.GetByIdAsync(tache.Id)).Etapes[0].DateFaite);
    }

    [Fact]
    public async Task Suppression_d_une_tache_et_de_ses_etapes()
    {
        var d = await DivisionAsync();
        await using var _ = d.Pc;
        var tache = await d.CreerAsync("Revue", "Normale", null, "Rassembler");

        await d.Taches.DeleteAsync(tache.Id);

        Assert.Null(await d.Taches.GetByIdAsync(tache.Id));
        // Reads the context directly to check that deleting a task also removed its steps.
        Assert.DoesNotContain(d.Pc.Get<PlanificationDbContext>().TacheEtapes, e => e.TacheId == tache.Id);
    }

    [Fact]
    public async Task Compte_des_taches_en_retard_du_poste_actif()
    {
        var d = await DivisionAsync();
        await using var _ = d.Pc;
        // Only a due date strictly before today counts as late; the task due today does not.
        await d.CreerAsync("En retard", echeance: AujourdHui.AddDays(-1));
        await d.CreerAsync("À l'heure", echeance: AujourdHui);
        var terminee = await d.CreerAsync("Terminée en retard", echeance: AujourdHui.AddDays(-2));
        // A closed task is not late even if its due date has passed.
        await d.Taches.ChangerStatutAsync(terminee.Id, "Terminee");
        d.Poste(d.OffDops);
        await d.CreerAsync("Retard d'un subordonné", echeance: AujourdHui.AddDays(-1));
        d.Poste(PosteChefDivisionOperations);

        // Only the chief's own overdue task counts, not the subordinate's overdue task.
        Assert.Equal(1, await d.Taches.CompterEnRetardAsync());
        d.Pc.Get<ISessionUtilisateur>().Fermer();
        // With no active poste, the count is 0 instead of an error, unlike the listing at the end
        // of the next test.
        Assert.Equal(0, await d.Taches.CompterEnRetardAsync());
    }

    [Fact]
    public async Task Taches_refusees_sans_poste_actif_hors_de_son_poste_ou_invalides()
    {
        var d = await DivisionAsync();
        await using var _ = d.Pc;
        d.Poste(d.OffDops);
        var autre = await d.CreerAsync("Rapport mensuel", "Normale", null, "Rédiger");
        d.Poste(d.OffDiaa);
        var diaa = await d.CreerAsync("Inventaire");
        d.Poste(PosteChefDivisionOperations);
        var mienne = await d.CreerAsync("Revue");
        // Returns the message of the expected DomainException so each refusal can be compared with
        // its exact text.
        async Task<string> Refus(Func<Task> action) => (await Assert.ThrowsAsync<DomainException>(action)).Message;

        const string lectureSeule = "Lecture seule : cette tâche appartient à un autre poste.";
        Assert.True((await d.Taches.GetByIdAsync(autre.Id)).EstLectureSeule);
        Assert.Equal(lectureSeule, await Refus(() => d.Taches.ChangerStatutAsync(autre.Id, "Terminee")));
        Assert.Equal(lectureSeule, await Refus(() => d.Taches.DeleteAsync(autre.Id)));
        // A task from another division is not returned at all, rather than being returned as
        // read-only.
        Assert.Null(await d.Taches.GetByIdAsync(diaa.Id));
        Assert.Equal("Tâche introuvable.", await Refus(() => d.Taches.ChangerStatutAsync(Guid.NewGuid(), "Terminee")));
        Assert.Equal("Étape introuvable.", await Refus(() => d.Taches.MarquerEtapeAsync(mienne.Id, Guid.NewGuid(), true)));
        Assert.Equal("Statut de tâche inconnu : Fini.", await Refus(() => d.Taches.ChangerStatutAsync(mienne.Id, "Fini")));
        Assert.Equal("Priorité de tâche inconnue : Vitale.", await Refus(() => d.CreerAsync("Revue", "Vitale")));
        Assert.Equal("Le titre de la tâche est obligatoire.", await Refus(() => d.CreerAsync(" ")));
        Assert.Equal("Le libellé de l'étape est obligatoire.", await Refus(() => d.Taches.AjouterEtapeAsync(mienne.Id, " ")));
        d.Pc.Get<ISessionUtilisateur>().Fermer();
        Assert.Equal("Aucun poste actif : choisissez votre poste dans les paramètres.",
            await Refus(() => d.Taches.ListVisiblesAsync(new FiltreTachesRequest())));
        d.Poste(d.OffDops);
        var intacte = await d.Taches.GetByIdAsync(autre.Id);
        // Switching back to the owner shows the refused calls left the status and the step count
        // unchanged.
        Assert.Equal(("AFaire", 1), (intacte.Statut, intacte.EtapesTotal));
    }
}
