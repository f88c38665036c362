// Remplaçant local de QuestPDF pour ce projet (QuestPDF n'est pas servi) : descripteurs des colonnes, tableaux et textes.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>Empilement vertical : chaque Item est un emplacement sous le précédent.</summary>
public sealed class ColumnDescriptor
{
    internal ColumnDescriptor()
    {
    }

    internal Colonne Colonne { get; } = new();

    public IContainer Item()
    {
        var item = new Conteneur();
        Colonne.Elements.Add(item);
        return item;
    }
}

/// <summary>Tableau : colonnes relatives, rangée d'en-tête répétée à chaque page, cellules en lecture ligne par ligne.</summary>
public sealed class TableDescriptor
{
    internal TableDescriptor()
    {
    }

    internal Tableau Tableau { get; } = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) =>
        handler(new TableColumnsDefinitionDescriptor(Tableau));

    public void Header(Action<TableCellDescriptor> handler) =>
        handler(new TableCellDescriptor(Tableau.EnTete));

    public ITableCellContainer Cell()
    {
        var cellule = new Conteneur();
        Tableau.Cellules.Add(cellule);
        return cellule;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly Tableau _tableau;

    internal TableColumnsDefinitionDescriptor(Tableau tableau) => _tableau = tableau;

    /// <summary>Colonne dont la largeur est sa part de la somme des poids.</summary>
    public void RelativeColumn(float width) => _tableau.Colonnes.Add(width);
}

/// <summary>Cellules de l'en-tête d'un tableau.</summary>
public sealed class TableCellDescriptor
{
    private readonly List<Conteneur> _cellules;

    internal TableCellDescriptor(List<Conteneur> cellules) => _cellules = cellules;

    public ITableCellContainer Cell()
    {
        var cellule = new Conteneur();
        _cellules.Add(cellule);
        return cellule;
    }
}

/// <summary>Texte posé dans un emplacement, dont on règle la graisse, l'italique et la taille.</summary>
public sealed class TextSpanDescriptor
{
    private readonly Texte _texte;

    internal TextSpanDescriptor(Texte texte) => _texte = texte;

    public TextSpanDescriptor Bold()
    {
        _texte.Gras = true;
        return this;
    }

    /// <summary>Demi-gras : PDFsharp n'ayant que le gras, il est rendu en gras.</summary>
    public TextSpanDescriptor SemiBold() => Bold();

    public TextSpanDescriptor Italic()
    {
        _texte.Italique = true;
        return this;
    }

    public TextSpanDescriptor FontSize(float value)
    {
        _texte.Taille = value;
        return this;
    }
}
