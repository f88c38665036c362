/*
 * Code-behind that only loads the window's XAML-defined content and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanbeLia.Desktop.Views.Comptes;

public partial class ComptesWindow : Window
{
    public ComptesWindow()
    {
        InitializeComponent();
    }
}
