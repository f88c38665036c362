/*
 * View model for the planner screen. InitializeAsync loads the local settings, then fills Lignes
 * from the line service. The add, edit and evaluate commands each build an editor view model from
 * the service provider and open it in a modal window; after a save or delete they reload the whole
 * list. The preview, print and export commands build the chosen document from the lines currently
 * in Lignes. InitializeAsync must run first, because Document and the export file name read
 * Parametres with a null-forgiving operator.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using LanbeLia.Application.Mapping;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Organization;
using LanbeLia.Contracts.Planning;
using LanbeLia.Desktop.Services.Printing;
using LanbeLia.Desktop.Views;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Models;

namespace LanbeLia.Desktop.ViewModels;

/// <summary>
/// Planificateur : lignes d'activité du plan annuel, ajout, modification, suppression et
/// évaluation d'une ligne, puis impression, aperçu et exports (PDF, XPS) des documents officiels.
/// Les règles restent dans le service des lignes et dans le Domain ; les éditeurs s'ouvrent en
/// fenêtres modales.
/// </summary>
public partial class MainViewModel(
    ILigneActiviteService lignes,
    IParametresLocauxService parametres,
    IMilitaryDocumentPrinter imprimante,
    IServiceProvider services) : Suite.DialogueViewModel
{
    /// <summary>
    /// Documents are built from this collection, converted back to entities, so the output shows
    /// the lines as last loaded, not a fresh read from the service.
    /// </summary>
    public ObservableCollection<LigneActivitePlanifieeDto> Lignes { get; } = [];
    public IReadOnlyList<TypeDocumentEdition> TypesDocument { get; } = Enum.GetValues<TypeDocumentEdition>();
    public IReadOnlyList<FormatPapier> Formats { get; } = Enum.GetValues<FormatPapier>();

    /// <summary>
    /// Changing the selection re-evaluates CanExecute for edit, delete and evaluate, so those three
    /// commands stay disabled while nothing is selected.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ModifierCommand), nameof(SupprimerCommand), nameof(EvaluerCommand))]
    private LigneActivitePlanifieeDto? _ligneSelectionnee;

    /// <summary>Paramètres du poste : structure, année de planification, lieu et préfixe de l'en-tête.</summary>
    [ObservableProperty] private ParametresLocauxDto? _parametres;

    // Choix du document à éditer.
    [ObservableProperty] private TypeDocumentEdition _typeDocument = TypeDocumentEdition.Chronogramme;
    /// <summary>
    /// The defaults are A4, landscape and the period label "Annuel", which is passed to
    /// BuildDocument as the period label.
    /// </summary>
    [ObservableProperty] private FormatPapier _format = FormatPapier.A4;
    [ObservableProperty] private bool _paysage = true;
    [ObservableProperty] private string _periodeLibelle = "Annuel";

    /// <summary>Aperçu du document choisi, tel qu'il sera imprimé.</summary>
    [ObservableProperty] private FixedDocument? _apercu;

    public async Task InitializeAsync()
    {
        // A failure here propagates: FenetreService then opens no window.
        Parametres = await parametres.GetAsync();
        await ChargerLignesAsync();
    }

    private async Task ChargerLignesAsync()
    {
        // Clearing and refilling keeps the same collection instance, so the view's binding stays
        // attached.
        Lignes.Clear();
        foreach (var ligne in await lignes.ListAsync())
        {
            Lignes.Add(ligne);
        }
    }

    private bool ALigne() => LigneSelectionnee is not null;

    [RelayCommand]
    private Task AjouterAsync() => EditerAsync(null, "Activité ajoutée.");

    [RelayCommand(CanExecute = nameof(ALigne))]
    private Task ModifierAsync() => EditerAsync(LigneSelectionnee, "Activité modifiée.");

    /// <summary>Ouvre l'éditeur sur une nouvelle ligne (null) ou sur <paramref name="ligne"/>.</summary>
    private Task EditerAsync(LigneActivitePlanifieeDto? ligne, string message) => RunBusyAsync(async () =>
    {
        // A fresh editor is created on each opening, with its constructor services resolved from
        // the provider, so no state carries over between openings.
        var editeur = ActivatorUtilities.CreateInstance<ActiviteEditorViewModel>(services);
        await editeur.InitializeAsync(ligne);
        // The list is reloaded and the message set only when the window reports a save; a cancel
        // leaves the list and message untouched.
        if (Afficher<ActiviteEditorWindow>(editeur))
        {
            await ChargerLignesAsync();
            Message = message;
        }
    });

    [RelayCommand(CanExecute = nameof(ALigne))]
    private Task SupprimerAsync() => RunBusyAsync(async () =>
    {
        var ligne = LigneSelectionnee!;
        // Any answer other than Yes returns before anything is deleted.
        if (MessageBox.Show($"Supprimer l'activité « {ligne.CodeHierarchique} {ligne.TacheDetail} » ?",
                "Planificateur", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }

        await lignes.DeleteAsync(ligne.Id);
        await ChargerLignesAsync();
        Message = "Activité supprimée.";
    });

    [RelayCommand(CanExecute = nameof(ALigne))]
    private Task EvaluerAsync() => RunBusyAsync(async () =>
    {
        var editeur = ActivatorUtilities.CreateInstance<EvaluationEditorViewModel>(services);
        // Charger fills the evaluation fields before the window binds to them.
        editeur.Charger(LigneSelectionnee!);
        if (Afficher<EvaluationEditorWindow>(editeur))
        {
            await ChargerLignesAsync();
            Message = "Évaluation enregistrée.";
        }
    });

    [RelayCommand]
    private Task ApercevoirAsync() => RunBusyAsync(() =>
    {
        // Preview and printing are synchronous; returning a completed task lets them still run
        // under RunBusyAsync.
        Apercu = imprimante.CreateFixedDocument(Document(), Format, Paysage);
        return Task.CompletedTask;
    });

    [RelayCommand]
    private Task ImprimerAsync() => RunBusyAsync(() =>
    {
        imprimante.Print(Document(), Format, Paysage);
        return Task.CompletedTask;
    });

    [RelayCommand]
    private Task ExporterPdfAsync() => Exporter("PDF (*.pdf)|*.pdf", ".pdf", imprimante.ExportPdf);

    [RelayCommand]
    private Task ExporterXpsAsync() => Exporter("XPS (*.xps)|*.xps", ".xps", imprimante.ExportXps);

    /// <summary>
    /// Shared by the PDF and XPS exports; the delegate receives the document, paper format,
    /// orientation and chosen path.
    /// </summary>
    private Task Exporter(string filtre, string extension, Action<DocumentEdition, FormatPapier, bool, string> exporter)
        => RunBusyAsync(() =>
        {
            // The suggested name joins the document type, the planning year and the extension, for
            // example Chronogramme-<year>.pdf.
            var dialogue = new Microsoft.Win32.SaveFileDialog
            {
                Filter = filtre,
                DefaultExt = extension,
                FileName = $"{TypeDocument}-{Parametres!.AnneePlanification}{extension}"
            };
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog exports nothing
            // and leaves Message unchanged.
            if (dialogue.ShowDialog() == true)
            {
                exporter(Document(), Format, Paysage, dialogue.FileName);
                Message = $"Document exporté : {dialogue.FileName}";
            }

            return Task.CompletedTask;
        });

    /// <summary>Document choisi, composé des lignes affichées converties par le mapper de l'Application.</summary>
    private DocumentEdition Document() => imprimante.BuildDocument(
        TypeDocument,
        Parametres!.AnneePlanification,
        Parametres,
        Lignes.Select(LigneActiviteMapper.ToEntity),
        PeriodeLibelle);

    /// <summary>Ouvre un éditeur en fenêtre modale sur la fenêtre du Planificateur ; vrai s'il a enregistré.</summary>
    private static bool Afficher<TWindow>(object viewModel) where TWindow : Window, new()
    {
        // The owner is the first open MainWindow; when there is none, FirstOrDefault gives null
        // and the dialog opens without an owner.
        var fenetre = new TWindow
        {
            DataContext = viewModel,
            Owner = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault()
        };
        // Only a true dialog result counts as a save; a false or null result is treated as a
        // cancel.
        return fenetre.ShowDialog() == true;
    }
}
