using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Organigramme;
using LanbeLia.Domain.Enums;

namespace LanbeLia.Desktop.ViewModels;

/// <summary>
/// Éditeur de l'organigramme : le fichier .COG sur le canevas (cartes déplaçables, zoom,
/// ajustement), l'édition des structures et des postes, la validation, la disposition
/// automatique, l'enregistrement, l'import dans la base, les propositions et la publication
/// du référentiel des structures. Les règles restent celles des services.
/// </summary>
public partial class OrganigrammeEditorViewModel(
    IOrganigrammeService organigramme,
    IOrganigrammeImportService import,
    IPropositionsOrganigrammeService propositions) : Suite.DialogueViewModel
{
    private const double ZoomMin = 0.2;
    private const double ZoomMax = 3;

    /// <summary>Marge laissée autour des cartes, sur le canevas comme à l'ajustement.</summary>
    private const double Marge = 24;

    /// <summary>Document chargé : titre et version sont repris tels quels, les nœuds viennent des cartes.</summary>
    private OrganigrammeFichierDto _document = new();

    public ObservableCollection<NoeudOrganigrammeViewModel> Noeuds { get; } = [];
    public ObservableCollection<ErreurOrganigrammeDto> Erreurs { get; } = [];
    public ObservableCollection<PropositionOrganigrammeDto> PropositionsEnAttente { get; } = [];
    public IReadOnlyList<string> TypesStructure { get; } = Enum.GetNames<TypeStructure>();

    [ObservableProperty] private NoeudOrganigrammeViewModel? _selection;
    [ObservableProperty] private bool _estModifie;
    [ObservableProperty] private double _zoom = 1;

    [ObservableProperty] private PosteFichierDto? _posteSelectionne;
    [ObservableProperty] private string _codePoste = string.Empty;
    [ObservableProperty] private string _intitulePoste = string.Empty;
    [ObservableProperty] private bool _posteEstChef;
    [ObservableProperty] private bool _posteEstActif;

    [ObservableProperty] private PropositionOrganigrammeDto? _propositionSelectionnee;
    [ObservableProperty] private string _intituleAjuste = string.Empty;

    public string CheminFichier => organigramme.CheminParDefaut;

    /// <summary>Le canevas s'étend jusqu'à la carte la plus à droite et la plus basse.</summary>
    public double LargeurCanevas => Noeuds.Count == 0 ? 0 : Noeuds.Max(n => n.X + NoeudOrganigrammeViewModel.Largeur) + Marge;
    public double HauteurCanevas => Noeuds.Count == 0 ? 0 : Noeuds.Max(n => n.Y + n.Hauteur) + Marge;

    /// <summary>Charge le fichier s'il existe, sinon l'organigramme exporté de la base.</summary>
    public async Task InitializeAsync()
    {
        Afficher(File.Exists(organigramme.CheminParDefaut)
            ? await organigramme.ChargerAsync(organigramme.CheminParDefaut)
            : await organigramme.ExporterDepuisBaseAsync());
    }

    // ---------------- sélection, déplacement, zoom ----------------

    public void Selectionner(NoeudOrganigrammeViewModel noeud) => Selection = noeud;

    partial void OnSelectionChanged(NoeudOrganigrammeViewModel? oldValue, NoeudOrganigrammeViewModel? newValue)
    {
        if (oldValue is not null) oldValue.EstSelectionne = false;
        if (newValue is not null) newValue.EstSelectionne = true;
        PosteSelectionne = null;
    }

    public void ZoomerDe(double pas) => Zoom = Math.Clamp(Math.Round(Zoom + pas, 2), ZoomMin, ZoomMax);

    /// <summary>Choisit le zoom qui fait tenir toutes les cartes dans la zone visible.</summary>
    public void AjusterA(double largeur, double hauteur)
    {
        if (Noeuds.Count == 0 || largeur <= 0 || hauteur <= 0) return;
        Zoom = Math.Clamp(Math.Min(largeur / LargeurCanevas, hauteur / HauteurCanevas), ZoomMin, ZoomMax);
    }

    // ---------------- ajout et édition ----------------

    [RelayCommand]
    private void AjouterPosteSurCarte(NoeudOrganigrammeViewModel noeud)
    {
        PosteFichierDto poste = new()
        {
            Id = Guid.NewGuid(),
            Code = $"{noeud.Sigle}-P{noeud.Postes.Count + 1}",
            Intitule = "Nouveau poste",
        };
        noeud.AjouterPoste(poste);
        Selection = noeud;
        PosteSelectionne = poste;
        Message = "Poste ajouté : complétez son code et son intitulé.";
    }

    [RelayCommand]
    private void AjouterSousStructureSurCarte(NoeudOrganigrammeViewModel parent)
    {
        var enfants = Noeuds.Where(n => n.ParentId == parent.Id).ToList();
        // Placed under its parent, after its siblings; "Disposition" tidies the chart afterwards.
        NoeudOrganigrammeViewModel noeud = new(new NoeudFichierDto
        {
            Id = Guid.NewGuid(),
            Sigle = $"{parent.Sigle}-{enfants.Count + 1}",
            Libelle = "Nouvelle structure",
            Type = nameof(TypeStructure.Bureau),
            ParentId = parent.Id,
            Ordre = enfants.Count == 0 ? 0 : enfants.Max(n => n.Ordre) + 1,
            X = parent.X,
            Y = parent.Y + parent.Hauteur + 64,
        }, NoeudModifie);
        Noeuds.Add(noeud);
        Selection = noeud;
        NoeudModifie();
        Message = "Sous-structure ajoutée : complétez son sigle, son libellé et son type.";
    }

    partial void OnPosteSelectionneChanged(PosteFichierDto? value)
    {
        CodePoste = value?.Code ?? string.Empty;
        IntitulePoste = value?.Intitule ?? string.Empty;
        PosteEstChef = value?.EstChefStructure ?? false;
        PosteEstActif = value?.EstActif ?? false;
    }

    [RelayCommand]
    private void ModifierPoste()
    {
        if (Selection is null || PosteSelectionne is null) return;
        var modifie = PosteSelectionne with
        {
            Code = CodePoste,
            Intitule = IntitulePoste,
            EstChefStructure = PosteEstChef,
            EstActif = PosteEstActif,
        };
        Selection.RemplacerPoste(PosteSelectionne, modifie);
        PosteSelectionne = modifie;
    }

    // ---------------- validation, disposition, enregistrement ----------------

    [RelayCommand]
    private void Valider()
    {
        AfficherErreurs(organigramme.Valider(DocumentCourant()));
        Message = Erreurs.Count == 0 ? "Organigramme valide." : $"{Erreurs.Count} erreur(s) à corriger.";
    }

    [RelayCommand]
    private Task CalculerDispositionAsync() => RunBusyAsync(() =>
    {
        // A cycle makes the layout throw; RunBusyAsync shows its message and the chart stays as it was.
        Afficher(organigramme.CalculerDisposition(DocumentCourant()));
        EstModifie = true;
        Message = "Disposition recalculée.";
        return Task.CompletedTask;
    });

    [RelayCommand]
    private Task EnregistrerAsync() => RunBusyAsync(async () =>
    {
        await organigramme.EnregistrerAsync(organigramme.CheminParDefaut, DocumentCourant());
        EstModifie = false;
        Message = "Organigramme enregistré.";
    });

    /// <summary>
    /// Enregistre pendant la fermeture de la fenêtre ; vrai si la fenêtre peut se fermer, faux si
    /// l'enregistrement a échoué (le message dit pourquoi).
    /// </summary>
    public bool EnregistrerAvantFermeture()
    {
        var document = DocumentCourant();
        try
        {
            // Closing cannot await: the save runs on the thread pool so that waiting for it here
            // does not block its continuations on the UI thread.
            Task.Run(() => organigramme.EnregistrerAsync(organigramme.CheminParDefaut, document)).GetAwaiter().GetResult();
            EstModifie = false;
            return true;
        }
        catch (Exception ex)
        {
            Message = ex.Message;
            return false;
        }
    }

    // ---------------- import dans la base ----------------

    [RelayCommand]
    private Task SimulerImportAsync() => RunBusyAsync(async () =>
    {
        var rapport = await import.SimulerAsync(DocumentCourant());
        AfficherErreurs(rapport.Erreurs);
        Message = "Simulation : " + rapport.Resume;
    });

    [RelayCommand]
    private Task ImporterAsync() => RunBusyAsync(async () =>
    {
        var rapport = await import.ImporterAsync(DocumentCourant());
        AfficherErreurs(rapport.Erreurs);
        Message = (rapport.EstApplique ? "Import appliqué. " : string.Empty) + rapport.Resume;
    });

    // ---------------- propositions et référentiel ----------------

    [RelayCommand]
    private Task ChargerPropositionsAsync() => RunBusyAsync(async () =>
    {
        PropositionsEnAttente.Clear();
        foreach (var p in await propositions.ListerEnAttenteAsync()) PropositionsEnAttente.Add(p);
        Message = $"{PropositionsEnAttente.Count} proposition(s) en attente.";
    });

    [RelayCommand]
    private Task ValiderPropositionAsync() => RunBusyAsync(async () =>
    {
        if (PropositionSelectionnee is not { } p) return;
        // An empty adjusted title keeps the one proposed.
        await propositions.ValiderAsync(p.Id, string.IsNullOrWhiteSpace(IntituleAjuste) ? null : IntituleAjuste.Trim());
        PropositionsEnAttente.Remove(p);
        IntituleAjuste = string.Empty;
        Message = $"Proposition « {p.Intitule} » validée.";
    });

    [RelayCommand]
    private Task RejeterPropositionAsync() => RunBusyAsync(async () =>
    {
        if (PropositionSelectionnee is not { } p) return;
        await propositions.RejeterAsync(p.Id);
        PropositionsEnAttente.Remove(p);
        Message = $"Proposition « {p.Intitule} » rejetée.";
    });

    [RelayCommand]
    private Task SuperposerValideesAsync() => RunBusyAsync(async () =>
    {
        var validees = await propositions.ListerValideesAsync();
        var avant = DocumentCourant();
        var apres = propositions.Superposer(avant, validees);
        Afficher(apres);
        // The chart counts as modified only when the overlay added a structure or a post.
        if (apres.Noeuds.Count != avant.Noeuds.Count
            || apres.Noeuds.Sum(n => n.Postes.Count) != avant.Noeuds.Sum(n => n.Postes.Count))
            EstModifie = true;
        Message = $"{validees.Count} proposition(s) validée(s) superposée(s) à l'organigramme.";
    });

    [RelayCommand]
    private Task PublierReferentielAsync() => RunBusyAsync(async () =>
    {
        await propositions.PublierReferentielStructuresAsync();
        Message = "Référentiel des structures publié.";
    });

    // ---------------- outils ----------------

    private OrganigrammeFichierDto DocumentCourant()
        => _document with { Noeuds = Noeuds.Select(n => n.VersDto()).ToList() };

    /// <summary>Remplace les cartes par celles du document, en gardant la carte sélectionnée.</summary>
    private void Afficher(OrganigrammeFichierDto document)
    {
        var selection = Selection?.Id;
        _document = document;
        Selection = null;
        Noeuds.Clear();
        foreach (var n in document.Noeuds) Noeuds.Add(new NoeudOrganigrammeViewModel(n, NoeudModifie));
        Selection = Noeuds.FirstOrDefault(n => n.Id == selection);
        NotifierEtendue();
    }

    private void AfficherErreurs(IEnumerable<ErreurOrganigrammeDto> erreurs)
    {
        Erreurs.Clear();
        foreach (var e in erreurs) Erreurs.Add(e);
    }

    private void NoeudModifie()
    {
        EstModifie = true;
        NotifierEtendue();
    }

    private void NotifierEtendue()
    {
        OnPropertyChanged(nameof(LargeurCanevas));
        OnPropertyChanged(nameof(HauteurCanevas));
    }
}
