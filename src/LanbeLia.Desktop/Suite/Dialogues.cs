using System.ComponentModel;
using System.Windows;

namespace LanbeLia.Desktop.Suite;

/// <summary>
/// Attache une fenêtre de dialogue de la suite à son ViewModel : la propriété
/// <see cref="DialogueViewModel.DialogResult"/> pilote le retour du ShowDialog.
/// </summary>
public static class Dialogues
{
    public static void Attacher(Window fenetre)
    {
        // Kept outside the lambda so the handler can be detached from the previous view model when
        // the context changes.
        PropertyChangedEventHandler? gestionnaire = null;
        fenetre.DataContextChanged += (_, e) =>
        {
            if (e.OldValue is DialogueViewModel ancien && gestionnaire is not null)
                ancien.PropertyChanged -= gestionnaire;

            if (e.NewValue is DialogueViewModel vm)
            {
                gestionnaire = (_, args) =>
                {
                    // Only a non-null value is forwarded; WPF closes a modal window as soon as
                    // DialogResult is set.
                    if (args.PropertyName == nameof(DialogueViewModel.DialogResult) && vm.DialogResult.HasValue)
                        fenetre.DialogResult = vm.DialogResult.Value;
                };
                vm.PropertyChanged += gestionnaire;
            }
        };
    }
}
