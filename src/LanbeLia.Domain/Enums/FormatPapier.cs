namespace LanbeLia.Domain.Enums;

/// <summary>Format de papier d'une mise en page de document (annexes ébauches du document §app-document).</summary>
public enum FormatPapier
{
    /// <summary>
    /// Values follow declaration order, 0 to 6.
    /// </summary>
    A4,
    A3,
    A1,
    A0,
    A2,
    A5,
    /// <summary>Format US Legal (8,5 × 14 pouces).</summary>
    Legal
}
