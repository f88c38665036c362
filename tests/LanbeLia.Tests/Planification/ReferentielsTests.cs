/*
 * Tests browsing the budget nomenclature by parent and by level, creating child nodes under
 * authorship rules, and reading job posts with their structure's sigle. A child created with no
 * explicit author is attributed to the active structure, EMAA. The expected messages show the
 * author's level must equal the new node's level, and only a level-1 structure may create a root.
 */
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Organization;
using LanbeLia.Domain.Exceptions;
using static LanbeLia.Infrastructure.Data.PlanificationSeedIds;

namespace LanbeLia.Tests.Planification;

/// <summary>Nomenclature budgétaire et postes d'emploi.</summary>
public sealed class ReferentielsTests
{
    [Fact]
    public async Task Parcours_de_la_nomenclature_par_parent_et_par_niveau()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var nomenclature = pc.Get<INomenclatureService>();

        var racines = await nomenclature.ListAsync(null);

        // Root "3" is already a planning leaf, while roots "1" and "2" are not.
        Assert.Equal([("1", false), ("2", false), ("3", true)], racines.Select(n => (n.CodeComplet, n.EstFeuillePlanification)));
        Assert.Equal(["1.1"], (await nomenclature.ListAsync(Domaine1)).Select(n => n.CodeComplet));
        // Every level-3 action is a planning leaf.
        var actions = await nomenclature.ListByNiveauAsync(3);
        Assert.Equal(["1.1.1", "2.1.1"], actions.Select(n => n.CodeComplet));
        Assert.All(actions, a => Assert.True(a.EstFeuillePlanification));
    }

    [Fact]
    public async Task Creation_d_un_element_enfant_par_la_structure_active()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var nomenclature = pc.Get<INomenclatureService>();

        // The segment and label are trimmed, and the full code is the parent code, a dot and the
        // segment.
        var cree = await nomenclature.CreateEnfantAsync(new CreateElementNomenclatureRequest
        {
            ParentId = Axe11, SegmentLocal = " 2 ", Libelle = " 1.1.2. Contrôler l'application du règlement ",
        });

        // With no author given, the author is EMAA, a level-3 structure matching the new level-3
        // node.
        Assert.Equal(("1.1.2", 3, Emaa, "1.1.2. Contrôler l'application du règlement"),
            (cree.CodeComplet, cree.Niveau, cree.StructureAuteurId, cree.Libelle));
        Assert.Equal(["1.1.1", "1.1.2"], (await nomenclature.ListAsync(Axe11)).Select(n => n.CodeComplet));
    }

    [Fact]
    public async Task Nomenclature_refusee_en_double_ou_par_un_auteur_du_mauvais_niveau()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var nomenclature = pc.Get<INomenclatureService>();

        async Task<string> Refus(Guid? parent, string segment, Guid? auteur = null)
            => (await Assert.ThrowsAsync<DomainException>(() => nomenclature.CreateEnfantAsync(new CreateElementNomenclatureRequest
            {
                ParentId = parent, SegmentLocal = segment, Libelle = "Libellé", StructureAuteurId = auteur,
            }))).Message;

        // Segment "1" under "1.1" produces "1.1.1", which is already seeded.
        Assert.Equal("Le code de nomenclature « 1.1.1 » existe déjà.", await Refus(Axe11, "1"));
        // DPMAA is level 4, but declining "1.1" needs a level-3 author.
        Assert.Equal("La structure auteur (niveau 4) doit être au niveau 3 pour décliner « 1.1 ».", await Refus(Axe11, "2", Dpmaa));
        // EMAA-EM fails on its organic function rather than on its level, so that check comes
        // first.
        Assert.Equal("La structure organique « EMAA-EM » ne décline pas la nomenclature (fonction organique).", await Refus(Axe11, "2", EmaaEtatMajor));
        // A null parent means a root node.
        Assert.Equal("Seule une structure de niveau 1 (ministère) peut créer une racine de nomenclature.", await Refus(null, "4"));
        Assert.Equal("Nœud parent de nomenclature introuvable.", await Refus(Guid.NewGuid(), "2"));
        Assert.Equal("Structure auteur introuvable.", await Refus(Axe11, "2", Guid.NewGuid()));
        // None of the refused calls added a child to "1.1".
        Assert.Single(await nomenclature.ListAsync(Axe11));
    }

    [Fact]
    public async Task Liste_et_lecture_des_postes_avec_le_sigle_de_leur_structure()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var postes = pc.Get<IPosteEmploiService>();

        // Only one post is seeded.
        var poste = Assert.Single(await postes.ListAsync());

        Assert.Equal((PosteChefDivisionOperations, "EMAA-DOPS", true, (Guid?)Emaa),
            (poste.Id, poste.StructureSigle, poste.EstChefStructure, poste.PerimetreLectureStructureId));
        Assert.Equal(3, poste.Attributions.Count);
        // The display label is the code, an em dash, then the title.
        Assert.Equal("EMAA-DOPS-CHEF — Chef de la Division Opérations (planificateur)", (await postes.GetByIdAsync(PosteChefDivisionOperations)).Libelle);
        // An unknown id returns null.
        Assert.Null(await postes.GetByIdAsync(Guid.NewGuid()));
    }
}
