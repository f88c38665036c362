/*
 * Window code-behind that pushes the text of two WPF PasswordBox controls into its
 * DemandeCompteViewModel whenever a secret changes, because PasswordBox.Password cannot be
 * data-bound.
 */
using System.Windows;
using System.Windows.Controls;
using LanbeLia.Desktop.ViewModels.Comptes;

namespace LanbeLia.Desktop.Views.Comptes;

public partial class DemandeCompteWindow : Window
{
    public DemandeCompteWindow()
    {
        InitializeComponent();
        LanbeLia.Desktop.Suite.Dialogues.Attacher(this);
    }

    private void Secret_Changed(object sender, RoutedEventArgs e)
    {
        // Does nothing until the DataContext holds a DemandeCompteViewModel.
        if (DataContext is not DemandeCompteViewModel vm) return;
        // Both values are copied on every call, so one handler serves either box.
        vm.MotDePasse = ChampMotDePasse.Password;
        vm.Confirmation = ChampConfirmation.Password;
    }
}
