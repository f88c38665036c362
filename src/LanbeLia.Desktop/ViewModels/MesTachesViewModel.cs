using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Taches;
using LanbeLia.Domain.Enums;

namespace LanbeLia.Desktop.ViewModels;

/// <summary>
/// Mes tâches : tâches visibles du poste actif (et de ses subordonnés sur demande), filtrées,
/// créées, modifiées, changées de statut, avec leurs étapes. Les règles (droits de lecture et
/// d'écriture, retard, clôture) restent dans le service ; une tâche en lecture seule ne se modifie pas.
/// </summary>
public partial class MesTachesViewModel(ITachePersonnelleService taches) : Suite.DialogueViewModel
{
    public ObservableCollection<TachePersonnelleDto> Taches { get; } = [];

    /// <summary>Choix du filtre de statut : la valeur vide signifie « tous les statuts ».</summary>
    public IReadOnlyList<string> StatutsFiltre { get; } = ["", .. Enum.GetNames<StatutTache>()];
    public IReadOnlyList<string> Statuts { get; } = Enum.GetNames<StatutTache>();
    public IReadOnlyList<string> Priorites { get; } = Enum.GetNames<PrioriteTache>();

    // Filtre (FiltreTachesRequest)
    [ObservableProperty] private string _texte = string.Empty;
    [ObservableProperty] private string _statutFiltre = string.Empty;
    [ObservableProperty] private bool _inclureCloturees;
    [ObservableProperty] private bool _inclureSubordonnes;

    /// <summary>Tâche choisie dans la liste ; null quand le formulaire prépare une nouvelle tâche.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LectureSeule), nameof(PeutModifier), nameof(SelectionModifiable))]
    [NotifyCanExecuteChangedFor(nameof(SupprimerCommand), nameof(ChangerStatutCommand),
        nameof(AjouterEtapeCommand), nameof(MarquerEtapeCommand), nameof(SupprimerEtapeCommand))]
    private TachePersonnelleDto? _selectedTache;

    // Formulaire de la tâche
    [ObservableProperty] private string _titre = string.Empty;
    [ObservableProperty] private string _description = string.Empty;
    [ObservableProperty] private string _donneurOrdre = string.Empty;
    [ObservableProperty] private string _reference = string.Empty;
    [ObservableProperty] private string _priorite = nameof(PrioriteTache.Normale);
    [ObservableProperty] private DateTime? _dateEcheance;
    [ObservableProperty] private string _nouveauStatut = nameof(StatutTache.AFaire);
    [ObservableProperty] private string _nouvelleEtape = string.Empty;

    /// <summary>Vrai pour une tâche d'un autre poste : visible, jamais modifiable.</summary>
    public bool LectureSeule => SelectedTache?.EstLectureSeule == true;

    /// <summary>Le formulaire s'édite pour une nouvelle tâche ou une tâche du poste actif.</summary>
    public bool PeutModifier => !LectureSeule;

    /// <summary>Statut, étapes et suppression ne portent que sur une tâche choisie et modifiable.</summary>
    public bool SelectionModifiable => SelectedTache is { EstLectureSeule: false };

    public Task InitializeAsync() => ChargerAsync();

    partial void OnSelectedTacheChanged(TachePersonnelleDto? value)
    {
        Titre = value?.Titre ?? string.Empty;
        Description = value?.Description ?? string.Empty;
        DonneurOrdre = value?.DonneurOrdre ?? string.Empty;
        Reference = value?.Reference ?? string.Empty;
        Priorite = value?.Priorite ?? nameof(PrioriteTache.Normale);
        DateEcheance = value?.DateEcheance?.ToDateTime(TimeOnly.MinValue);
        NouveauStatut = value?.Statut ?? nameof(StatutTache.AFaire);
        NouvelleEtape = string.Empty;
    }

    [RelayCommand]
    private Task ChargerAsync() => RunBusyAsync(() => RechargerAsync(SelectedTache?.Id));

    /// <summary>Vide le formulaire pour saisir une nouvelle tâche.</summary>
    [RelayCommand]
    private void Nouvelle()
    {
        SelectedTache = null;
        Message = string.Empty;
    }

    /// <summary>Crée la tâche du formulaire, ou enregistre la tâche choisie.</summary>
    [RelayCommand]
    private Task EnregistrerAsync() => RunBusyAsync(async () =>
    {
        var echeance = DateEcheance is { } date ? DateOnly.FromDateTime(date) : (DateOnly?)null;
        TachePersonnelleDto resultat;
        if (SelectedTache is null)
        {
            resultat = await taches.CreateAsync(new CreateTacheRequest
            {
                Titre = Titre,
                Description = Description,
                DonneurOrdre = DonneurOrdre,
                Reference = Reference,
                Priorite = Priorite,
                DateEcheance = echeance
            });
            Message = "Tâche créée.";
        }
        else
        {
            // The status is sent unchanged: it changes only through ChangerStatut.
            resultat = await taches.UpdateAsync(SelectedTache.Id, new UpdateTacheRequest
            {
                Titre = Titre,
                Description = Description,
                DonneurOrdre = DonneurOrdre,
                Reference = Reference,
                Priorite = Priorite,
                Statut = SelectedTache.Statut,
                DateEcheance = echeance
            });
            Message = "Tâche enregistrée.";
        }
        await RechargerAsync(resultat.Id);
    });

    [RelayCommand(CanExecute = nameof(SelectionModifiable))]
    private Task ChangerStatutAsync() => ModifierSelectionAsync(
        id => taches.ChangerStatutAsync(id, NouveauStatut), "Statut modifié.");

    [RelayCommand(CanExecute = nameof(SelectionModifiable))]
    private Task AjouterEtapeAsync() => ModifierSelectionAsync(
        id => taches.AjouterEtapeAsync(id, NouvelleEtape), "Étape ajoutée.");

    /// <summary>Coche ou décoche l'étape : la valeur envoyée est l'inverse de celle affichée.</summary>
    [RelayCommand(CanExecute = nameof(SelectionModifiable))]
    private Task MarquerEtapeAsync(EtapeTacheDto? etape) => etape is null
        ? Task.CompletedTask
        : ModifierSelectionAsync(id => taches.MarquerEtapeAsync(id, etape.Id, !etape.EstFaite), string.Empty);

    [RelayCommand(CanExecute = nameof(SelectionModifiable))]
    private Task SupprimerEtapeAsync(EtapeTacheDto? etape) => etape is null
        ? Task.CompletedTask
        : ModifierSelectionAsync(id => taches.SupprimerEtapeAsync(id, etape.Id), "Étape supprimée.");

    [RelayCommand(CanExecute = nameof(SelectionModifiable))]
    private Task SupprimerAsync() => RunBusyAsync(async () =>
    {
        if (SelectedTache is null) return;
        await taches.DeleteAsync(SelectedTache.Id);
        Message = "Tâche supprimée.";
        await RechargerAsync(null);
    });

    /// <summary>Applique une opération à la tâche choisie, puis recharge la liste sur elle.</summary>
    private Task ModifierSelectionAsync(Func<Guid, Task<TachePersonnelleDto>> operation, string message)
        => RunBusyAsync(async () =>
        {
            if (SelectedTache is null) return;
            var resultat = await operation(SelectedTache.Id);
            Message = message;
            await RechargerAsync(resultat.Id);
        });

    /// <summary>
    /// Relit les tâches visibles selon le filtre et reprend la tâche <paramref name="selection"/> si
    /// elle y figure encore (un changement de statut peut la faire sortir du filtre).
    /// </summary>
    private async Task RechargerAsync(Guid? selection)
    {
        var liste = await taches.ListVisiblesAsync(new FiltreTachesRequest
        {
            InclureCloturees = InclureCloturees,
            InclureSubordonnes = InclureSubordonnes,
            Texte = string.IsNullOrWhiteSpace(Texte) ? null : Texte,
            Statut = string.IsNullOrWhiteSpace(StatutFiltre) ? null : StatutFiltre
        });

        Taches.Clear();
        foreach (var t in liste) Taches.Add(t);
        SelectedTache = Taches.FirstOrDefault(t => t.Id == selection);
    }
}
