using LanbeLia.Application.Abstractions;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace LanbeLia.Desktop.Services;

/// <summary>
/// Ouverture unique de chaque fenêtre : rappeler une fenêtre déjà ouverte au lieu d'en dupliquer
/// une. Chaque fenêtre reçoit son ViewModel dans un scope de service propre, libéré à sa
/// fermeture, y compris quand l'utilisateur ferme depuis la barre des tâches ou Alt+F4.
/// </summary>
public sealed class FenetreService(IServiceScopeFactory scopes) : IFenetreService
{
    private readonly Dictionary<Type, Window> _ouvertes = [];
    private readonly HashSet<Type> _enOuverture = [];

    public async Task OuvrirNonModaleAsync<TWindow, TViewModel>(
        Func<TViewModel, Task> initialiser,
        Action? surFermeture = null)
        where TWindow : Window
        where TViewModel : class
    {
        var cle = typeof(TWindow);

        if (_ouvertes.TryGetValue(cle, out var deja))
        {
            Activer(deja);
            return;
        }

        // A second call for the same window type while the first is still awaiting initialisation
        // is dropped, so a double click cannot build two windows.
        if (!_enOuverture.Add(cle))
        {
            return;
        }

        var scope = scopes.CreateScope();
        try
        {
            var vm = scope.ServiceProvider.GetRequiredService<TViewModel>();
            // Initialisation runs before the window is created; if it throws, no window exists and
            // the catch disposes the scope.
            await initialiser(vm);

            var window = scope.ServiceProvider.GetRequiredService<TWindow>();
            window.DataContext = vm;
            // Closing by any route raises Closed, which frees the type for reopening and releases
            // the scope that owns the ViewModel.
            window.Closed += (_, _) =>
            {
                _ouvertes.Remove(cle);
                scope.Dispose();
                surFermeture?.Invoke();
            };

            _ouvertes[cle] = window;
            window.Show();
        }
        catch
        {
            scope.Dispose();
            throw;
        }
        finally
        {
            // Always cleared, success or failure; after success the window is tracked in _ouvertes
            // instead.
            _enOuverture.Remove(cle);
        }
    }

    public bool AFenetresOuvertes => _ouvertes.Count > 0;

    public void FermerToutes()
    {
        // Copied to a list because each Close raises Closed, which removes the entry from the
        // dictionary during the loop.
        foreach (var fenetre in _ouvertes.Values.ToList())
        {
            fenetre.Close();
        }
    }

    /// <summary>Rappelle la fenêtre : la restaure si elle est réduite, l'amène au premier plan.</summary>
    private static void Activer(Window window)
    {
        if (window.WindowState == WindowState.Minimized)
        {
            window.WindowState = WindowState.Normal;
        }

        window.Activate();
    }
}
