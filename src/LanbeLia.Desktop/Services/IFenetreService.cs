using System.Windows;

namespace LanbeLia.Desktop.Services;

/// <summary>
/// Ouverture des fenêtres non modales de la suite, une seule par type, et leur fermeture
/// groupée avant la déconnexion.
/// </summary>
public interface IFenetreService
{
    /// <summary>
    /// Ouvre la fenêtre avec son ViewModel initialisé, ou rappelle celle déjà ouverte.
    /// </summary>
    Task OuvrirNonModaleAsync<TWindow, TViewModel>(
        Func<TViewModel, Task> initialiser,
        Action? surFermeture = null)
        where TWindow : Window
        where TViewModel : class;

    /// <summary>Vrai tant qu'une fenêtre ouverte par ce service reste ouverte.</summary>
    bool AFenetresOuvertes { get; }

    /// <summary>Demande la fermeture de toutes les fenêtres ouvertes ; chacune peut la refuser.</summary>
    void FermerToutes();
}
