/*
 * Renders a MilitaryTableModel to a single PDF file with QuestPDF. The chosen paper format sets
 * the page size, margin and base font size. The header stacks the heading lines and the main
 * title. The body is a bordered table whose column widths follow each column's star weight, with
 * group rows spanning the full width. The footer carries the approver and the signing authority.
 */
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Printing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace LanbeLia.Desktop.Services.Printing;

/// <summary>
/// Export PDF de la table militaire, identique a l'apercu : en-tete
/// authentique, tableau pleine largeur centre, pied de page.
/// </summary>
public static class MilitaryPdfExporter
{
    /// <summary>
    /// The static constructor sets the Community licence before the first Export call builds a
    /// document.
    /// </summary>
    static MilitaryPdfExporter() => QuestPDF.Settings.License = LicenseType.Community;

    public static void Export(
        MilitaryTableModel table,
        EnteteMilitaire entete,
        FormatPapier format,
        bool landscape,
        string filePath)
    {
        var paper = PaperCatalog.For(format, landscape);
        // Millimetres become points at 72/25.4 ≈ 2.83465 per mm, so a width of 210 mm gives about
        // 595.3 pt.
        var pageSize = new PageSize((float)(paper.WidthMm * 2.83465), (float)(paper.HeightMm * 2.83465), Unit.Point);
        var margin = (float)PaperCatalog.MarginMm(format);
        // Formats not listed fall back to 7 pt.
        var fontSize = format switch
        {
            FormatPapier.Legal => 11f,
            FormatPapier.A3 => 9f,
            FormatPapier.A5 => 8f,
            _ => 7f,
        };

        Document.Create(container => container.Page(page =>
        {
            page.Size(pageSize);
            // The margin stays in millimetres here, whereas the page size was converted to points.
            page.Margin(margin, Unit.Millimetre);
            page.DefaultTextStyle(x => x.FontSize(fontSize).FontFamily("Arial"));

            page.Header().Column(col =>
            {
                col.Item().AlignCenter().Text(entete.Pays).Bold();
                col.Item().AlignCenter().Text(entete.Devise).Italic().FontSize(fontSize - 0.5f);
                col.Item().AlignCenter().Text(entete.Ministere).SemiBold();
                col.Item().AlignCenter().Text(entete.ForceArmee).SemiBold();
                col.Item().AlignCenter().Text(entete.EtatMajor).Bold();
                col.Item().PaddingTop(4).Text(
                    entete.ReferenceNumero + "    " + entete.LieuDate + "______________");
                col.Item().PaddingTop(8).AlignCenter().Text(table.TitrePrincipal).Bold().FontSize(fontSize + 1);
            });

            page.Content().PaddingTop(8).Table(t =>
            {
                t.ColumnsDefinition(columns =>
                {
                    foreach (var column in table.Columns)
                    {
                        // The widths are relative: a column with Star 2 gets twice the width of
                        // one with Star 1, out of the space left after the margins.
                        columns.RelativeColumn((float)column.Star);
                    }
                });

                t.Header(header =>
                {
                    foreach (var column in table.Columns)
                    {
                        header.Cell().Element(CellStyle).AlignCenter()
                            .Text(column.Header).SemiBold();
                    }
                });

                foreach (var row in table.Rows)
                {
                    if (row.IsGroupHeader)
                    {
                        // A group title spans every column and fills a whole table line; continue
                        // skips the per-cell loop for that row.
                        t.Cell().ColumnSpan((uint)table.Columns.Count)
                            .Element(GroupStyle)
                            .Text(row.GroupTitle).Bold();
                        continue;
                    }

                    for (var c = 0; c < table.Columns.Count; c++)
                    {
                        // Rows with fewer cells than columns are padded with empty strings so the
                        // grid stays full; cells beyond the column count are never drawn.
                        var value = c < row.Cells.Count ? row.Cells[c] : string.Empty;
                        var cell = t.Cell().Element(CellStyle);
                        cell = table.Columns[c].Alignement switch
                        {
                            AlignementCellule.Centre => cell.AlignCenter(),
                            AlignementCellule.Droite => cell.AlignRight(),
                            _ => cell.AlignLeft(),
                        };
                        cell.Text(value);
                    }
                }
            });

            page.Footer().PaddingTop(12).Column(col =>
            {
                col.Item().Text(entete.ApprobateurTitre);
                col.Item().Text(entete.ApprobateurNom).SemiBold();
                col.Item().PaddingTop(8).Text(entete.AutoriteSignataire);
            });
        })).GeneratePdf(filePath);
    }

    /// <summary>
    /// Header and data cells both use this style: a thin black border, 2 pt padding and a white
    /// fill. Group rows use a grey fill instead.
    /// </summary>
    private static IContainer CellStyle(IContainer container) =>
        container.Border(0.5f).BorderColor(Colors.Black).Padding(2).Background(Colors.White);

    private static IContainer GroupStyle(IContainer container) =>
        container.Border(0.5f).BorderColor(Colors.Black).Padding(3).Background(Colors.Grey.Lighten3);
}
