/*
 * Closes the evaluation editor dialog as soon as its view-model reports a change to DialogResult,
 * copying that value into the window's own DialogResult. The Cancel button instead closes with
 * false. The subscription follows whichever DataContext is set, detaching from the previous one.
 */
using System.ComponentModel;
using System.Windows;
using LanbeLia.Desktop.ViewModels;

namespace LanbeLia.Desktop.Views;

/// <summary>
/// Fenêtre modale d’édition d’une évaluation. Relaye le résultat
/// (<c>DialogResult</c>) du <see cref="EvaluationEditorViewModel"/>.
/// L’interface est en français.
/// </summary>
public partial class EvaluationEditorWindow : Window
{
    public EvaluationEditorWindow()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, DependencyPropertyChangedEventArgs e)
    {
        // Unsubscribing from the replaced source stops an old view-model from closing this window
        // later.
        if (e.OldValue is INotifyPropertyChanged oldSource)
        {
            oldSource.PropertyChanged -= OnViewModelPropertyChanged;
        }

        if (e.NewValue is INotifyPropertyChanged newSource)
        {
            newSource.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(EvaluationEditorViewModel.DialogResult))
        {
            return;
        }

        // A notifying DataContext of another type is still subscribed, but it is ignored here
        // because only this type carries the result.
        if (DataContext is not EvaluationEditorViewModel vm)
        {
            return;
        }

        DialogResult = vm.DialogResult;
        Close();
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
