// Remplaçant local de QuestPDF pour ce projet (QuestPDF n'est pas servi) : réglages globaux.
using QuestPDF.Infrastructure;

namespace QuestPDF;

/// <summary>Réglages globaux de la bibliothèque.</summary>
public static class Settings
{
    /// <summary>Licence déclarée par l'appelant ; le remplaçant la garde sans la contrôler.</summary>
    public static LicenseType? License { get; set; }
}
