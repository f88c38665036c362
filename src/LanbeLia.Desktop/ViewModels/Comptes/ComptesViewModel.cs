/*
 * Drives the administration window: a list of accounts with an edit form, and a list of
 * registrations read from the online store. The selected account fills the form through
 * OnSelectedCompteChanged, and selecting nothing resets it to new-account defaults. Each account
 * or grade command runs through ExecuterAsync, which first clears the message and any shown
 * provisional password. Account commands end with RechargerComptesAsync, which reselects the
 * affected account by id and so refreshes the form from the reloaded data. Registrations load
 * separately, and a read failure there does not block the account part.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanbeLia.Application.Mapping;
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Comptes;
using LanbeLia.Contracts.Messagerie;
using LanbeLia.Contracts.Organization;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Securite;

namespace LanbeLia.Desktop.ViewModels.Comptes;

/// <summary>
/// Administration : comptes du périmètre de l'administrateur (création sur un poste avec un grade,
/// modification, mot de passe provisoire, activation, déverrouillage) et inscriptions en attente
/// de validation. Périmètre et droits sont vérifiés par les services.
/// </summary>
public partial class ComptesViewModel(
    ICompteUtilisateurService comptes,
    IGradeService grades,
    IPosteEmploiService postes,
    IValidationInscriptionsService inscriptions) : Suite.DialogueViewModel
{
    public ObservableCollection<CompteUtilisateurDto> Comptes { get; } = [];
    public ObservableCollection<GradeDto> Grades { get; } = [];
    public ObservableCollection<PosteEmploiDto> Postes { get; } = [];
    public ObservableCollection<InscriptionDto> Inscriptions { get; } = [];
    /// <summary>
    /// Levels are handled as enum member names, and the form sends the chosen name as a string.
    /// </summary>
    public IReadOnlyList<string> Niveaux { get; } = Enum.GetNames<NiveauAdministration>();

    /// <summary>Une case par accréditation individuelle (ni Aucune ni Toutes).</summary>
    public IReadOnlyList<ChoixAccreditation> CasesAccreditations { get; } = CompteMapper.VersListe(Accreditations.Toutes)
        .Select(nom => new ChoixAccreditation(nom) { Coche = nom == nameof(Accreditations.Planification) })
        .ToList();

    /// <summary>Compte choisi ; null quand le formulaire prépare un nouveau compte.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CompteSelectionne))]
    [NotifyCanExecuteChangedFor(nameof(ModifierCommand), nameof(ReinitialiserMotDePasseCommand),
        nameof(ActiverCommand), nameof(DesactiverCommand), nameof(DeverrouillerCommand))]
    private CompteUtilisateurDto? _selectedCompte;

    // Formulaire du compte
    [ObservableProperty] private string _identifiant = string.Empty;
    [ObservableProperty] private string _nomAffiche = string.Empty;
    [ObservableProperty] private string? _grade;
    [ObservableProperty] private Guid? _posteEmploiId;
    /// <summary>
    /// Same default as OnSelectedCompteChanged uses for a null selection, so a fresh form and a
    /// cleared form match.
    /// </summary>
    [ObservableProperty] private string _niveau = nameof(NiveauAdministration.Aucun);

    // Grade personnalisé
    [ObservableProperty] private string _nouveauGradeCode = string.Empty;
    [ObservableProperty] private string _nouveauGradeLibelle = string.Empty;

    /// <summary>
    /// Mot de passe provisoire du dernier compte créé ou réinitialisé : affiché une seule fois,
    /// effacé à l'action suivante ; il n'est conservé nulle part ailleurs.
    /// </summary>
    [ObservableProperty] private string _motDePasseProvisoire = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ValiderInscriptionCommand), nameof(RejeterInscriptionCommand))]
    private InscriptionDto? _selectedInscription;

    /// <summary>Intitulé de poste retenu à la validation ; vide, l'intitulé proposé est gardé.</summary>
    [ObservableProperty] private string _intituleAjuste = string.Empty;

    /// <summary>État de la lecture des inscriptions, qui dépend du dépôt en ligne.</summary>
    [ObservableProperty] private string _messageInscriptions = string.Empty;

    public bool CompteSelectionne => SelectedCompte is not null;
    public bool InscriptionSelectionnee => SelectedInscription is not null;

    /// <summary>
    /// Posts are sorted by code, ignoring case. RechargerComptesAsync(null) matches no Guid, so it
    /// leaves nothing selected and the form in new-account state. Registrations load after the busy
    /// block and catch their own errors, so an unreachable online store does not affect the local
    /// lists.
    /// </summary>
    public async Task InitializeAsync()
    {
        await RunBusyAsync(async () =>
        {
            Postes.Clear();
            foreach (var p in (await postes.ListAsync()).OrderBy(p => p.Code, StringComparer.OrdinalIgnoreCase))
                Postes.Add(p);
            await ChargerGradesAsync();
            await RechargerComptesAsync(null);
        });
        await ChargerInscriptionsAsync();
    }

    /// <summary>
    /// With no account, every field is emptied, the level goes back to Aucun and only Planification
    /// stays checked. Otherwise each box is checked when the account's accreditation names contain
    /// it.
    /// </summary>
    partial void OnSelectedCompteChanged(CompteUtilisateurDto? value)
    {
        Identifiant = value?.Identifiant ?? string.Empty;
        NomAffiche = value?.NomAffiche ?? string.Empty;
        Grade = value?.Grade;
        PosteEmploiId = value?.PosteEmploiId;
        Niveau = value?.NiveauAdministration ?? nameof(NiveauAdministration.Aucun);
        foreach (var choix in CasesAccreditations)
            choix.Coche = value is null
                ? choix.Nom == nameof(Accreditations.Planification)
                : value.Accreditations.Contains(choix.Nom);
    }

    /// <summary>
    /// The proposed title is copied in, so validating without editing keeps it.
    /// </summary>
    partial void OnSelectedInscriptionChanged(InscriptionDto? value)
        => IntituleAjuste = value?.PosteIntitule ?? string.Empty;

    /// <summary>Vide le formulaire pour saisir un nouveau compte.</summary>
    [RelayCommand]
    private void Nouveau()
    {
        // Setting null triggers OnSelectedCompteChanged, which resets every form field and
        // checkbox.
        SelectedCompte = null;
        Message = MotDePasseProvisoire = string.Empty;
    }

    /// <summary>Crée le compte avec un mot de passe provisoire, à changer à la première connexion.</summary>
    [RelayCommand]
    private Task CreerAsync() => ExecuterAsync(async () =>
    {
        // The missing post is reported through Message and nothing is sent; ExecuterAsync has
        // already cleared the previous message.
        if (PosteEmploiId is not { } posteId)
        { Message = "Choisissez le poste du compte."; return; }

        // The provisional password exists only in this local, the request and
        // MotDePasseProvisoire.
        var provisoire = RegleCompte.GenererMotDePasseProvisoire();
        var cree = await comptes.CreerAsync(new CreerCompteRequest
        {
            Identifiant = Identifiant,
            MotDePasse = provisoire,
            PosteEmploiId = posteId,
            NomAffiche = NomAffiche,
            Grade = Grade ?? string.Empty,
            NiveauAdministration = Niveau,
            Accreditations = AccreditationsCochees()
        });
        // The created account is reselected after the reload, and its password is shown once the
        // form has been refilled from it.
        await RechargerComptesAsync(cree.Id);
        AfficherProvisoire(cree, provisoire);
    });

    [RelayCommand(CanExecute = nameof(CompteSelectionne))]
    private Task ModifierAsync() => ExecuterAsync(async () =>
    {
        if (SelectedCompte is null) return;
        if (PosteEmploiId is not { } posteId)
        { Message = "Choisissez le poste du compte."; return; }

        // The identifier is not part of the update, so editing Identifiant has no effect on an
        // existing account.
        var modifie = await comptes.ModifierAsync(SelectedCompte.Id, new ModifierCompteRequest
        {
            PosteEmploiId = posteId,
            NiveauAdministration = Niveau,
            NomAffiche = NomAffiche,
            Grade = Grade ?? string.Empty,
            Accreditations = AccreditationsCochees()
        });
        // Reselecting by id refreshes the form with the values the service returned in the list.
        await RechargerComptesAsync(modifie.Id);
        Message = "Compte modifié.";
    });

    [RelayCommand(CanExecute = nameof(CompteSelectionne))]
    private Task ReinitialiserMotDePasseAsync() => ExecuterAsync(async () =>
    {
        if (SelectedCompte is null) return;
        var provisoire = RegleCompte.GenererMotDePasseProvisoire();
        var compte = await comptes.ReinitialiserMotDePasseAsync(SelectedCompte.Id, provisoire);
        await RechargerComptesAsync(compte.Id);
        AfficherProvisoire(compte, provisoire);
    });

    [RelayCommand(CanExecute = nameof(CompteSelectionne))]
    private Task ActiverAsync() => DefinirActifAsync(true, "Compte activé.");

    [RelayCommand(CanExecute = nameof(CompteSelectionne))]
    private Task DesactiverAsync() => DefinirActifAsync(false, "Compte désactivé.");

    [RelayCommand(CanExecute = nameof(CompteSelectionne))]
    private Task DeverrouillerAsync() => ExecuterAsync(async () =>
    {
        if (SelectedCompte is null) return;
        var compte = await comptes.DeverrouillerAsync(SelectedCompte.Id);
        await RechargerComptesAsync(compte.Id);
        Message = "Compte déverrouillé.";
    });

    /// <summary>Ajoute un grade hors nomenclature et le retient dans le formulaire.</summary>
    [RelayCommand]
    private Task AjouterGradeAsync() => ExecuterAsync(async () =>
    {
        var ajoute = await grades.AjouterPersonnaliseAsync(NouveauGradeCode, NouveauGradeLibelle);
        // Grades are reloaded before Grade is set, so the new code is already among the choices.
        await ChargerGradesAsync();
        Grade = ajoute.Code;
        NouveauGradeCode = NouveauGradeLibelle = string.Empty;
        Message = $"Grade « {ajoute.Affichage} » ajouté.";
    });

    /// <summary>
    /// This goes through ChargerInscriptionsAsync rather than ExecuterAsync. A refresh therefore
    /// leaves the message and the provisional password as they are, and shows a read failure in
    /// MessageInscriptions.
    /// </summary>
    [RelayCommand]
    private Task ActualiserInscriptionsAsync() => ChargerInscriptionsAsync();

    [RelayCommand(CanExecute = nameof(InscriptionSelectionnee))]
    private Task ValiderInscriptionAsync() => ExecuterAsync(async () =>
    {
        if (SelectedInscription is null) return;
        // The name is captured before the call and the reload, so the final message does not
        // depend on the selection afterwards.
        var nom = SelectedInscription.NomAffiche;
        await inscriptions.ValiderAsync(SelectedInscription.UtilisateurId, IntituleAjuste);
        // Unlike ChargerInscriptionsAsync, a read error here is not caught locally and propagates
        // out of the action to RunBusyAsync.
        await RechargerInscriptionsAsync();
        Message = $"Inscription de {nom} validée.";
    });

    [RelayCommand(CanExecute = nameof(InscriptionSelectionnee))]
    private Task RejeterInscriptionAsync() => ExecuterAsync(async () =>
    {
        if (SelectedInscription is null) return;
        var nom = SelectedInscription.NomAffiche;
        await inscriptions.RejeterAsync(SelectedInscription.UtilisateurId);
        await RechargerInscriptionsAsync();
        Message = $"Inscription de {nom} rejetée.";
    });

    /// <summary>
    /// Shared by Activer and Desactiver; only the flag sent and the message shown differ.
    /// </summary>
    private Task DefinirActifAsync(bool actif, string message) => ExecuterAsync(async () =>
    {
        if (SelectedCompte is null) return;
        var compte = await comptes.DefinirActifAsync(SelectedCompte.Id, actif);
        await RechargerComptesAsync(compte.Id);
        Message = message;
    });

    /// <summary>Toute nouvelle action efface le mot de passe provisoire encore affiché.</summary>
    private Task ExecuterAsync(Func<Task> action) => RunBusyAsync(() =>
    {
        // The clearing happens before the action runs, so even a failing or refused action hides
        // the previous password.
        Message = MotDePasseProvisoire = string.Empty;
        return action();
    });

    private void AfficherProvisoire(CompteUtilisateurDto compte, string provisoire)
    {
        MotDePasseProvisoire = provisoire;
        Message = $"Mot de passe provisoire de {compte.Identifiant} : communiquez-le à l'intéressé, "
                  + "il ne sera plus affiché. Il devra le changer à sa première connexion.";
    }

    /// <summary>
    /// Returns the names of the checked boxes; with only Planification checked, it gives
    /// ["Planification"].
    /// </summary>
    private List<string> AccreditationsCochees()
        => CasesAccreditations.Where(a => a.Coche).Select(a => a.Nom).ToList();

    private async Task ChargerGradesAsync()
    {
        Grades.Clear();
        foreach (var g in await grades.ListerAsync()) Grades.Add(g);
    }

    /// <summary>Relit les comptes du périmètre et reprend le compte <paramref name="selection"/>.</summary>
    private async Task RechargerComptesAsync(Guid? selection)
    {
        // The list is fetched before Clear, so the visible list is not emptied while the call is
        // awaited.
        var liste = await comptes.ListAsync();
        Comptes.Clear();
        foreach (var c in liste) Comptes.Add(c);
        // An id that is absent from the new list, or null, yields no selection, which resets the
        // form.
        SelectedCompte = Comptes.FirstOrDefault(c => c.Id == selection);
    }

    /// <summary>
    /// Les inscriptions viennent du dépôt en ligne : un échec de lecture est affiché sans empêcher
    /// la gestion des comptes locaux.
    /// </summary>
    private async Task ChargerInscriptionsAsync()
    {
        try
        {
            await RechargerInscriptionsAsync();
            MessageInscriptions = string.Empty;
        }
        catch (Exception ex)
        {
            // Only the message is set here; the previously loaded list is left as it was.
            MessageInscriptions = "Impossible de charger les inscriptions en attente : " + ex.Message;
        }
    }

    private async Task RechargerInscriptionsAsync()
    {
        var liste = await inscriptions.ListerEnAttenteAsync();
        Inscriptions.Clear();
        foreach (var i in liste) Inscriptions.Add(i);
    }

    /// <summary>Case à cocher d'une accréditation dans le formulaire du compte.</summary>
    public sealed partial class ChoixAccreditation(string nom) : ObservableObject
    {
        public string Nom { get; } = nom;

        [ObservableProperty] private bool _coche;
    }
}
