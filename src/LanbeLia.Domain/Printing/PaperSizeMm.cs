namespace LanbeLia.Domain.Printing;

/// <summary>
/// Dimensions d'une feuille en millimètres.
/// </summary>
public readonly record struct PaperSizeMm(double WidthMm, double HeightMm)
{
    /// <summary>
    /// Même feuille tournée : paysage (largeur ≥ hauteur) si <paramref name="landscape"/>, sinon portrait.
    /// </summary>
    public PaperSizeMm Oriented(bool landscape)
    {
        var petit = Math.Min(WidthMm, HeightMm);
        var grand = Math.Max(WidthMm, HeightMm);
        return landscape ? new PaperSizeMm(grand, petit) : new PaperSizeMm(petit, grand);
    }
}
