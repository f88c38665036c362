namespace LanbeLia.Domain.Enums;

/// <summary>Format de papier d'une mise en page de document (annexes ébauches du document §app-document).</summary>
public enum FormatPapier
{
    /// <summary>
    /// Values follow declaration order, 0 to 3.
    /// </summary>
    A4,
    A3,
    A1,
    A0
}
