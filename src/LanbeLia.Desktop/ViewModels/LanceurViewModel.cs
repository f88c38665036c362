using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanbeLia.Application.Abstractions;
using LanbeLia.Desktop.Suite;

namespace LanbeLia.Desktop.ViewModels;

/// <summary>
/// Lanceur de la suite : une tuile par module visible pour la session, dans l'ordre des modules,
/// grisée avec son motif quand le module est indisponible ; la déconnexion est confiée à la fenêtre.
/// </summary>
public sealed partial class LanceurViewModel(IEnumerable<IModuleSuite> modules, ISessionUtilisateur session) : ObservableObject
{
    public ObservableCollection<TuileModuleViewModel> Tuiles { get; } = [];

    /// <summary>Levé quand l'utilisateur demande à se déconnecter.</summary>
    public event Action? DeconnexionDemandee;

    /// <summary>
    /// Reconstruit les tuiles pour la session ouverte (appelé après chaque ouverture de session),
    /// puis lit les badges.
    /// </summary>
    public async Task InitializeAsync()
    {
        Tuiles.Clear();
        foreach (var module in modules.OrderBy(m => m.Ordre).Where(m => m.EstVisible(session)))
            Tuiles.Add(new TuileModuleViewModel(module, module.MotifIndisponible(session)));
        await RafraichirBadgesAsync();
    }

    public async Task RafraichirBadgesAsync()
    {
        // A copy, because a sign-in meanwhile may rebuild the tiles while a badge is awaited.
        foreach (var tuile in Tuiles.ToList())
            tuile.Badge = await tuile.Module.BadgeAsync();
    }

    [RelayCommand]
    private void SeDeconnecter() => DeconnexionDemandee?.Invoke();
}

/// <summary>Tuile d'un module dans le lanceur.</summary>
public sealed partial class TuileModuleViewModel(IModuleSuite module, string? motifIndisponible) : ObservableObject
{
    public IModuleSuite Module { get; } = module;
    public string Titre => Module.Titre;
    public string Description => Module.Description;
    public string Glyphe => Module.Glyphe;

    /// <summary>Null quand le module est accessible ; sinon le motif affiché sur la tuile.</summary>
    public string? MotifIndisponible { get; } = motifIndisponible;
    public bool EstDisponible => MotifIndisponible is null;

    [ObservableProperty] private string? _badge;

    [RelayCommand(CanExecute = nameof(EstDisponible))]
    private Task OuvrirAsync() => Module.OuvrirAsync();
}
