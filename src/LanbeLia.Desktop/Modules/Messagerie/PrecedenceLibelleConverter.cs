/*
 * Maps a precedence name to its capitalised French label for display; ConvertBack is not
 * supported.
 */
using System.Globalization;
using System.Windows.Data;

namespace LanbeLia.Desktop.Modules.Messagerie;

/// <summary>Libellé en capitales de la précédence d'un message.</summary>
public sealed class PrecedenceLibelleConverter : IValueConverter
{
    /// <summary>
    /// Any other input, including null or a non-string value, falls back to "Routine".
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value as string) switch
    {
        "Flash" => "FLASH",
        "Immediat" => "IMMÉDIAT",
        "Prioritaire" => "PRIORITAIRE",
        _ => "Routine",
    };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
