using System.Windows;

namespace LanbeLia.Desktop.Modules.Messagerie;

/// <summary>Notification à l'utilisateur : une boîte d'information ; la valider exécute l'action.</summary>
public static class NotificationMessagerie
{
    public static void Afficher(string titre, string message, Action surClic)
    {
        MessageBox.Show(message, titre, MessageBoxButton.OK, MessageBoxImage.Information);
        surClic();
    }
}
