using System.Globalization;
using System.Windows.Data;

namespace LanbeLia.Desktop.Modules.Messagerie;

/// <summary>
/// Affichage court d'une date de message : heure s'il s'agit d'aujourd'hui, « lundi 12 juin 2026 à 14:32 » en lecture détaillée. Les dates sont stockées en UTC par le domaine ; la conversion locale revient à la couche affichage.
/// </summary>
public sealed class DateMessageConverter : IValueConverter
{
    private static readonly CultureInfo Francais = CultureInfo.GetCultureInfo("fr-FR");

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not DateTime utc)
        {
            return string.Empty;
        }
        // The value is relabelled as UTC whatever its Kind, so a Local or Unspecified value is
        // still treated as UTC.
        var local = DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
        // The "complet" parameter selects the long French form, for example "lundi 12 juin 2026 à
        // 14:32".
        if (parameter is string mode && mode == "complet")
        {
            return local.ToString("dddd d MMMM yyyy 'à' HH:mm", Francais);
        }
        // The local date is compared with today's date on this machine; an earlier day shows as
        // "12/06 14:32".
        return local.Date == DateTime.Today ? local.ToString("HH:mm", Francais) : local.ToString("dd/MM HH:mm", Francais);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Taille de fichier lisible (o, Ko, Mo).</summary>
public sealed class TailleFichierConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
    {
        long octets => Formater(octets),
        int octets => Formater(octets),
        _ => string.Empty,
    };

    /// <summary>
    /// Ko is rounded to a whole number and Mo to one decimal: 1536 gives "2 Ko" and 1572864 gives
    /// "1.5 Mo" or "1,5 Mo" depending on the thread culture.
    /// </summary>
    public static string Formater(long octets) => octets switch
    {
        < 1024 => $"{octets} o",
        < 1024 * 1024 => $"{octets / 1024.0:0} Ko",
        _ => $"{octets / (1024.0 * 1024.0):0.0} Mo",
    };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Couleur de l'accent gauche d'une ligne de message selon la précédence (danger FLASH, orange IMMÉDIAT, accent PRIORITAIRE).</summary>
public sealed class PrecedenceBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Resource keys that are not found return null, so the line gets no accent colour.
        var ressources = System.Windows.Application.Current.Resources;
        return (value as string) switch
        {
            "Flash" => ressources["Brush.Danger"],
            "Immediat" => new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(224, 138, 46)),
            "Prioritaire" => ressources["Brush.Accent"],
            _ => ressources["Brush.Muted"],
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Statut lisible de l'état de distribution d'un message pour l'expéditeur.</summary>
public sealed class EtatDistributionLibelleConverter : IValueConverter
{
    /// <summary>
    /// Unknown states are shown as their raw text, and null as an empty string.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value as string) switch
    {
        "EnAttenteEnvoi" => "⏳ en attente d'envoi",
        "Envoye" => "✓ envoyé",
        "Recu" => "✓✓ reçu",
        "Lu" => "✓✓ lu",
        _ => value?.ToString() ?? string.Empty,
    };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Visibilité Visibility.Visible si la valeur passée est présente (texte non vide, vrai, entier positif) ; « inverse » en paramètre inverse le sens.</summary>
public sealed class PresenceVisibiliteConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any value of a type not listed here counts as present; zero and negative integers count
        // as absent.
        var visible = value switch
        {
            null => false,
            string texte => !string.IsNullOrWhiteSpace(texte),
            bool booleen => booleen,
            int entier => entier > 0,
            _ => true,
        };
        if (parameter is string sens && sens == "inverse")
        {
            visible = !visible;
        }
        return visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
