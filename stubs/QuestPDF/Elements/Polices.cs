// Remplaçant local de QuestPDF pour ce projet (QuestPDF n'est pas servi) : polices données à PDFsharp.
using PdfSharp.Fonts;

namespace QuestPDF.Elements;

/// <summary>
/// Sous Windows, PDFsharp prend les polices de Windows (Arial…). Ailleurs, toute famille demandée est
/// rendue par une police libre installée : Liberation Sans (mêmes chasses qu'Arial), sinon DejaVu Sans.
/// </summary>
internal sealed class Polices : IFontResolver
{
    /// <summary>Fichiers régulier, gras, italique et gras italique de chaque famille, par ordre de préférence.</summary>
    private static readonly string[][] Familles =
    [
        ["LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf", "LiberationSans-Italic.ttf", "LiberationSans-BoldItalic.ttf"],
        ["DejaVuSans.ttf", "DejaVuSans-Bold.ttf", "DejaVuSans-Oblique.ttf", "DejaVuSans-BoldOblique.ttf"],
    ];

    private static readonly string[] Dossiers =
    [
        "/usr/share/fonts",
        "/usr/local/share/fonts",
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local/share/fonts"),
    ];

    private static readonly object Verrou = new();
    private static bool _installe;

    private readonly Dictionary<string, string> _fichiers = Dossiers
        .Where(Directory.Exists)
        .SelectMany(d => Directory.EnumerateFiles(d, "*.ttf", SearchOption.AllDirectories))
        .GroupBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase)
        .ToDictionary(g => g.Key!, g => g.First(), StringComparer.OrdinalIgnoreCase);

    /// <summary>Règle PDFsharp une seule fois, avant la première police créée.</summary>
    internal static void Installer()
    {
        lock (Verrou)
        {
            if (_installe)
            {
                return;
            }

            GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            GlobalFontSettings.FallbackFontResolver = new Polices();
            _installe = true;
        }
    }

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
    {
        var famille = Familles.FirstOrDefault(f => _fichiers.ContainsKey(f[0]));
        if (famille is null)
        {
            return null;
        }

        // Face absente : la face régulière, graissée ou penchée par PDFsharp.
        return _fichiers.TryGetValue(famille[(bold ? 1 : 0) + (italic ? 2 : 0)], out var chemin)
            ? new FontResolverInfo(chemin)
            : new FontResolverInfo(_fichiers[famille[0]], bold, italic);
    }

    public byte[]? GetFont(string faceName) => File.ReadAllBytes(faceName);
}
