/*
 * Tests the grade service against a freshly seeded workstation: listing official grades in
 * category order, adding custom grades, and turning free input into a grade code. Each test builds
 * its own PosteDeTest and disposes it at the end, so tests share no state. Adding a custom grade
 * needs a super-admin session, opened first through Amorce.OuvrirSuperAdmin. The tests check
 * refusals by their DomainException message.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Services;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Referentiels;

namespace LanbeLia.Tests.Planification;

public sealed class GradesTests
{
    [Fact]
    public async Task Liste_des_grades_officiels_classes_par_categorie()
    {
        await using var pc = await PosteDeTest.CreerAsync();

        var grades = await pc.Get<IGradeService>().ListerAsync();

        // The list has exactly as many entries as the official catalogue, so a fresh seed holds no
        // custom grade. The first and last entries fix the category order, from general officers
        // down to the rank and file.
        Assert.Equal(CatalogueGrades.OfficielsTous.Count, grades.Count);
        Assert.Equal("OfficiersGeneraux", grades[0].Categorie);
        Assert.Equal("MilitairesDuRang", grades[^1].Categorie);
        Assert.Contains(grades, g => g is { Code: "COL", Affichage: "COL — Colonel", EstPersonnalise: false });
    }

    [Fact]
    public async Task Un_grade_personnalise_ajoute_est_liste_et_reconnu()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        Amorce.OuvrirSuperAdmin(pc);
        var grades = pc.Get<IGradeService>();

        // The code is trimmed and upper-cased, so " xpl " is stored as "XPL".
        var ajoute = await grades.AjouterPersonnaliseAsync(" xpl ", "Expert pilote");

        Assert.Equal(("XPL", true), (ajoute.Code, ajoute.EstPersonnalise));
        // Listé après tous les grades officiels, sous sa propre catégorie.
        Assert.True(await grades.ListerAsync() is [.., { Code: "XPL", Libelle: "Expert pilote", CategorieLibelle: "Grades personnalisés", EstPersonnalise: true }]);
        // Lookup ignores case, so a custom grade is recognised as soon as it has been added.
        Assert.Equal("XPL", await grades.NormaliserOuRejeterAsync("xpl"));
    }

    /// <summary>
    /// The input can be a full label, a padded lower-case code, or a lower-case label with accents
    /// and an apostrophe. Each case maps to the same code.
    /// </summary>
    [Theory]
    [InlineData("Colonel", "COL")]
    [InlineData(" cne ", "CNE")]
    [InlineData("général d'armée aérienne", "GAA")]
    public async Task Un_grade_saisi_est_ramene_a_son_code(string saisi, string code)
    {
        await using var pc = await PosteDeTest.CreerAsync();
        Assert.Equal(code, await pc.Get<IGradeService>().NormaliserOuRejeterAsync(saisi));
    }

    [Fact]
    public async Task Grades_refuses_absents_inconnus_officiels_en_double_ou_hors_administration()
    {
        await using var pc = await PosteDeTest.CreerAsync();
        var grades = pc.Get<IGradeService>();

        // Whitespace-only input counts as missing, not as unknown, so it gets its own message.
        Assert.Equal("Le grade est obligatoire.", (await Assert.ThrowsAsync<DomainException>(() => grades.NormaliserOuRejeterAsync(" "))).Message);
        Assert.StartsWith("Grade inconnu « xyz ».", (await Assert.ThrowsAsync<DomainException>(() => grades.NormaliserOuRejeterAsync("xyz"))).Message);
        // A plausible label that is not in the catalogue is still rejected. Only the exception
        // type is checked here.
        await Assert.ThrowsAsync<DomainException>(() => grades.NormaliserOuRejeterAsync("Amiral de la flotte"));
        // Before any super-admin session, adding a grade is refused whatever the input.
        Assert.Equal("Réservé aux administrateurs.", (await Assert.ThrowsAsync<DomainException>(() => grades.AjouterPersonnaliseAsync("XPL", "Expert"))).Message);

        Amorce.OuvrirSuperAdmin(pc);
        Assert.Equal("Le code « COL » est déjà un grade officiel.",
            (await Assert.ThrowsAsync<DomainException>(() => grades.AjouterPersonnaliseAsync("col", "Colonel bis"))).Message);
        // A four-letter code is refused, while the three-letter "XPL" on the next line is
        // accepted.
        await Assert.ThrowsAsync<DomainException>(() => grades.AjouterPersonnaliseAsync("XPLT", "Trop long"));
        await grades.AjouterPersonnaliseAsync("XPL", "Expert");
        // Duplicate detection ignores case: "xpl" collides with the stored "XPL".
        Assert.Equal("Le grade « XPL » existe déjà.",
            (await Assert.ThrowsAsync<DomainException>(() => grades.AjouterPersonnaliseAsync("xpl", "Autre"))).Message);
    }
}
