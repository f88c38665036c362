// Remplaçant local de QuestPDF pour ce projet (QuestPDF n'est pas servi) : format de page et couleurs.
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

/// <summary>Dimensions d'une page, gardées en points.</summary>
public sealed class PageSize(float width, float height, Unit unit)
{
    internal double Largeur { get; } = Unites.EnPoints(width, unit);
    internal double Hauteur { get; } = Unites.EnPoints(height, unit);
}

/// <summary>Couleurs nommées, au format « #RRGGBB ».</summary>
public static class Colors
{
    public const string Black = "#000000";
    public const string White = "#FFFFFF";

    public static class Grey
    {
        public const string Lighten3 = "#EEEEEE";
    }
}
