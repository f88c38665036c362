// Remplaçant local de QuestPDF pour ce projet (QuestPDF n'est pas servi) : types de base.
using PdfSharp.Drawing;

namespace QuestPDF.Infrastructure;

/// <summary>Licence sous laquelle la bibliothèque est employée.</summary>
public enum LicenseType
{
    Community
}

/// <summary>Unité des longueurs données à la page.</summary>
public enum Unit
{
    Point,
    Millimetre
}

/// <summary>Emplacement de la mise en page qui reçoit un seul élément.</summary>
public interface IContainer
{
}

/// <summary>Cellule d'un tableau : un emplacement qui peut couvrir plusieurs colonnes.</summary>
public interface ITableCellContainer : IContainer
{
}

/// <summary>Document en construction, qui reçoit ses pages.</summary>
public interface IDocumentContainer
{
}

/// <summary>Style de texte, immuable : chaque réglage rend un nouveau style.</summary>
public sealed class TextStyle
{
    internal TextStyle()
    {
    }

    internal string Famille { get; private init; } = "Arial";
    internal float Taille { get; private init; } = 12;

    public TextStyle FontSize(float value) => new() { Famille = Famille, Taille = value };

    public TextStyle FontFamily(string value) => new() { Famille = value, Taille = Taille };
}

internal static class Unites
{
    /// <summary>Longueur convertie en points (72 par pouce, 25,4 mm par pouce).</summary>
    internal static double EnPoints(double valeur, Unit unite) =>
        unite == Unit.Millimetre ? valeur * 72 / 25.4 : valeur;

    /// <summary>Couleur « #RRGGBB » lue pour PDFsharp.</summary>
    internal static XColor Couleur(string hex) => XColor.FromArgb(
        Convert.ToInt32(hex.Substring(1, 2), 16),
        Convert.ToInt32(hex.Substring(3, 2), 16),
        Convert.ToInt32(hex.Substring(5, 2), 16));
}
