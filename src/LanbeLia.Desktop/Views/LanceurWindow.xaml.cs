using System.Windows;
using LanbeLia.Desktop.Suite;
using LanbeLia.Desktop.ViewModels;

namespace LanbeLia.Desktop.Views;

/// <summary>
/// Fenêtre principale du lanceur. Rafraîchit les badges du
/// <see cref="LanceurViewModel"/> à chaque activation et câble la demande de
/// déconnexion vers <see cref="DemarrageSuite"/>.
/// </summary>
public partial class LanceurWindow : Window
{
    private readonly DemarrageSuite _demarrage;

    public LanceurWindow(DemarrageSuite demarrage)
    {
        _demarrage = demarrage;
        InitializeComponent();

        // Les badges peuvent changer pendant qu'une autre fenêtre est
        // ouverte : on les rafraîchit au retour.
        Activated += async (_, _) =>
        {
            // Runs on every activation, including the first show, and does nothing until a
            // LanceurViewModel is attached.
            if (DataContext is LanceurViewModel vm)
            {
                await vm.RafraichirBadgesAsync();
            }
        };

        DataContextChanged += (_, e) =>
        {
            // Each time a LanceurViewModel is attached, this window is passed to the sign-out so
            // it can act on it.
            if (e.NewValue is LanceurViewModel vm)
            {
                vm.DeconnexionDemandee += async () =>
                    await _demarrage.SeDeconnecterAsync(this);
            }
        };
    }
}
