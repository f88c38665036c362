/*
 * Code-behind for a login window that keeps the view model's password in step with the PasswordBox
 * and clears the box when the view model asks.
 */
using System.Windows;
using LanbeLia.Desktop.ViewModels.Comptes;

namespace LanbeLia.Desktop.Views.Comptes;

public partial class ConnexionWindow : Window
{
    public ConnexionWindow()
    {
        InitializeComponent();
        LanbeLia.Desktop.Suite.Dialogues.Attacher(this);

        // Each newly assigned ConnexionViewModel is hooked so that raising MotDePasseEfface
        // empties the password box.
        DataContextChanged += (_, e) =>
        {
            if (e.NewValue is ConnexionViewModel vm)
                vm.MotDePasseEfface += () => ChampMotDePasse.Clear();
        };
    }

    private void MotDePasse_Changed(object sender, RoutedEventArgs e)
    {
        if (DataContext is ConnexionViewModel vm)
            vm.MotDePasse = ChampMotDePasse.Password;
    }
}
