// Remplaçant local de QuestPDF pour ce projet (QuestPDF n'est pas servi) : le document et ses pages.
using PdfSharp.Pdf;
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>Document décrit page par page, puis écrit en PDF.</summary>
public sealed class Document
{
    private readonly ConteneurDocument _contenu = new();

    private Document()
    {
    }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(document._contenu);
        return document;
    }

    /// <summary>Met en page chaque description de page et écrit le fichier (remplacé s'il existe).</summary>
    public void GeneratePdf(string filePath)
    {
        Polices.Installer();
        using var pdf = new PdfDocument();
        foreach (var page in _contenu.Pages)
        {
            MiseEnPage.Ecrire(pdf, page);
        }

        pdf.Save(filePath);
    }
}

/// <summary>Description d'une page : format, marge, style par défaut et ses trois zones.</summary>
public sealed class PageDescriptor
{
    internal PageDescriptor()
    {
    }

    internal PageSize Format { get; private set; } = new(595.28f, 841.89f, Unit.Point);
    internal double MargePoints { get; private set; }
    internal TextStyle Style { get; private set; } = new();
    internal Conteneur EnTete { get; } = new();
    internal Conteneur Contenu { get; } = new();
    internal Conteneur PiedDePage { get; } = new();

    public void Size(PageSize pageSize) => Format = pageSize;

    public void Margin(float value, Unit unit) => MargePoints = Unites.EnPoints(value, unit);

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(Style);

    /// <summary>Zone répétée en haut de chaque page.</summary>
    public IContainer Header() => EnTete;

    /// <summary>Zone qui court d'une page à l'autre entre l'en-tête et le pied.</summary>
    public IContainer Content() => Contenu;

    /// <summary>Zone répétée en bas de chaque page.</summary>
    public IContainer Footer() => PiedDePage;
}

public static class DocumentExtensions
{
    public static void Page(this IDocumentContainer document, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((ConteneurDocument)document).Pages.Add(page);
    }
}

internal sealed class ConteneurDocument : IDocumentContainer
{
    internal List<PageDescriptor> Pages { get; } = [];
}
