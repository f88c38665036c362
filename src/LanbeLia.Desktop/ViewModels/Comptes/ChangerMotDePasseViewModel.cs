using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanbeLia.Application.Services;

namespace LanbeLia.Desktop.ViewModels.Comptes;

/// <summary>
/// Changement du mot de passe du compte connecté ; obligatoire au premier accès quand le compte
/// l'exige.
/// </summary>
public partial class ChangerMotDePasseViewModel(IAuthentificationService auth) : Suite.DialogueViewModel
{
    /// <summary>Copiés depuis les boîtes de mot de passe, lisibles ici seulement.</summary>
    public string MotDePasseActuel { private get; set; } = string.Empty;
    public string Nouveau { private get; set; } = string.Empty;
    public string Confirmation { private get; set; } = string.Empty;

    /// <summary>Le changement est exigé avant d'entrer dans la suite.</summary>
    [ObservableProperty] private bool _estObligatoire;

    [RelayCommand]
    private Task ChangerAsync() => RunBusyAsync(async () =>
    {
        if (Nouveau != Confirmation)
        { Message = "Les deux mots de passe ne sont pas identiques."; return; }

        // Non-null means the change holds on this PC but did not reach the online account; the
        // user is told before the window closes.
        var avertissement = await auth.ChangerMotDePasseAsync(MotDePasseActuel, Nouveau);
        if (!string.IsNullOrEmpty(avertissement))
            MessageBox.Show(avertissement, "Mot de passe");
        DialogResult = true;
    });
}
