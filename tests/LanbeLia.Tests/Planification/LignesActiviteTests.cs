/*
 * Tests the activity-line service: reading the two seeded lines, creating lines from a
 * nomenclature node or from free text, updating and deleting them, and the validation errors. Two
 * builders produce a minimal create request and a full update request, and each test adjusts them
 * with `with` expressions. MoisPlanifiesCodec and TrimestrePlanification check that the stored
 * planned months agree with the quarterly targets. Seeded ids come in through the static import of
 * PlanificationSeedIds.
 */
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Planning;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Planning;
using LanbeLia.Infrastructure.Data;
using static LanbeLia.Infrastructure.Data.PlanificationSeedIds;

namespace LanbeLia.Tests.Planification;

public sealed class LignesActiviteTests
{
    /// <summary>
    /// Builds a create request with a free domain and task, an empty structure name and no months.
    /// Responsible ids are passed exactly as given, including Guid.Empty or repeats, so tests can
    /// check how the service filters them.
    /// </summary>
    private static CreateLigneActiviteRequest Nouvelle(params Guid[] responsables) => new()
    {
        CategorieTitre = "DOMAINE LIBRE",
        Activite = "Mission libre",
        TacheDetail = "Former les formateurs",
        StructureResponsable = "",
        IndicateurPerformance = "Nombre de sessions",
        CibleReference = "3/12",
        MoisPlanifies = null,
        ResponsableIds = responsables,
    };

    /// <summary>
    /// Builds a full update request with a months string, a target only in quarter 2, a result of 1
    /// and a status given as text.
    /// </summary>
    private static UpdateLigneActiviteRequest Modification(params Guid[] responsables) => new()
    {
        CategorieTitre = "DOMAINE 1 : DISCIPLINE ET COMMANDEMENT",
        Activite = "1.1. Appliquer rigoureusement le règlement de discipline générale",
        TacheDetail = "Sensibiliser au second trimestre",
        StructureResponsable = "",
        IndicateurPerformance = "Nombre de rapports réalisés",
        CibleReference = "02",
        MoisPlanifies = "A,M,J",
        CibleT2 = 2,
        ResultatObtenuPeriode = 1,
        Statut = "EnCours",
        ResponsableIds = responsables,
    };

    [Fact]
    public async Task Liste_et_lecture_des_lignes_amorcees()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var lignes = pc.Get<ILigneActiviteService>();

        var liste = await lignes.ListAsync();

        // Lines come back in hierarchical code order. The second seeded line has two responsible
        // structures, and they are compared after sorting so their stored order does not matter.
        Assert.Equal(["1.1.1", "2.1.1"], liste.Select(l => l.CodeHierarchique));
        Assert.Equal([Diaa, Ba], liste[1].ResponsableIds.Order());
        var ligne = await lignes.GetByIdAsync(Ligne111);
        // The four quarterly targets of the seeded line add up to 4.
        Assert.Equal(("DPMAA", "NonCommence", 4), (ligne.StructureResponsable, ligne.Statut, ligne.CibleT1 + ligne.CibleT2 + ligne.CibleT3 + ligne.CibleT4));
        // An unknown id returns null instead of throwing, unlike UpdateAsync and DeleteAsync.
        Assert.Null(await lignes.GetByIdAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task Creation_depuis_la_nomenclature_avec_ses_responsables_et_ses_trimestres()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var lignes = pc.Get<ILigneActiviteService>();

        // The responsible list repeats Dpmaa and includes Guid.Empty. The read-back keeps only
        // Dpmaa and Ba. The code "9.9" and the request's domain and activity texts are replaced by
        // those of the nomenclature node.
        var creee = await lignes.CreateAsync(Nouvelle(Dpmaa, Guid.Empty, Ba, Dpmaa) with
        {
            NomenclatureId = Action211, CodeHierarchique = "9.9", MoisPlanifies = " J,F,O ", CibleT1 = 2, CibleT4 = 1,
        });

        var lue = await lignes.GetByIdAsync(creee.Id);
        Assert.Equal(("2.1.1", "DOMAINE 2 : FORMATION ET ENTRAINEMENT", "2.1. Moderniser les dispositifs pédagogiques"),
            (lue.CodeHierarchique, lue.CategorieTitre, lue.Activite));
        // The structure name joins the responsible sigles with " | " in request order, giving
        // "DPMAA | BA" and not the alphabetical order. The owner is EMAA, the seeded active
        // structure.
        Assert.Equal(("DPMAA | BA", (Guid?)Emaa), (lue.StructureResponsable, lue.StructureProprietaireId));
        // OrderBy on `id == Ba` puts false first, giving Dpmaa then Ba whatever the stored order.
        Assert.Equal([Dpmaa, Ba], lue.ResponsableIds.OrderBy(id => id == Ba));
        // Mois de janvier, février et octobre : trimestres 1 et 4, ceux des cibles.
        Assert.Equal("J,F,O", lue.MoisPlanifies);
        // The surrounding spaces in " J,F,O " are trimmed before storage. The decoded set holds
        // three months, which fall in quarters 1 and 4, where the only targets are.
        var mois = MoisPlanifiesCodec.Deserialize(lue.MoisPlanifies);
        Assert.Equal([PeriodiciteMois.Jan, PeriodiciteMois.Fev, PeriodiciteMois.Oct], mois.Order());
        Assert.False(TrimestrePlanification.EstIncoherent(mois, lue.CibleT1, lue.CibleT2, lue.CibleT3, lue.CibleT4));
        // A new line starts with nothing obtained and the status NonCommence.
        Assert.Equal((12, 0, "NonCommence"), (lue.ResultatAttenduPeriode, lue.ResultatObtenuPeriode, lue.Statut));
        // The two seeded lines plus the new one.
        Assert.Equal(3, (await lignes.ListAsync()).Count);
    }

    [Fact]
    public async Task Une_ligne_sans_mois_planifies_couvre_les_douze_mois()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var lignes = pc.Get<ILigneActiviteService>();

        // No responsible id is given, but a free structure name is. The create succeeds, whereas
        // Nouvelle() alone is refused in the last test, so the name stands in for responsible ids.
        var creee = await lignes.CreateAsync(Nouvelle() with { StructureResponsable = " Cellule libre " });

        var lue = await lignes.GetByIdAsync(creee.Id);
        // Null months are stored as TousLesMois, which decodes to all twelve months.
        Assert.Equal(MoisPlanifiesCodec.TousLesMois, lue.MoisPlanifies);
        Assert.Equal(12, MoisPlanifiesCodec.Deserialize(lue.MoisPlanifies).Count);
        // Sans nœud ni code, le code vient du premier mot de la tâche.
        Assert.Equal(("Former", "Cellule libre", 0), (lue.CodeHierarchique, lue.StructureResponsable, lue.ResponsableIds.Count));
    }

    [Fact]
    public async Task Mise_a_jour_d_une_ligne_remplace_mois_cibles_suivi_et_responsables()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var lignes = pc.Get<ILigneActiviteService>();

        // La DIAA reste responsable, la BA cède sa place à la DPMAA.
        await lignes.UpdateAsync(Ligne211, Modification(Diaa, Dpmaa) with { CodeHierarchique = " " });

        // A blank code keeps the existing "2.1.1". The structure name is rebuilt from the new
        // responsibles in request order.
        var lue = await lignes.GetByIdAsync(Ligne211);
        Assert.Equal(("2.1.1", "Sensibiliser au second trimestre", "DIAA | DPMAA"), (lue.CodeHierarchique, lue.TacheDetail, lue.StructureResponsable));
        Assert.Equal([Dpmaa, Diaa], lue.ResponsableIds.Order());
        // The targets are replaced as a whole: quarters not set in the request drop to 0.
        Assert.Equal(("A,M,J", 0, 2, 0, 0), (lue.MoisPlanifies, lue.CibleT1, lue.CibleT2, lue.CibleT3, lue.CibleT4));
        Assert.Equal((1, 1, "EnCours"), (lue.ResultatAttenduPeriode, lue.ResultatObtenuPeriode, lue.Statut));

        // Un statut inconnu laisse le statut enregistré.
        await lignes.UpdateAsync(Ligne211, Modification(Diaa, Dpmaa) with { Statut = "Inconnu" });
        // An unrecognised status is ignored without error rather than refused.
        Assert.Equal("EnCours", (await lignes.GetByIdAsync(Ligne211)).Statut);
    }

    [Fact]
    public async Task Suppression_d_une_ligne_et_de_ses_responsables()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var lignes = pc.Get<ILigneActiviteService>();

        // Deleting must also remove the responsible links, which is checked directly on the
        // DbContext below.
        await lignes.DeleteAsync(Ligne211);

        Assert.Equal([Ligne111], (await lignes.ListAsync()).Select(l => l.Id));
        Assert.DoesNotContain(pc.Get<PlanificationDbContext>().LigneResponsables, r => r.LigneId == Ligne211);
    }

    [Fact]
    public async Task Lignes_refusees_sans_acteur_ni_champs_ou_sur_structure_inactive_ou_inconnue()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var lignes = pc.Get<ILigneActiviteService>();
        // BA is deactivated first so that the inactive-structure refusal can be reached.
        await pc.Get<IStructureOrganisationnelleService>().DeactivateAsync(Ba);

        async Task<string> Refus(Func<Task> action) => (await Assert.ThrowsAsync<DomainException>(action)).Message;

        // No responsible id and an empty structure name.
        Assert.Equal("Au moins un acteur / responsable est obligatoire.", await Refus(() => lignes.CreateAsync(Nouvelle())));
        // Dpmaa is valid but Ba is inactive, and the whole request is refused with a message
        // naming BA.
        Assert.Equal("La structure « BA » est inactive.", await Refus(() => lignes.CreateAsync(Nouvelle(Dpmaa, Ba))));
        Assert.StartsWith("Structure acteur introuvable", await Refus(() => lignes.CreateAsync(Nouvelle(Guid.NewGuid()))));
        Assert.Equal("L'indicateur de performance est obligatoire.",
            await Refus(() => lignes.CreateAsync(Nouvelle(Dpmaa) with { IndicateurPerformance = " " })));
        // The domain title is required only when no NomenclatureId is given.
        Assert.Equal("Le domaine est obligatoire (ou fournissez NomenclatureId).",
            await Refus(() => lignes.CreateAsync(Nouvelle(Dpmaa) with { CategorieTitre = "" })));
        Assert.Equal("Nœud de nomenclature introuvable.",
            await Refus(() => lignes.CreateAsync(Nouvelle(Dpmaa) with { NomenclatureId = Guid.NewGuid() })));
        // Update and delete on an unknown id throw, unlike GetByIdAsync.
        Assert.Equal("Activité introuvable.", await Refus(() => lignes.UpdateAsync(Guid.NewGuid(), Modification(Dpmaa))));
        Assert.Equal("Activité introuvable.", await Refus(() => lignes.DeleteAsync(Guid.NewGuid())));
        // None of the refused calls left a line behind; only the two seeded lines remain.
        Assert.Equal(2, (await lignes.ListAsync()).Count);
    }
}
