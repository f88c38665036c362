// Remplaçant local de QuestPDF pour ce projet (QuestPDF n'est pas servi) : ce qu'on pose dans un emplacement.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>
/// Chaque appel pose un élément dans l'emplacement et rend l'emplacement intérieur de cet élément,
/// où se pose l'appel suivant.
/// </summary>
public static class ContainerExtensions
{
    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) =>
        handler(container);

    public static IContainer AlignLeft(this IContainer container) =>
        Poser(container, new Alignement(0));

    public static IContainer AlignCenter(this IContainer container) =>
        Poser(container, new Alignement(0.5));

    public static IContainer AlignRight(this IContainer container) =>
        Poser(container, new Alignement(1));

    public static IContainer Padding(this IContainer container, float value) =>
        Poser(container, new Marge(value, value, value, value));

    public static IContainer PaddingTop(this IContainer container, float value) =>
        Poser(container, new Marge(value, 0, 0, 0));

    public static IContainer Border(this IContainer container, float value) =>
        Poser(container, new Bordure(value));

    /// <summary>Couleur de la bordure posée juste avant.</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        if (((Conteneur)container).Parent is Bordure bordure)
        {
            bordure.Couleur = color;
        }

        return container;
    }

    public static IContainer Background(this IContainer container, string color) =>
        Poser(container, new Fond(color));

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var colonne = new ColumnDescriptor();
        handler(colonne);
        ((Conteneur)container).Enfant = colonne.Colonne;
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var tableau = new TableDescriptor();
        handler(tableau);
        ((Conteneur)container).Enfant = tableau.Tableau;
    }

    public static TextSpanDescriptor Text(this IContainer container, string? text)
    {
        var texte = new Texte(text ?? string.Empty);
        ((Conteneur)container).Enfant = texte;
        return new TextSpanDescriptor(texte);
    }

    /// <summary>Nombre de colonnes que couvre la cellule.</summary>
    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
    {
        ((Conteneur)cell).Etendue = (int)columns;
        return cell;
    }

    private static IContainer Poser(IContainer container, Decorateur element)
    {
        ((Conteneur)container).Enfant = element;
        return element.Interieur;
    }
}
