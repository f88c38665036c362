using System.ComponentModel;
using System.Windows;
using LanbeLia.Desktop.ViewModels;

namespace LanbeLia.Desktop.Views;

/// <summary>
/// Fenêtre modale d’édition d’une activité. Relaye le résultat
/// (<c>DialogResult</c>) du <see cref="ActiviteEditorViewModel"/> et branche
/// les événements des cases de mois du view-model dès qu’il est attaché.
/// L’interface est en français.
/// </summary>
public partial class ActiviteEditorWindow : Window
{
    public ActiviteEditorWindow()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    /// <summary>
    /// Unhooks the previous view-model first so a replaced DataContext can no longer close this
    /// window when its own result changes.
    /// </summary>
    private void OnDataContextChanged(object? sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is INotifyPropertyChanged oldSource)
        {
            oldSource.PropertyChanged -= OnViewModelPropertyChanged;
        }

        if (e.NewValue is ActiviteEditorViewModel vm)
        {
            // Month events are hooked whenever an ActiviteEditorViewModel is attached, before the
            // result listener is added.
            vm.HookMoisEvents();
        }

        if (e.NewValue is INotifyPropertyChanged newSource)
        {
            newSource.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a change to DialogResult closes the window; every other property change is ignored.
        if (e.PropertyName != nameof(ActiviteEditorViewModel.DialogResult))
        {
            return;
        }

        // A view-model of another type leaves the window open even if it raises DialogResult.
        if (DataContext is not ActiviteEditorViewModel vm)
        {
            return;
        }

        // Setting DialogResult on a window opened with ShowDialog already closes it, so this value
        // is what the caller receives.
        DialogResult = vm.DialogResult;
        Close();
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        // Cancel bypasses the view-model and always reports false to the caller.
        DialogResult = false;
        Close();
    }
}
