/*
 * Code-behind for a password-change window that copies its three PasswordBox values into the view
 * model whenever one of them changes.
 */
using System.Windows;
using LanbeLia.Desktop.ViewModels.Comptes;

namespace LanbeLia.Desktop.Views.Comptes;

public partial class ChangerMotDePasseWindow : Window
{
    public ChangerMotDePasseWindow()
    {
        InitializeComponent();
        LanbeLia.Desktop.Suite.Dialogues.Attacher(this);
    }

    private void Secret_Changed(object sender, RoutedEventArgs e)
    {
        // Nothing is copied until the DataContext is a ChangerMotDePasseViewModel; after that, all
        // three fields are refreshed, not only the box that raised the event.
        if (DataContext is ChangerMotDePasseViewModel vm)
        {
            vm.MotDePasseActuel = ChampActuel.Password;
            vm.Nouveau = ChampNouveau.Password;
            vm.Confirmation = ChampConfirmation.Password;
        }
    }
}
