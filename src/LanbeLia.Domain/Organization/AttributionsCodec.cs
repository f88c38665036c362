namespace LanbeLia.Domain.Organization;

/// <summary>Encodage texte des attributions (une seule implémentation pour la colonne persistée et l'affichage).</summary>
public static class AttributionsCodec
{
    /// <summary>
    /// Entries are split on line feeds only and trimmed, so a trailing carriage return is removed
    /// and blank lines vanish.
    /// </summary>
    public static IReadOnlyList<string> Lire(string? attributions) =>
        string.IsNullOrWhiteSpace(attributions)
            ? Array.Empty<string>()
            : attributions.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(x => x.Length > 0).ToList();

    /// <summary>
    /// Trims and drops empty entries so that Lire of the result returns the same list.
    /// </summary>
    public static string Ecrire(IEnumerable<string> attributions) =>
        string.Join('\n', attributions.Select(x => x.Trim()).Where(x => x.Length > 0));
}
