using System.Windows;

namespace LanbeLia.Desktop.Views;

/// <summary>
/// Fenêtre « Mes tâches ». Les actions passent par <see cref="ViewModels.MesTachesViewModel"/> ;
/// le code-behind ne fait que charger la mise en page.
/// </summary>
public partial class MesTachesWindow : Window
{
    public MesTachesWindow()
    {
        InitializeComponent();
    }
}
