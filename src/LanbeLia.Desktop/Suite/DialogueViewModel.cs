using CommunityToolkit.Mvvm.ComponentModel;

namespace LanbeLia.Desktop.Suite;

/// <summary>
/// Base des dialogues de la suite : message persistant dans la fenêtre,
/// verrou anti-double-clic pendant les actions longues, bascule de <see cref="DialogResult"/>.
/// </summary>
public abstract partial class DialogueViewModel : ObservableObject
{
    [ObservableProperty] private bool? _dialogResult;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EstDisponible))]
    private bool _isBusy;

    public bool EstDisponible => !IsBusy;

    [ObservableProperty] private string _message = string.Empty;

    /// <summary>Exécute une action longue : ignore les doubles clics, remonte les erreurs en message.</summary>
    protected async Task RunBusyAsync(Func<Task> action)
    {
        // A second click while an action runs is dropped, not queued.
        if (IsBusy)
            return;

        IsBusy = true;
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            // Les invariants (ValidationException, ConflictException…) sont des messages prêts à afficher.
            Message = ex.Message;
        }
        finally
        {
            // Reset in finally so a failed action does not lock the dialog.
            IsBusy = false;
        }
    }
}
