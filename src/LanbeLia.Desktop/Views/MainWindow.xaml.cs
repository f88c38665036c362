using System.Windows;

namespace LanbeLia.Desktop.Views;

/// <summary>
/// Fenêtre du Planificateur. Les actions passent par <see cref="ViewModels.MainViewModel"/> ;
/// le code-behind ne fait que charger la mise en page.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
