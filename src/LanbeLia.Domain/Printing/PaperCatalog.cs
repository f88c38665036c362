using LanbeLia.Domain.Enums;

namespace LanbeLia.Domain.Printing;

/// <summary>
/// Formats papier standards du produit. Ratios A-series : √2. Marges via <see cref="MarginMm"/>.
/// </summary>
public static class PaperCatalog
{
    /// <summary>Taille portrait ISO (largeur &lt; hauteur) en millimètres.</summary>
    public static PaperSizeMm Portrait(FormatPapier format) => format switch
    {
        FormatPapier.A3 => new PaperSizeMm(297, 420),
        FormatPapier.A1 => new PaperSizeMm(594, 841),
        FormatPapier.A0 => new PaperSizeMm(841, 1189),
        FormatPapier.A2 => new PaperSizeMm(420, 594),
        FormatPapier.A5 => new PaperSizeMm(148, 210),
        FormatPapier.Legal => new PaperSizeMm(215.9, 355.6),
        _ => new PaperSizeMm(210, 297),
    };

    /// <summary>
    /// Orientation is applied after the portrait lookup, so the catalogue only stores width &lt;
    /// height and landscape is derived from it.
    /// </summary>
    public static PaperSizeMm For(FormatPapier format, bool landscape) =>
        Portrait(format).Oriented(landscape);

    /// <summary>Marge standard : A4/A3 → 12 mm ; A1 → 16 mm ; A0 → 18 mm.</summary>
    public static double MarginMm(FormatPapier format) => format switch
    {
        FormatPapier.A1 => 16,
        FormatPapier.A0 => 18,
        _ => 12,
    };
}
