/*
 * Turns a planning document into a one-page printable table, which it sends to the print dialog,
 * writes as an XPS file or exports as a PDF. BuildDocument assembles the header and the lines
 * ordered by CodeHierarchique. Compose delegates to MilitaryTableComposer to produce the table
 * model that every output path uses. Print and ExportXps both go through CreateFixedDocument,
 * which passes the model and header to MilitaryFixedDocumentFactory, while ExportPdf passes the
 * same model to MilitaryPdfExporter. The factory takes the page size in millimetres from
 * PaperCatalog, converts it to WPF units and stacks header, title, grid and signature block on a
 * single FixedPage.
 */
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using LanbeLia.Contracts.Organization;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Printing;

namespace LanbeLia.Desktop.Services.Printing;

/// <summary>
/// Service WPF responsable du rendu réel de l'impression : crée les pages imprimables,
/// ouvre le dialogue d'impression et permet l'export XPS.
/// Aucun code métier ici ; toutes les données viennent de Domain + Application.
/// </summary>
public sealed class MilitaryDocumentPrinterService : IMilitaryDocumentPrinter
{
    /// <summary>
    /// A null, empty or whitespace period label becomes "Annuel". The lines are ordered by
    /// CodeHierarchique and copied with ToList, so the input sequence is enumerated only once,
    /// here.
    /// </summary>
    public DocumentEdition BuildDocument(
        TypeDocumentEdition type,
        int annee,
        ParametresLocauxDto parametres,
        IEnumerable<LigneActivitePlanifiee> lignes,
        string? periodeLibelle = null)
    {
        return new DocumentEdition
        {
            Annee = annee,
            Type = type,
            PeriodeLibelle = string.IsNullOrWhiteSpace(periodeLibelle) ? "Annuel" : periodeLibelle,
            Entete = BuildEntete(parametres),
            Lignes = lignes.OrderBy(l => l.CodeHierarchique).ToList()
        };
    }

    public MilitaryTableModel Compose(DocumentEdition document) => MilitaryTableComposer.Compose(document);

    /// <summary>
    /// Only three header fields are filled here; the others keep whatever defaults EnteteMilitaire
    /// gives them. With a prefix P, the reference reads "N°______/P". LieuDate ends after "le " so
    /// that CreateHeader can append a blank line for the date.
    /// </summary>
    public EnteteMilitaire BuildEntete(ParametresLocauxDto parametres)
    {
        return new EnteteMilitaire
        {
            EtatMajor = parametres.StructureLibelle.ToUpperInvariant(),
            ReferenceNumero = $"N°______/{parametres.PrefixeReference}",
            LieuDate = $"{parametres.Lieu}, le "
        };
    }

    /// <summary>
    /// The FixedDocument is built before the dialog opens, so the layout work happens even when the
    /// user cancels. Pages are sent only when ShowDialog returns true, with the document title as
    /// the job description.
    /// </summary>
    public void Print(DocumentEdition document, FormatPapier format, bool landscape)
    {
        var fixedDocument = CreateFixedDocument(document, format, landscape);
        var dialog = new System.Windows.Controls.PrintDialog();
        if (dialog.ShowDialog() == true)
        {
            dialog.PrintDocument(fixedDocument.DocumentPaginator, document.Titre);
        }
    }

    /// <summary>
    /// FileMode.Create overwrites any existing file. The using declarations dispose the XpsDocument
    /// before the Package, in reverse order of creation, which finishes writing the file.
    /// </summary>
    public void ExportXps(DocumentEdition document, FormatPapier format, bool landscape, string filePath)
    {
        var fixedDocument = CreateFixedDocument(document, format, landscape);
        using var package = Package.Open(filePath, FileMode.Create);
        using var xps = new XpsDocument(package);
        var writer = XpsDocument.CreateXpsDocumentWriter(xps);
        writer.Write(fixedDocument);
    }

    /// <summary>
    /// The PDF is produced from the table model, not from the WPF visual, so changes to the layout
    /// in MilitaryFixedDocumentFactory do not reach it.
    /// </summary>
    public void ExportPdf(DocumentEdition document, FormatPapier format, bool landscape, string filePath)
    {
        var model = Compose(document);
        MilitaryPdfExporter.Export(model, document.Entete, format, landscape, filePath);
    }

    public FixedDocument CreateFixedDocument(DocumentEdition document, FormatPapier format, bool landscape)
    {
        var model = Compose(document);
        return MilitaryFixedDocumentFactory.Create(model, document.Entete, format, landscape);
    }
}

/// <summary>Création du FixedDocument WPF à partir du modèle calculé (colonnes proportionnelles, une page).</summary>
public static class MilitaryFixedDocumentFactory
{
    /// <summary>
    /// WPF units are 1/96 inch and an inch is 25.4 mm, so one millimetre is 96 / 25.4 units; for
    /// example, 210 mm becomes about 793.7 units.
    /// </summary>
    private const double MmToDip = 3.7795275590551185;

    public static FixedDocument Create(
        MilitaryTableModel table,
        EnteteMilitaire entete,
        FormatPapier format,
        bool landscape)
    {
        var size = PaperCatalog.For(format, landscape);
        double pageWidth = size.WidthMm * MmToDip;
        double pageHeight = size.HeightMm * MmToDip;
        // One margin value, taken from the paper format, is applied on all four sides of the page.
        double margin = PaperCatalog.MarginMm(format) * MmToDip;

        // The paginator's PageSize matches the FixedPage size, so the print dialog and the XPS
        // writer both receive the intended page size.
        var fixedDocument = new FixedDocument
        {
            DocumentPaginator = { PageSize = new System.Windows.Size(pageWidth, pageHeight) }
        };

        var pageElement = BuildPageVisual(table, entete, pageWidth, pageHeight, margin, format);

        var fixedPage = new FixedPage { Width = pageWidth, Height = pageHeight };
        fixedPage.Children.Add(pageElement);
        var pageContent = new PageContent();
        ((IAddChild)pageContent).AddChild(fixedPage);
        fixedDocument.Pages.Add(pageContent);

        return fixedDocument;
    }

    private static FrameworkElement BuildPageVisual(
        MilitaryTableModel table,
        EnteteMilitaire entete,
        double pageWidth,
        double pageHeight,
        double margin,
        FormatPapier format)
    {
        // Both side margins come off the page width; for example, a 793.7-unit page with a
        // 37.8-unit (10 mm) margin leaves 718.1 units for the columns.
        double contentWidth = pageWidth - margin * 2;

        // Colonnes toujours reportées intégralement ; allocation proportionnelle.
        var widths = StarGridAllocator.Allocate(
            table.Columns.Select(c => c.Star).ToList(), contentWidth);

        // Larger sheets get larger text. Every format other than A0, A1 and A2 falls to 7.5.
        double fontSize = format switch
        {
            FormatPapier.A0 => 14,
            FormatPapier.A1 => 11,
            FormatPapier.A2 => 9,
            _ => 7.5
        };

        // Fixing the panel width to contentWidth and applying the margin on every side fits the
        // panel to the page inside the margins.
        var root = new StackPanel { Width = contentWidth, Margin = new Thickness(margin) };

        root.Children.Add(CreateHeader(entete, fontSize));

        root.Children.Add(new TextBlock
        {
            Text = table.TitrePrincipal,
            FontSize = fontSize + 2,
            FontWeight = System.Windows.FontWeights.Bold,
            TextAlignment = System.Windows.TextAlignment.Center,
            Margin = new Thickness(0, 8, 0, 10),
            TextWrapping = System.Windows.TextWrapping.Wrap
        });

        var grid = new Grid();
        for (int i = 0; i < widths.Count; i++)
        {
            // Absolute DIP widths, already scaled to contentWidth by the allocator.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(widths[i]) });
        }

        // Row 0 holds the column headers with a grey background and each column's own alignment.
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (int c = 0; c < table.Columns.Count; c++)
        {
            var headerCell = CreateCell(table.Columns[c].Header, fontSize, System.Windows.FontWeights.SemiBold, System.Windows.Media.Brushes.Black, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(230, 230, 230)), table.Columns[c].Alignement);
            Grid.SetRow(headerCell, 0);
            Grid.SetColumn(headerCell, c);
            grid.Children.Add(headerCell);
        }

        // Data rows start at index 1 because row 0 holds the headers. Each table row adds one
        // auto-height row, so the grid grows with the text wrapping in its cells.
        int row = 1;
        foreach (var tableRow in table.Rows)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // A group header row becomes a single left-aligned, green-tinted cell spanning every
            // column, and any Cells it holds are not drawn.
            if (tableRow.IsGroupHeader)
            {
                var groupCell = CreateCell(tableRow.GroupTitle, fontSize, System.Windows.FontWeights.Bold, System.Windows.Media.Brushes.Black, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(210, 220, 210)), AlignementCellule.Gauche);
                Grid.SetRow(groupCell, row);
                Grid.SetColumn(groupCell, 0);
                Grid.SetColumnSpan(groupCell, table.Columns.Count);
                grid.Children.Add(groupCell);
            }
            else
            {
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    // Rows with fewer cells than columns are padded with empty cells so that the
                    // borders stay continuous. Cells beyond the column count are never read.
                    string text = c < tableRow.Cells.Count ? tableRow.Cells[c] : string.Empty;
                    var cell = CreateCell(text, fontSize, System.Windows.FontWeights.Normal,   System.Windows.Media.Brushes.Black, System.Windows.Media.Brushes.White, table.Columns[c].Alignement);
                    Grid.SetRow(cell, row);
                    Grid.SetColumn(cell, c);
                    grid.Children.Add(cell);
                }
            }
            row++;
        }

        root.Children.Add(grid);
        // The signature block stacks the approver's title and name, one blank line, then the
        // signing authority.
        root.Children.Add(new TextBlock
        {
            Text = $"{entete.ApprobateurTitre}\n{entete.ApprobateurNom}\n\n{entete.AutoriteSignataire}",
            FontSize = fontSize,
            Margin = new Thickness(0, 16, 0, 0),
            TextWrapping = System.Windows.TextWrapping.Wrap
        });

        return root;
    }

    /// <summary>
    /// The first five header lines are centred, with the motto one point smaller. The last line
    /// stays left-aligned and uses fixed spaces and underscores to leave room for a handwritten
    /// reference number and date.
    /// </summary>
    private static UIElement CreateHeader(EnteteMilitaire entete, double fontSize)
    {
        var panel = new StackPanel();
        panel.Children.Add(Centered(entete.Pays, fontSize, System.Windows.FontWeights.Bold));
        panel.Children.Add(Centered(entete.Devise, fontSize - 1, System.Windows.FontWeights.Normal));
        panel.Children.Add(Centered(entete.Ministere, fontSize, System.Windows.FontWeights.SemiBold));
        panel.Children.Add(Centered(entete.ForceArmee, fontSize, System.Windows.FontWeights.SemiBold));
        panel.Children.Add(Centered(entete.EtatMajor, fontSize, System.Windows.FontWeights.Bold));
        panel.Children.Add(new TextBlock
        {
            Text = entete.ReferenceNumero + "                    " + entete.LieuDate + "______________",
            FontSize = fontSize,
            Margin = new Thickness(0, 6, 0, 0)
        });
        return panel;
    }

    private static TextBlock Centered(string text, double fontSize, System.Windows.FontWeight weight) => new()
    {
        Text = text,
        FontSize = fontSize,
        FontWeight = weight,
        TextAlignment = System.Windows.TextAlignment.Center
    };

    /// <summary>
    /// Each cell draws a 0.5 border on all sides, so neighbouring cells form 1-unit lines between
    /// them. Any alignment other than Centre or Droite maps to left.
    /// </summary>
    private static Border CreateCell(string text, double fontSize, System.Windows.FontWeight weight, System.Windows.Media.Brush foreground, System.Windows.Media.Brush background, AlignementCellule alignement) => new()
    {
        BorderBrush = System.Windows.Media.Brushes.Black,
        BorderThickness = new Thickness(0.5),
        Background = background,
        Padding = new Thickness(2, 2, 2, 2),
        Child = new TextBlock 
        {
            Text = text,
            FontSize = fontSize,
            FontWeight = weight,
            Foreground = foreground,
            TextAlignment = alignement switch
            {
                AlignementCellule.Centre => System.Windows.TextAlignment.Center,
                AlignementCellule.Droite => System.Windows.TextAlignment.Right,
                _ => System.Windows.TextAlignment.Left
            },
            TextWrapping = System.Windows.TextWrapping.Wrap
        }
    };
}
