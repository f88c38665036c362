/*
 * Fills the grade and structure lists for the form, then on submit creates the account remotely
 * and files a request for the new post. InitializeAsync must run before the window is shown, as
 * DemarrageSuite does. Submission runs through RunBusyAsync, so a second click while it runs is
 * ignored and any exception becomes Message. It checks the form, derives secrets from the
 * password, and opens a minimal local session. It then connects to the remote store, creating the
 * account if needed, publishes a directory entry and submits a pending "Poste" proposal. Once the
 * session is opened, the finally block always closes it, whatever the outcome.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Organigramme;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Referentiels;
using LanbeLia.Domain.Securite;

namespace LanbeLia.Desktop.ViewModels.Comptes;

/// <summary>
/// Demande de compte : l'instance choisit sa branche dans le référentiel
/// publié sur le dépôt, crée son compte et soumet une proposition de son poste.
/// </summary>
public partial class DemandeCompteViewModel(
    IPropositionsOrganigrammeDistant propositions,
    IAnnuaireDistant annuaire,
    IConnexionDistante connexion,
    LanbeLia.Application.Messagerie.Crypto.ICoffreCles coffre,
    IIdentiteMessagerie identite,
    ISessionUtilisateur session,
    IGradeService grades,
    TimeProvider horloge) : Suite.DialogueViewModel
{
    /// <summary>
    /// The setters are write-only from outside, so the view can push passwords in but nothing can
    /// bind them back out.
    /// </summary>
    public string MotDePasse { private get; set; } = string.Empty;
    public string Confirmation { private get; set; } = string.Empty;

    public ObservableCollection<StructureReferentielDto> Structures { get; } = [];
    public ObservableCollection<LanbeLia.Contracts.Comptes.GradeDto> Grades { get; } = [];

    [ObservableProperty] private string _identifiant = string.Empty;
    [ObservableProperty] private string _nomAffiche = string.Empty;
    [ObservableProperty] private string _grade = "LCL";
    [ObservableProperty] private StructureReferentielDto? _selectedStructure;
    [ObservableProperty] private string _intitulePoste = string.Empty;

    public async Task InitializeAsync()
    {
        Grades.Clear();
        foreach (var g in await grades.ListerAsync()) Grades.Add(g);
        // Prefers the "LCL" code when the list has it, otherwise the first grade listed, and falls
        // back to "LCL" when the list is empty.
        Grade = Grades.FirstOrDefault(g => g.Code == "LCL")?.Code ?? Grades.FirstOrDefault()?.Code ?? "LCL";

        Structures.Clear();
        // A loading failure does not throw: Structures stays empty and the message is shown, so
        // submitting then stops at the structure check.
        try
        {
            foreach (var s in (await propositions.LireStructuresAsync())
                     .OrderBy(s => s.Sigle, StringComparer.OrdinalIgnoreCase))
                Structures.Add(s);
        }
        catch (Exception ex)
        {
            Message = "Impossible de charger les structures en ligne : " + ex.Message
                      + " Un administrateur doit d'abord publier le référentiel.";
        }
    }

    [RelayCommand]
    private Task SoumettreAsync() => RunBusyAsync(async () =>
    {
        // Each failed check sets Message and returns without setting DialogResult, so the dialog
        // stays open for correction.
        if (string.IsNullOrWhiteSpace(Identifiant) || MotDePasse.Length == 0)
        { Message = "Identifiant et mot de passe obligatoires."; return; }
        if (MotDePasse != Confirmation)
        { Message = "Les deux mots de passe ne sont pas identiques."; return; }
        if (SelectedStructure is null || string.IsNullOrWhiteSpace(IntitulePoste))
        { Message = "Choisissez votre structure et indiquez l'intitulé de votre poste."; return; }
        // The limit counts the text after Trim, so 118 characters with surrounding spaces still
        // passes.
        if (IntitulePoste.Trim().Length > 120)
        { Message = "Intitulé trop long (120 caractères maximum)."; return; }

        string identifiant;
        // Later steps use the normalized identifier, not the raw input.
        try { identifiant = RegleCompte.NormaliserIdentifiant(Identifiant); }
        catch (DomainException ex) { Message = ex.Message; return; }

        if (identifiant == "compte.defaut@exemple.example")
        { Message = "Ce compte existe déjà : connectez-vous directement."; return; }

        // Accepts either a label or a code, custom grades included; an unresolved grade throws and
        // RunBusyAsync shows the message.
        var grade = await grades.NormaliserOuRejeterAsync(Grade);
        var compteId = Guid.NewGuid();
        // The remote password is this derived value, not the typed password.
        var secrets = coffre.Deriver(MotDePasse, identifiant, identite.ContexteDerivation);

        // Session locale juste assez pour interroger le dépôt.
        session.Ouvrir(SelectedStructure.Id, compteId, identifiant, NiveauAdministration.Aucun, Accreditations.Aucune);
        try
        {
            // With creerSiAbsent true, the first connection creates the remote account.
            await connexion.ConnecterAsync(compteId, identifiant, secrets.MotDePasseDistant, creerSiAbsent: true);
            // If no user id exists after connecting, the exception reaches RunBusyAsync as a
            // message, and the finally block still closes the session.
            var uid = identite.UtilisateurIdCourant
                      ?? throw new InvalidOperationException("Connexion en ligne incomplète.");

            // The same posteId and timestamp go into both the directory entry and the proposal,
            // linking the two records.
            var posteId = Guid.NewGuid();
            var maintenant = horloge.GetUtcNow();
            await annuaire.PublierFicheAsync(new FicheAnnuaire(
                uid, compteId, NomAffiche.Trim(), grade, posteId, false,
                null, maintenant, "Aucun", 7), CancellationToken.None);
            await propositions.SoumettrePropositionAsync(new PropositionOrganigrammeDto
            {
                Id = Guid.NewGuid().ToString("N"),
                Type = "Poste",
                StructureParentId = SelectedStructure.Id,
                StructureParentSigle = SelectedStructure.Sigle,
                Intitule = IntitulePoste.Trim(),
                PosteId = posteId,
                AuteurId = uid,
                AuteurNom = NomAffiche.Trim(),
                Statut = "EnAttente",
                DateDemande = maintenant
            });

            Message = "Demande envoyée. Un administrateur de votre branche validera votre inscription.";
            // Dialogues.Attacher turns this into the window's DialogResult and closes it.
            // DemarrageSuite ignores the result and returns to the login screen.
            DialogResult = true;
        }
        finally
        {
            session.Fermer();
            // The passwords are cleared on every path past the session opening, including
            // failures.
            MotDePasse = Confirmation = string.Empty;
        }
    });
}
