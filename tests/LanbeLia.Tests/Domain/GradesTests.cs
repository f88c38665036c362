/*
 * Checks the official grade catalogue: codes are unique, match CodeValide, and are sorted by
 * decreasing seniority with non-decreasing category. It also checks how a typed value resolves to
 * a code and how custom grades are normalised or refused.
 */
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Referentiels;

namespace LanbeLia.Tests.Domain;

public sealed class GradesTests
{
    [Fact]
    public void Le_catalogue_a_des_codes_uniques_valides_classes_du_plus_haut_au_plus_bas()
    {
        var grades = CatalogueGrades.OfficielsTous;
        Assert.Equal(grades.Count, grades.Select(g => g.Code).Distinct().Count());
        Assert.All(grades, g => Assert.Matches(CatalogueGrades.CodeValide, g.Code));
        // Zip with Skip(1) pairs each grade with its successor, such as (g0, g1) and (g1, g2), so
        // every adjacent pair is checked.
        Assert.All(grades.Zip(grades.Skip(1)), p =>
        {
            Assert.True(p.First.Anciennete >= p.Second.Anciennete, $"{p.First.Code} avant {p.Second.Code}");
            Assert.True(p.First.Categorie <= p.Second.Categorie, $"{p.First.Code} avant {p.Second.Code}");
        });
    }

    /// <summary>
    /// Resolution trims and ignores case, and accepts a code, an alias or a full label, so "Soldat"
    /// gives "2CL". Unknown or blank input gives null.
    /// </summary>
    [Theory]
    [InlineData(" col ", "COL")]
    [InlineData("Lieutenant colonel", "LCL")]
    [InlineData("capitaine de frégate", "CFR")]
    [InlineData("Soldat", "2CL")]
    [InlineData("XYZ", null)]
    [InlineData(" ", null)]
    public void ResoudreCode_accepte_un_code_un_alias_ou_un_libelle_officiel(string valeur, string? attendu)
        => Assert.Equal(attendu, CatalogueGrades.ResoudreCodeDepuisLibelleOuCode(valeur));

    [Fact]
    public void CreerPersonnalise_normalise_un_code_libre_et_le_classe_sous_les_officiels()
    {
        var grade = CatalogueGrades.CreerPersonnalise(" zz9 ", " Aspirant stagiaire ", CategorieGrade.SousOfficiers);
        // Code and label are trimmed and the code upper-cased ("zz9" becomes "ZZ9"). The grade is
        // Composante.Commun with seniority 0 and its last flag set to true.
        Assert.Equal(new GradeMilitaire("ZZ9", "Aspirant stagiaire", CategorieGrade.SousOfficiers, Composante.Commun, 0, true), grade);
    }

    [Theory]
    [InlineData("col", "Colonel bis")]
    [InlineData("ZZ", "Trop court")]
    [InlineData("Z-9", "Caractère interdit")]
    [InlineData(null, "Sans code")]
    [InlineData("ZZ9", " ")]
    [InlineData("ZZ9", "x65")]
    public void CreerPersonnalise_refuse_un_code_officiel_ou_invalide_et_un_libelle_hors_borne(string? code, string libelle)
    {
        // "x65" is a marker replaced by 65 x's, a label over the accepted length. Other rows hit
        // an official code ("col"), a short code, a forbidden character, no code, or a blank
        // label.
        var saisi = libelle == "x65" ? new string('x', 65) : libelle;
        Assert.Throws<DomainException>(() => CatalogueGrades.CreerPersonnalise(code!, saisi));
    }
}
