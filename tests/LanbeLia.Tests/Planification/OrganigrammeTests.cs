/*
 * Tests the organisation-chart file cycle: export from the database into an
 * OrganigrammeFichierDto, saving and reloading, validation, layout and import. Documents are
 * records edited with `with`. Remremplacer rewrites or drops a single node, and Bureau builds an
 * office under the operations division. An import is first run as SimulerAsync, which reports
 * counts without writing; ImporterAsync then applies it, and a second simulation must find no
 * change. Each refusal case checks that an error blocks the whole import and leaves the database
 * as it was.
 */
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Organigramme;
using static LanbeLia.Infrastructure.Data.PlanificationSeedIds;

namespace LanbeLia.Tests.Planification;

public sealed class OrganigrammeTests
{
    /// <summary>
    /// Builds an office node under EmaaDivisionOperations whose label is derived from its sigle,
    /// with any posts given.
    /// </summary>
    private static NoeudFichierDto Bureau(Guid id, string sigle, params PosteFichierDto[] postes) => new()
    {
        Id = id, Sigle = sigle, Libelle = "Bureau " + sigle, Type = "Bureau", ParentId = EmaaDivisionOperations, Postes = postes,
    };

    /// <summary>
    /// Swaps the node whose id matches for the callback's result. A null result removes the node
    /// because OfType drops nulls. All other nodes keep their order.
    /// </summary>
    private static OrganigrammeFichierDto Remplacer(OrganigrammeFichierDto document, Guid id, Func<NoeudFichierDto, NoeudFichierDto?> modification)
        => document with { Noeuds = document.Noeuds.Select(n => n.Id == id ? modification(n) : n).OfType<NoeudFichierDto>().ToList() };

    [Fact]
    public async Task Export_de_l_organigramme_depuis_la_base()
    {
        await using var pc = await PosteDeTest.CreerAsync();

        var document = await pc.Get<IOrganigrammeService>().ExporterDepuisBaseAsync();

        // The ten seeded structures, with the root MDN first.
        Assert.Equal(10, document.Noeuds.Count);
        Assert.Equal("MDN", document.Noeuds[0].Sigle);
        var dops = document.Noeuds.Single(n => n.Id == EmaaDivisionOperations);
        var poste = Assert.Single(dops.Postes);
        // The operations division's single post: a chief post with three attributions and EMAA as
        // its read perimeter.
        Assert.Equal(("EMAA-DOPS-CHEF", true, 3, (Guid?)Emaa), (poste.Code, poste.EstChefStructure, poste.Attributions.Count, poste.PerimetreLectureNoeudId));
        Assert.Equal((5, "Division", "Subordonne", "Gauche"), (dops.Niveau, dops.Type, dops.Rattachement, dops.Cote));
        // Chaque carte a sa place : sous son parent, et à part de ses voisines.
        Assert.Equal(10, document.Noeuds.Select(n => (n.X, n.Y)).Distinct().Count());
        // A larger Y is lower on the chart, so the division sits below the staff it belongs to.
        Assert.True(dops.Y > document.Noeuds.Single(n => n.Id == EmaaEtatMajor).Y);
    }

    [Fact]
    public async Task Enregistrement_puis_rechargement_du_fichier()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var organigramme = pc.Get<IOrganigrammeService>();
        var document = await organigramme.ExporterDepuisBaseAsync();
        // Le niveau d'un nœud est recalculé à l'enregistrement.
        var modifie = Remplacer(document, Diaa, n => n with { Niveau = 0, Libelle = "Direction de l'instruction" });

        // The modified document goes to the default path and the untouched export to a second
        // file, so the two files must stay independent.
        await organigramme.EnregistrerAsync(organigramme.CheminParDefaut, modifie);
        var autre = Path.Combine(pc.Dossier, "copie.cog");
        await organigramme.EnregistrerAsync(autre, document);

        // The default path lies in the test workstation's folder.
        Assert.Equal(Path.GetDirectoryName(organigramme.CheminParDefaut), pc.Dossier);
        var relu = await organigramme.ChargerAsync(organigramme.CheminParDefaut);
        // The reloaded levels equal those of the export, so the 0 written above was replaced.
        Assert.Equal(document.Noeuds.Select(n => (n.Id, n.Sigle, n.Type, n.ParentId, n.Niveau, n.Postes.Count)),
            relu.Noeuds.Select(n => (n.Id, n.Sigle, n.Type, n.ParentId, n.Niveau, n.Postes.Count)));
        Assert.Equal("Direction de l'instruction", relu.Noeuds.Single(n => n.Id == Diaa).Libelle);
        Assert.Equal(document.Noeuds.Single(n => n.Id == EmaaDivisionOperations).Postes[0].Attributions,
            relu.Noeuds.Single(n => n.Id == EmaaDivisionOperations).Postes[0].Attributions);
        // The copy still carries the original label.
        Assert.Equal("Direction de l'Instruction de l'Armée de l'Air", (await organigramme.ChargerAsync(autre)).Noeuds.Single(n => n.Id == Diaa).Libelle);
    }

    [Fact]
    public async Task Validation_du_fichier()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var organigramme = pc.Get<IOrganigrammeService>();
        var document = await organigramme.ExporterDepuisBaseAsync();
        // A fresh export validates with no error.
        Assert.Empty(organigramme.Valider(document));

        var inconnu = Guid.NewGuid();
        // Two faults are added: an unknown type on BA, and a new node whose parent id is not in
        // the file.
        var faux = Remplacer(document, Ba, n => n with { Type = "Escouade" });
        faux = faux with { Noeuds = [.. faux.Noeuds, Bureau(inconnu, "PERDU") with { ParentId = Guid.NewGuid() }] };

        var erreurs = organigramme.Valider(faux);
        // The BA error comes first, and every later error concerns the orphan node. The orphan
        // node may produce more than one error.
        Assert.Equal(new ErreurOrganigrammeDto(Ba, "« BA » : type de structure inconnu « Escouade »."), erreurs[0]);
        Assert.Contains(new ErreurOrganigrammeDto(inconnu, "« PERDU » : structure parente introuvable dans le fichier."), erreurs);
        Assert.All(erreurs.Skip(1), e => Assert.Equal(inconnu, e.NoeudId));
    }

    [Fact]
    public async Task Disposition_calculee_sans_changer_les_identifiants()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var organigramme = pc.Get<IOrganigrammeService>();
        var document = await organigramme.ExporterDepuisBaseAsync();
        // All coordinates are zeroed so the layout has to be rebuilt from the tree, not from
        // earlier positions.
        var aplati = document with { Noeuds = document.Noeuds.Select(n => n with { X = 0, Y = 0 }).ToList() };

        var dispose = organigramme.CalculerDisposition(aplati);

        // The layout keeps every id and the node order.
        Assert.Equal(document.Noeuds.Select(n => n.Id), dispose.Noeuds.Select(n => n.Id));
        Assert.Equal(10, dispose.Noeuds.Select(n => (n.X, n.Y)).Distinct().Count());
        var parId = dispose.Noeuds.ToDictionary(n => n.Id);
        // Every child is placed below its parent.
        Assert.All(dispose.Noeuds.Where(n => n.ParentId is not null), n => Assert.True(n.Y > parId[n.ParentId!.Value].Y));
    }

    [Fact]
    public async Task Import_simule_puis_applique_et_la_base_reflete_le_fichier()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var import = pc.Get<IOrganigrammeImportService>();
        var structures = pc.Get<IStructureOrganisationnelleService>();
        var document = await pc.Get<IOrganigrammeService>().ExporterDepuisBaseAsync();
        var bureau = Guid.NewGuid();
        // The post code is lower-case here; after import it is stored upper-cased.
        var poste = new PosteFichierDto { Id = Guid.NewGuid(), Code = "dops-b1-chef", Intitule = "Chef du bureau 1", EstChefStructure = true, Attributions = ["Planifier", "Rendre compte"] };
        // The file differs from the database in exactly three ways: BA is removed, DIAA gets a new
        // label and side, and a new office with one post is added. This gives the expected counts
        // of 1, 1, 1 and 1.
        var fichier = Remplacer(document, Ba, _ => null);
        fichier = Remplacer(fichier, Diaa, n => n with { Libelle = "Direction de l'instruction", Cote = "Droite" });
        fichier = fichier with { Noeuds = [.. fichier.Noeuds, Bureau(bureau, "dops-b1", poste)] };

        var simulation = await import.SimulerAsync(fichier);

        // The simulation is valid but not applied.
        Assert.Equal((false, true), (simulation.EstApplique, simulation.EstValide));
        Assert.Equal((1, 1, 1, 1, 0, 0), (simulation.StructuresCreees, simulation.StructuresModifiees, simulation.StructuresDesactivees,
            simulation.PostesCrees, simulation.PostesModifies, simulation.PostesDesactives));
        // The database still holds ten structures after the simulation.
        Assert.Equal(10, (await structures.ListAsync()).Count);

        var rapport = await import.ImporterAsync(fichier);

        Assert.True(rapport.EstApplique);
        var cree = await structures.GetByIdAsync(bureau);
        // The new office is level 6, one below the level-5 operations division, and its sigle is
        // upper-cased.
        Assert.Equal(("DOPS-B1", 6, (Guid?)EmaaDivisionOperations), (cree.Sigle, cree.Niveau, cree.ParentId));
        var diaa = await structures.GetByIdAsync(Diaa);
        Assert.Equal(("Direction de l'instruction", "Droite"), (diaa.Libelle, diaa.Cote));
        // A structure missing from the file is deactivated, not deleted.
        Assert.False((await structures.GetByIdAsync(Ba)).EstActive);
        var posteCree = await pc.Get<IPosteEmploiService>().GetByIdAsync(poste.Id);
        // The post is tied to the new structure by its upper-cased sigle.
        Assert.Equal(("DOPS-B1-CHEF", "DOPS-B1", true), (posteCree.Code, posteCree.StructureSigle, posteCree.EstChefStructure));
        Assert.Equal(["Planifier", "Rendre compte"], posteCree.Attributions);
        // Simulating the applied file again reports no change.
        Assert.True((await import.SimulerAsync(fichier)).AucunChangement);
    }

    [Fact]
    public async Task Import_refuse_un_fichier_invalide_en_collision_ou_qui_ecarterait_le_poste_actif()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var import = pc.Get<IOrganigrammeImportService>();
        var document = await pc.Get<IOrganigrammeService>().ExporterDepuisBaseAsync();
        // A super-admin session is opened so an account can be created on the chief post. That
        // account is the second reason the post cannot be removed below.
        Amorce.OuvrirSuperAdmin(pc);
        await Amorce.CreerCompteAsync(pc, "chef.dops@fac.example", PosteChefDivisionOperations);

        // An invalid file returns a report with errors instead of throwing, and no structure is
        // counted as modified.
        var invalide = await import.ImporterAsync(Remplacer(document, Ba, n => n with { Type = "Escouade" }));
        Assert.Equal((false, 1, 0), (invalide.EstApplique, invalide.Erreurs.Count, invalide.StructuresModifiees));

        var sansBa = Remplacer(document, Ba, _ => null);
        // BA is dropped from the file but is still in the database, so a new "ba" collides with it
        // regardless of case. The message keeps the file's lower case.
        var collision = await import.ImporterAsync(sansBa with { Noeuds = [.. sansBa.Noeuds, Bureau(Guid.NewGuid(), "ba")] });
        Assert.False(collision.EstApplique);
        Assert.Equal("Le sigle « ba » est déjà utilisé en base par une autre structure (absente du fichier).", Assert.Single(collision.Erreurs).Message);

        // Le poste actif du PC, titulaire d'un compte actif, disparaît du fichier.
        var sansPoste = await import.ImporterAsync(Remplacer(document, EmaaDivisionOperations, n => n with { Postes = [] }));
        // The import is refused, yet the report still counts the post it would have deactivated.
        Assert.False(sansPoste.EstApplique);
        Assert.Equal(1, sansPoste.PostesDesactives);
        // Both blocking reasons are reported in this order: the workstation's active post, then
        // the account holding it.
        Assert.Equal(["Le poste actif du poste de travail ne peut pas être désactivé : changez-le d'abord dans les paramètres.",
                "Le poste du compte « chef.dops@fac.example » ne peut pas être désactivé : réaffectez ou désactivez d'abord ce compte."],
            sansPoste.Erreurs.Select(e => e.Message));

        // La structure active du PC est désactivée avec toute sa branche.
        var branche = document.Noeuds.Where(n => n.Id == Emaa || n.ParentId == Emaa || n.ParentId == EmaaEtatMajor).Select(n => n.Id).ToHashSet();
        // Marks EMAA, its children and EMAA-EM's children inactive. The error is attached to the
        // EMAA node.
        var emaaInactif = await import.SimulerAsync(document with
        {
            Noeuds = document.Noeuds.Select(n => branche.Contains(n.Id) ? n with { EstActif = false } : n).ToList(),
        });
        Assert.Contains(emaaInactif.Erreurs, e => e.NoeudId == Emaa && e.Message.StartsWith("La structure active du poste de travail"));

        // None of the refused imports changed the database: the file still matches, and the chief
        // post is still active.
        Assert.True((await import.SimulerAsync(document)).AucunChangement);
        Assert.True((await pc.Get<IPosteEmploiService>().GetByIdAsync(PosteChefDivisionOperations)).EstActif);
    }
}
