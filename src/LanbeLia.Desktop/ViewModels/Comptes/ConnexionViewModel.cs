using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Comptes;

namespace LanbeLia.Desktop.ViewModels.Comptes;

/// <summary>
/// Ouverture de session : un refus laisse la fenêtre ouverte avec son message et vide le mot de
/// passe ; la demande de compte ferme la fenêtre sans session pour que le démarrage l'ouvre.
/// </summary>
public partial class ConnexionViewModel(IAuthentificationService auth) : Suite.DialogueViewModel
{
    /// <summary>Copié depuis la boîte de mot de passe, lisible ici seulement.</summary>
    public string MotDePasse { private get; set; } = string.Empty;

    /// <summary>Levé quand le mot de passe est vidé, pour que la fenêtre vide sa boîte.</summary>
    public event Action? MotDePasseEfface;

    [ObservableProperty] private string _identifiant = string.Empty;

    /// <summary>Aucun compte sur ce PC : le compte sera vérifié en ligne.</summary>
    [ObservableProperty] private bool _premiereConnexionSurCePc;

    /// <summary>Vrai quand la fenêtre se ferme pour une demande de compte.</summary>
    public bool DemandeCompteDemandee { get; private set; }

    /// <summary>Résultat de la dernière tentative.</summary>
    public ResultatConnexionDto? Resultat { get; private set; }

    [RelayCommand]
    private Task SeConnecterAsync() => RunBusyAsync(async () =>
    {
        Resultat = await auth.ConnecterAsync(Identifiant, MotDePasse);
        MotDePasse = string.Empty;
        if (!Resultat.Succes)
        {
            Message = Resultat.Message;
            MotDePasseEfface?.Invoke();
            return;
        }
        DialogResult = true;
    });

    [RelayCommand]
    private void DemanderCompte()
    {
        DemandeCompteDemandee = true;
        DialogResult = false;
    }
}
