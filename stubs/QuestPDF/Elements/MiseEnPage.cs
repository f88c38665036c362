// Remplaçant local de QuestPDF pour ce projet (QuestPDF n'est pas servi) : pagination et écriture par PDFsharp.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>État du dessin : surface de la page, style par défaut, alignement en cours, polices déjà créées.</summary>
internal sealed class Rendu(TextStyle style)
{
    private readonly Dictionary<(string, double, XFontStyleEx), XFont> _polices = [];

    internal XGraphics Graphique { get; set; } = null!;
    internal TextStyle Style { get; } = style;

    /// <summary>Position des lignes de texte dans leur bloc : 0 à gauche, 0,5 au centre, 1 à droite.</summary>
    internal double Alignement { get; set; }

    internal XFont Police(string famille, double taille, bool gras, bool italique)
    {
        var style = (gras, italique) switch
        {
            (true, true) => XFontStyleEx.BoldItalic,
            (true, false) => XFontStyleEx.Bold,
            (false, true) => XFontStyleEx.Italic,
            _ => XFontStyleEx.Regular,
        };
        if (!_polices.TryGetValue((famille, taille, style), out var police))
        {
            // Unicode, so that any character typed in a plan line is written, not only WinAnsi.
            police = new XFont(famille, taille, style, new XPdfFontOptions(PdfFontEncoding.Unicode));
            _polices[(famille, taille, style)] = police;
        }

        return police;
    }
}

/// <summary>
/// Écrit une description de page en autant de pages PDF qu'il en faut : l'en-tête en haut et le pied
/// en bas de chacune, le contenu entre les deux, morceau par morceau.
/// </summary>
internal static class MiseEnPage
{
    internal static void Ecrire(PdfDocument pdf, PageDescriptor description)
    {
        var largeurPage = description.Format.Largeur;
        var hauteurPage = description.Format.Hauteur;
        var marge = description.MargePoints;
        var largeurUtile = largeurPage - marge * 2;
        var rendu = new Rendu(description.Style);

        double haut = 0, bas = 0, y = 0;
        var pageVide = true;

        void NouvellePage()
        {
            rendu.Graphique?.Dispose();
            var page = pdf.AddPage();
            page.Width = XUnit.FromPoint(largeurPage);
            page.Height = XUnit.FromPoint(hauteurPage);
            rendu.Graphique = XGraphics.FromPdfPage(page);

            var hauteurEnTete = description.EnTete.Mesurer(rendu, largeurUtile).Height;
            var hauteurPied = description.PiedDePage.Mesurer(rendu, largeurUtile).Height;
            description.EnTete.Dessiner(rendu, new XRect(marge, marge, largeurUtile, hauteurEnTete));
            description.PiedDePage.Dessiner(rendu, new XRect(marge, hauteurPage - marge - hauteurPied, largeurUtile, hauteurPied));
            haut = marge + hauteurEnTete;
            bas = hauteurPage - marge - hauteurPied;
            y = haut;
            pageVide = true;
        }

        NouvellePage();
        foreach (var morceau in description.Contenu.Decouper(rendu, largeurUtile))
        {
            var hauteur = morceau.Element.Mesurer(rendu, largeurUtile).Height;
            // Un morceau plus haut que toute la zone est posé seul sur sa page, quitte à déborder.
            if (!pageVide && y + hauteur > bas)
            {
                NouvellePage();
                if (morceau.EnTete is { } entete)
                {
                    var hauteurEnTete = entete.Mesurer(rendu, largeurUtile).Height;
                    entete.Dessiner(rendu, new XRect(marge, y, largeurUtile, hauteurEnTete));
                    y += hauteurEnTete;
                }
            }

            morceau.Element.Dessiner(rendu, new XRect(marge, y, largeurUtile, hauteur));
            y += hauteur;
            pageVide = false;
        }

        rendu.Graphique.Dispose();
    }
}
