/*
 * Tests the organisational-structure service: listing, creating under a parent, updating with
 * display settings, deactivating, moving among siblings, and the hierarchy rules. The level comes
 * from the parent. A new structure is placed after its existing siblings. Duplicate sigles are
 * refused by the database rather than by a DomainException, and sigles are upper-cased, so the
 * refusal ignores case.
 */
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Organization;
using LanbeLia.Domain.Exceptions;
using static LanbeLia.Infrastructure.Data.PlanificationSeedIds;

namespace LanbeLia.Tests.Planification;

public sealed class StructuresTests
{
    /// <summary>
    /// Rebuilds EMAA-EM's update request with a chosen parent, so tests can try illegal parents.
    /// </summary>
    private static UpdateStructureRequest CommeEmaaEm(Guid? parent = null) => new()
    {
        Sigle = "EMAA-EM", Libelle = "État-Major de l'Armée de l'Air (organique)", TypeStructure = "EtatMajorOrganique", ParentId = parent ?? Emaa,
    };

    [Fact]
    public async Task Liste_et_lecture_des_structures_amorcees()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var structures = pc.Get<IStructureOrganisationnelleService>();

        var liste = await structures.ListAsync();

        Assert.Equal(10, liste.Count);
        // MDN is the first structure listed.
        Assert.Equal("MDN", liste[0].Sigle);
        var emaa = await structures.GetByIdAsync(Emaa);
        Assert.Equal(("EMAA", 3, "EtatMajorArmee", "Operatif", (Guid?)Cemga), (emaa.Sigle, emaa.Niveau, emaa.TypeStructure, emaa.RolePlanification, emaa.ParentId));
        Assert.Equal(("Subordonne", "Gauche", true), (emaa.Rattachement, emaa.Cote, emaa.EmpilementVerticalFeuilles));
    }

    [Fact]
    public async Task Creation_d_une_structure_sous_son_parent_apres_ses_soeurs()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var structures = pc.Get<IStructureOrganisationnelleService>();

        // This first sibling makes the next creation land after it, with display order 2.
        await structures.CreateAsync(new CreateStructureRequest { Sigle = "DOPS-B1", Libelle = "Bureau 1", TypeStructure = "Bureau", ParentId = EmaaDivisionOperations });
        var cree = await structures.CreateAsync(new CreateStructureRequest
        {
            Sigle = " DOPS-SEC ", Libelle = "Secrétariat", TypeStructure = "secretariat", ParentId = EmaaDivisionOperations, Rattachement = "Appui", Cote = "Droite",
        });

        var lue = await structures.GetByIdAsync(cree.Id);
        // The sigle is trimmed, the type is matched regardless of case and stored as
        // "Secretariat", and the level is 6 under the level-5 division.
        Assert.Equal(("DOPS-SEC", "Secretariat", 6, 2), (lue.Sigle, lue.TypeStructure, lue.Niveau, lue.OrdreAffichage));
        Assert.Equal(("Appui", "Droite", true), (lue.Rattachement, lue.Cote, lue.EstActive));
        // The ten seeded structures plus the two created here.
        Assert.Equal(12, (await structures.ListAsync()).Count);
    }

    [Fact]
    public async Task Mise_a_jour_d_une_structure_et_de_sa_disposition()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var structures = pc.Get<IStructureOrganisationnelleService>();

        // An explicit display order of 7 is kept as given.
        await structures.UpdateAsync(EmaaEtatMajor, new UpdateStructureRequest
        {
            Sigle = "EMAA-EM", Libelle = "État-Major organique", TypeStructure = "EtatMajorOrganique", ParentId = Emaa,
            Rattachement = "Appui", Cote = "Droite", EmpilementVerticalFeuilles = false, OrdreAffichage = 7,
        });

        var lue = await structures.GetByIdAsync(EmaaEtatMajor);
        // The level stays 4 because the parent is still EMAA.
        Assert.Equal(("État-Major organique", 4, 7), (lue.Libelle, lue.Niveau, lue.OrdreAffichage));
        Assert.Equal(("Appui", "Droite", false), (lue.Rattachement, lue.Cote, lue.EmpilementVerticalFeuilles));
    }

    [Fact]
    public async Task Desactivation_d_une_structure_qui_reste_listee()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var structures = pc.Get<IStructureOrganisationnelleService>();

        await structures.DeactivateAsync(Ba);

        Assert.False((await structures.GetByIdAsync(Ba)).EstActive);
        // A deactivated structure stays in the list.
        Assert.Equal(10, (await structures.ListAsync()).Count);
    }

    [Fact]
    public async Task Deplacement_d_une_structure_parmi_ses_soeurs()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var structures = pc.Get<IStructureOrganisationnelleService>();
        // EMAA's children in display order.
        async Task<IEnumerable<string>> SoeursAsync() => (await structures.ListAsync())
            .Where(s => s.ParentId == Emaa).OrderBy(s => s.OrdreAffichage).Select(s => s.Sigle);

        // Moving by -1 raises DIAA one place, so it ends with display order 1, just after EMAA-EM.
        await structures.MoveAsync(Diaa, -1);
        Assert.Equal(["EMAA-EM", "DIAA", "DPMAA", "DSMAA", "BA"], await SoeursAsync());
        Assert.Equal(1, (await structures.GetByIdAsync(Diaa)).OrdreAffichage);

        // Sans voisine dans la direction demandée, rien ne bouge.
        await structures.MoveAsync(EmaaEtatMajor, -1);
        // The last sibling moving down is also a no-op.
        await structures.MoveAsync(Ba, +1);
        Assert.Equal(["EMAA-EM", "DIAA", "DPMAA", "DSMAA", "BA"], await SoeursAsync());
    }

    [Fact]
    public async Task Structures_refusees_par_les_regles_de_la_hierarchie()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var structures = pc.Get<IStructureOrganisationnelleService>();
        async Task<string> Refus(Func<Task> action) => (await Assert.ThrowsAsync<DomainException>(action)).Message;
        CreateStructureRequest Nouvelle(string type, Guid? parent, string rattachement = "Subordonne", string cote = "Gauche", string sigle = "NOUV")
            => new() { Sigle = sigle, Libelle = "Nouvelle", TypeStructure = type, ParentId = parent, Rattachement = rattachement, Cote = cote };

        // The checks cover the type, the required parent, the kind of parent, the allowed
        // attachment, the side and the sigle, then whether the parent exists.
        Assert.Equal("Type de structure inconnu : Escouade.", await Refus(() => structures.CreateAsync(Nouvelle("Escouade", Emaa))));
        Assert.Equal("Une structure Division doit avoir un parent.", await Refus(() => structures.CreateAsync(Nouvelle("Division", null))));
        // EMAA-EM, an organic staff, cannot take an operational service.
        Assert.StartsWith("Un service opératif doit être rattaché", await Refus(() => structures.CreateAsync(Nouvelle("ServiceOperatif", EmaaEtatMajor))));
        Assert.Equal("Le type Brigade ne peut pas être une structure d'appui.",
            await Refus(() => structures.CreateAsync(Nouvelle("Brigade", Emaa, rattachement: "Appui"))));
        Assert.Equal("Côté inconnu : Haut.", await Refus(() => structures.CreateAsync(Nouvelle("Bureau", EmaaDivisionOperations, cote: "Haut"))));
        Assert.Equal("Le sigle est obligatoire.", await Refus(() => structures.CreateAsync(Nouvelle("Bureau", EmaaDivisionOperations, sigle: " "))));
        Assert.Equal("Structure introuvable.", await Refus(() => structures.CreateAsync(Nouvelle("Bureau", Guid.NewGuid()))));
        const string boucle = "Une structure ne peut pas être rattachée à elle-même ni à l'une de ses subordonnées.";
        // A structure cannot be its own parent.
        Assert.Equal(boucle, await Refus(() => structures.UpdateAsync(EmaaEtatMajor, CommeEmaaEm(EmaaEtatMajor))));
        // B1 under the division and B2 under B1, so moving B1 under B2 would form a loop.
        var b1 = await structures.CreateAsync(Nouvelle("Bureau", EmaaDivisionOperations, sigle: "B1"));
        var b2 = await structures.CreateAsync(Nouvelle("Bureau", b1.Id, sigle: "B2"));
        Assert.Equal(boucle, await Refus(() => structures.UpdateAsync(b1.Id, new UpdateStructureRequest
        {
            Sigle = "B1", Libelle = "Bureau", TypeStructure = "Bureau", ParentId = b2.Id,
        })));
        // Types have allowed parent types, and EtatMajorOrganique may not sit under Cemga.
        Assert.Equal("Une structure EtatMajorOrganique ne peut pas être rattachée à une structure Cemga.",
            await Refus(() => structures.UpdateAsync(EmaaEtatMajor, CommeEmaaEm(Cemga))));
        Assert.Equal("Structure introuvable.", await Refus(() => structures.DeactivateAsync(Guid.NewGuid())));
        Assert.Equal("Structure introuvable.", await Refus(() => structures.MoveAsync(Guid.NewGuid(), 1)));
        // The refused updates left EMAA-EM under EMAA at level 4.
        Assert.Equal((Emaa, 4), ((await structures.GetByIdAsync(EmaaEtatMajor)).ParentId!.Value, (await structures.GetByIdAsync(EmaaEtatMajor)).Niveau));
        // Un sigle déjà pris est refusé par la base, sans gêner la création suivante.
        await Assert.ThrowsAnyAsync<Exception>(() => structures.CreateAsync(Nouvelle("Bureau", EmaaDivisionOperations, sigle: "BA")));
        // The service keeps working after the database rejected the duplicate.
        await structures.CreateAsync(Nouvelle("Bureau", EmaaDivisionOperations, sigle: "B3"));
        // Le sigle est gardé en majuscules, comme dans l'organigramme : « b3 » est le même.
        await Assert.ThrowsAnyAsync<Exception>(() => structures.CreateAsync(Nouvelle("Bureau", EmaaDivisionOperations, sigle: "b3")));
        // Ten seeded structures plus B1, B2 and B3; the rejected creations were not saved.
        Assert.Equal(13, (await structures.ListAsync()).Count);
        // The refused update of B1 left B2 under B1.
        Assert.Equal((Guid?)b1.Id, (await structures.GetByIdAsync(b2.Id)).ParentId);
    }
}
