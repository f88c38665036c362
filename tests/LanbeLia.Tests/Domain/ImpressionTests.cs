/*
 * Checks how MilitaryTableComposer turns a DocumentEdition into a table for each document type:
 * title, columns, group headers and cell text. It also covers the code helpers and the ISO paper
 * sizes and margins of PaperCatalog. Ligne builds a line with code "1.1.1." and months "F,A,O",
 * which each test then adjusts.
 */
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Printing;

namespace LanbeLia.Tests.Domain;

public sealed class ImpressionTests
{
    private static LigneActivitePlanifiee Ligne(string categorie) => new()
    {
        CategorieTitre = categorie,
        CodeHierarchique = "1.1.1.",
        Activite = "Mission X",
        TacheDetail = "Tâche",
        MoisPlanifies = "F,A,O",
        IndicateurPerformance = "",
        CibleReference = "",
    };

    [Fact]
    public void Chronogramme_aligne_une_croix_par_mois_planifie_et_regroupe_par_categorie()
    {
        // A blank category gives no header. "APPUI" right after "Appui" joins the same group, but
        // "Appui" after "Soutien" opens a new one, so only consecutive lines merge.
        var document = new DocumentEdition
        {
            Type = TypeDocumentEdition.Chronogramme,
            Annee = 2025,
            Lignes = [Ligne("Appui"), Ligne(" "), Ligne("APPUI"), Ligne("Soutien"), Ligne("Appui")],
        };
        var table = MilitaryTableComposer.Compose(document);

        Assert.Equal("CHRONOGRAMME ANNUEL D'ACTIVITÉS — EXERCICE 2025", table.TitrePrincipal);
        Assert.Equal(19, table.Columns.Count);
        Assert.Equal(["Appui", "Soutien", "Appui"], table.Rows.Where(r => r.IsGroupHeader).Select(r => r.GroupTitle));
        var cellules = table.Rows[1].Cells;
        Assert.Equal(table.Columns.Count, cellules.Count);
        // The first cell prefixes the activity with its mission code, "1.1." (the last segment
        // dropped). The second prefixes the task with the full code.
        Assert.Equal(("1.1. Mission X", "1.1.1. Tâche"), (cellules[0], cellules[1]));
        // Month columns start at index 2 for January, so F, A and O put an X at indexes 3, 5 and
        // 11.
        Assert.Equal([3, 5, 11], cellules.Select((c, i) => (c, i)).Where(x => x.c == "X").Select(x => x.i));
        Assert.Equal(("Nombre — ", "0/1"), (cellules[14], cellules[16]));
    }

    [Fact]
    public void Pta_laisse_vides_les_trimestres_sans_cible_et_garde_le_titre_saisi()
    {
        var ligne = Ligne("");
        ligne.CibleT1 = 2;
        ligne.CibleT3 = -1;
        var table = MilitaryTableComposer.Compose(new DocumentEdition { Type = TypeDocumentEdition.Pta, Titre = "PTA DIAA", Lignes = [ligne] });

        Assert.Equal("PTA DIAA", table.TitrePrincipal);
        Assert.Equal(["T1", "T2", "T3", "T4"], table.Columns.Skip(2).Take(4).Select(c => c.Header));
        // Only T1 is printed. T2 and T4 are unset and T3 is negative (-1), so all three stay
        // empty.
        Assert.Equal(["2", "", "", ""], table.Rows.Single().Cells.Skip(2).Take(4));
    }

    [Fact]
    public void Rapport_prend_la_cible_annuelle_a_defaut_de_reference_et_place_le_statut_en_tete_du_commentaire()
    {
        var ligne = Ligne("");
        ligne.IndicateurPerformance = "Taux";
        ligne.CibleT1 = 2;
        ligne.CibleT4 = 4;
        ligne.ResultatAttenduPeriode = 6;
        ligne.ResultatObtenuPeriode = 5;
        ligne.Statut = StatutExecution.Reporte;
        ligne.CommentairesJustificatifs = "budget";
        var table = MilitaryTableComposer.Compose(new DocumentEdition
        {
            Type = TypeDocumentEdition.RapportEvaluation, Annee = 2025, PeriodeLibelle = "t1", Lignes = [ligne],
        });

        // "t1" is upper-cased in the title. With no reference target, the indicator shows the
        // annual target, 2 + 4 = 6, as "Taux (6)". The status is written as "Reporté." ahead of
        // the comment.
        Assert.Equal("RAPPORT D'ÉVALUATION T1 — EXERCICE 2025", table.TitrePrincipal);
        Assert.Equal(["Taux (6)", "6", "5"], table.Rows.Single().Cells.Skip(2).Take(3));
        Assert.Equal("Reporté. budget", table.Rows.Single().Cells[6]);
    }

    /// <summary>
    /// Examples: "1.1.1.1." gives "1.1.1" and "3." gives "3". ".5" is returned unchanged and a
    /// blank code gives "".
    /// </summary>
    [Theory]
    [InlineData("1.1.1.1.", "1.1.1")]
    [InlineData("3.", "3")]
    [InlineData(".5", ".5")]
    [InlineData(" ", "")]
    public void CodeMission_retire_le_dernier_segment(string code, string attendu)
        => Assert.Equal(attendu, MilitaryTableComposer.CodeMission(code));

    /// <summary>
    /// A label that already starts with the code is not prefixed again. A blank label leaves the
    /// code ending with a dot, and a null code leaves the label alone.
    /// </summary>
    [Theory]
    [InlineData("1.2.", "Titre", "1.2. Titre")]
    [InlineData("1.2", "1.2 Titre", "1.2 Titre")]
    [InlineData("1.2", " ", "1.2.")]
    [InlineData(null, "Titre", "Titre")]
    public void FormatAvecCode_prefixe_le_code_sans_le_doubler(string? code, string libelle, string attendu)
        => Assert.Equal(attendu, MilitaryTableComposer.FormatAvecCode(code, libelle));

    /// <summary>
    /// Width and height in millimetres are swapped for landscape. The margin grows with the sheet:
    /// 12 for A4 and A3, 16 for A1, 18 for A0.
    /// </summary>
    [Theory]
    [InlineData(FormatPapier.A4, false, 210, 297, 12)]
    [InlineData(FormatPapier.A3, true, 420, 297, 12)]
    [InlineData(FormatPapier.A1, false, 594, 841, 16)]
    [InlineData(FormatPapier.A0, true, 1189, 841, 18)]
    public void PaperCatalog_donne_la_taille_iso_orientee_et_la_marge(FormatPapier format, bool paysage, double largeur, double hauteur, double marge)
    {
        Assert.Equal(new PaperSizeMm(largeur, hauteur), PaperCatalog.For(format, paysage));
        Assert.Equal(marge, PaperCatalog.MarginMm(format));
    }

    /// <summary>
    /// Asking for portrait swaps a landscape sheet's sides back.
    /// </summary>
    [Fact]
    public void Oriented_remet_une_feuille_paysage_en_portrait()
        => Assert.Equal(new PaperSizeMm(210, 297), new PaperSizeMm(297, 210).Oriented(false));
}
