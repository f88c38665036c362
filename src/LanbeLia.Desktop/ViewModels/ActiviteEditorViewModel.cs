using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Organization;
using LanbeLia.Contracts.Planning;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Planning;

namespace LanbeLia.Desktop.ViewModels;

/// <summary>
/// Fiche d'une ligne d'activité, en création ou en modification : les champs de
/// <see cref="CreateLigneActiviteRequest"/> / <see cref="UpdateLigneActiviteRequest"/>, la grille des
/// mois branchée sur les cibles trimestrielles. La validation et l'enrichissement par la
/// nomenclature restent dans le service ; son refus s'affiche dans la fiche, qui reste ouverte.
/// </summary>
public partial class ActiviteEditorViewModel(
    ILigneActiviteService lignes,
    INomenclatureService nomenclature,
    IStructureOrganisationnelleService structures) : Suite.DialogueViewModel
{
    /// <summary>Ligne modifiée ; null pour une création.</summary>
    private LigneActivitePlanifieeDto? _ligne;

    public string Titre => _ligne is null ? "Nouvelle activité" : "Modifier l'activité";

    /// <summary>Feuilles de planification de la nomenclature, auxquelles la ligne peut être rattachée.</summary>
    public ObservableCollection<ElementNomenclatureDto> Nomenclature { get; } = [];

    /// <summary>Structures actives, cochées comme acteurs de la ligne.</summary>
    public ObservableCollection<StructureCochee> Structures { get; } = [];

    /// <summary>Les douze cases de mois, de janvier à décembre.</summary>
    public IReadOnlyList<MoisCoche> Mois { get; } = Enum.GetValues<PeriodiciteMois>().Select(m => new MoisCoche(m)).ToList();

    [ObservableProperty] private ElementNomenclatureDto? _nomenclatureSelectionnee;
    [ObservableProperty] private string _codeHierarchique = string.Empty;
    [ObservableProperty] private string _categorieTitre = string.Empty;
    [ObservableProperty] private string _activite = string.Empty;
    [ObservableProperty] private string _tacheDetail = string.Empty;
    /// <summary>Acteurs en texte libre, retenus seulement quand aucune structure n'est cochée.</summary>
    [ObservableProperty] private string _structureResponsable = string.Empty;
    [ObservableProperty] private string _indicateurPerformance = string.Empty;
    [ObservableProperty] private string _uniteMesure = "Nombre";
    [ObservableProperty] private string _cibleReference = string.Empty;
    [ObservableProperty] private string _moyensVerification = "Compte-rendu";
    [ObservableProperty] private string _sourceFonds = "Programmation Budgétaire";
    [ObservableProperty][NotifyPropertyChangedFor(nameof(Incoherence))] private int _cibleT1;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(Incoherence))] private int _cibleT2;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(Incoherence))] private int _cibleT3;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(Incoherence))] private int _cibleT4;

    /// <summary>Avertissement du Domain quand les trimestres ne correspondent pas aux mois cochés.</summary>
    public string? Incoherence =>
        TrimestrePlanification.MessageIncoherence(MoisCoches(), CibleT1, CibleT2, CibleT3, CibleT4);

    /// <summary>Charge les listes de choix, puis la ligne à modifier (null : nouvelle ligne).</summary>
    public async Task InitializeAsync(LigneActivitePlanifieeDto? ligne)
    {
        _ligne = ligne;
        OnPropertyChanged(nameof(Titre));

        // Every level is read until one comes back empty; only planning leaves are offered.
        Nomenclature.Clear();
        for (var niveau = 1; ; niveau++)
        {
            var elements = await nomenclature.ListByNiveauAsync(niveau);
            if (elements.Count == 0)
            {
                break;
            }

            foreach (var element in elements.Where(e => e.EstFeuillePlanification))
            {
                Nomenclature.Add(element);
            }
        }

        Structures.Clear();
        foreach (var structure in (await structures.ListAsync()).Where(s => s.EstActive))
        {
            Structures.Add(new StructureCochee(structure) { EstCochee = ligne?.ResponsableIds.Contains(structure.Id) == true });
        }

        // A new line starts with the request's default months, all twelve.
        var mois = MoisPlanifiesCodec.Deserialize(ligne?.MoisPlanifies ?? MoisPlanifiesCodec.TousLesMois);
        foreach (var m in Mois)
        {
            m.EstCoche = mois.Contains(m.Mois);
        }

        if (ligne is null)
        {
            return;
        }

        NomenclatureSelectionnee = Nomenclature.FirstOrDefault(e => e.Id == ligne.NomenclatureId);
        CodeHierarchique = ligne.CodeHierarchique;
        CategorieTitre = ligne.CategorieTitre;
        Activite = ligne.Activite;
        TacheDetail = ligne.TacheDetail;
        StructureResponsable = ligne.StructureResponsable;
        IndicateurPerformance = ligne.IndicateurPerformance;
        UniteMesure = ligne.UniteMesure;
        CibleReference = ligne.CibleReference;
        MoyensVerification = ligne.MoyensVerification;
        SourceFonds = ligne.SourceFonds;
        CibleT1 = ligne.CibleT1;
        CibleT2 = ligne.CibleT2;
        CibleT3 = ligne.CibleT3;
        CibleT4 = ligne.CibleT4;
    }

    /// <summary>
    /// Branche les cases de mois sur les cibles trimestrielles ; appelé par la fenêtre quand la fiche
    /// lui est attachée, après le chargement, qui garde donc les cibles enregistrées.
    /// </summary>
    public void HookMoisEvents()
    {
        foreach (var mois in Mois)
        {
            mois.PropertyChanged -= SurMoisChange;
            mois.PropertyChanged += SurMoisChange;
        }
    }

    private void SurMoisChange(object? sender, PropertyChangedEventArgs e)
    {
        var (t1, t2, t3, t4) = TrimestrePlanification.DeriverCiblesDepuisMois(MoisCoches());
        // Only a quarter's presence follows the months: a quarter that gains its first month gets
        // the derived 1, one that loses its last gets 0, and a target typed for a quarter that
        // stays planned is kept.
        CibleT1 = Suivre(CibleT1, t1);
        CibleT2 = Suivre(CibleT2, t2);
        CibleT3 = Suivre(CibleT3, t3);
        CibleT4 = Suivre(CibleT4, t4);
        OnPropertyChanged(nameof(Incoherence));
    }

    private static int Suivre(int cible, int derivee) => (cible > 0) == (derivee > 0) ? cible : derivee;

    private List<PeriodiciteMois> MoisCoches() => Mois.Where(m => m.EstCoche).Select(m => m.Mois).ToList();

    [RelayCommand]
    private void RetirerNomenclature() => NomenclatureSelectionnee = null;

    [RelayCommand]
    private Task EnregistrerAsync() => RunBusyAsync(async () =>
    {
        var mois = MoisPlanifiesCodec.Serialize(MoisCoches());
        var acteurs = Structures.Where(s => s.EstCochee).Select(s => s.Structure.Id).ToList();
        if (_ligne is null)
        {
            await lignes.CreateAsync(new CreateLigneActiviteRequest
            {
                NomenclatureId = NomenclatureSelectionnee?.Id,
                CodeHierarchique = CodeHierarchique,
                CategorieTitre = CategorieTitre,
                Activite = Activite,
                TacheDetail = TacheDetail,
                StructureResponsable = StructureResponsable,
                IndicateurPerformance = IndicateurPerformance,
                UniteMesure = UniteMesure,
                CibleReference = CibleReference,
                MoyensVerification = MoyensVerification,
                SourceFonds = SourceFonds,
                MoisPlanifies = mois,
                CibleT1 = CibleT1,
                CibleT2 = CibleT2,
                CibleT3 = CibleT3,
                CibleT4 = CibleT4,
                ResponsableIds = acteurs
            });
        }
        else
        {
            // Results, status and comments are left null: the service keeps the stored ones.
            await lignes.UpdateAsync(_ligne.Id, new UpdateLigneActiviteRequest
            {
                NomenclatureId = NomenclatureSelectionnee?.Id,
                StructureProprietaireId = _ligne.StructureProprietaireId,
                CodeHierarchique = CodeHierarchique,
                CategorieTitre = CategorieTitre,
                Activite = Activite,
                TacheDetail = TacheDetail,
                StructureResponsable = StructureResponsable,
                IndicateurPerformance = IndicateurPerformance,
                UniteMesure = UniteMesure,
                CibleReference = CibleReference,
                MoyensVerification = MoyensVerification,
                SourceFonds = SourceFonds,
                MoisPlanifies = mois,
                CibleT1 = CibleT1,
                CibleT2 = CibleT2,
                CibleT3 = CibleT3,
                CibleT4 = CibleT4,
                ResponsableIds = acteurs
            });
        }

        DialogResult = true;
    });
}

/// <summary>Case d'un mois de la grille de planification.</summary>
public partial class MoisCoche(PeriodiciteMois mois) : ObservableObject
{
    public PeriodiciteMois Mois { get; } = mois;

    [ObservableProperty] private bool _estCoche;
}

/// <summary>Structure proposée comme acteur d'une ligne.</summary>
public partial class StructureCochee(StructureOrganisationnelleDto structure) : ObservableObject
{
    public StructureOrganisationnelleDto Structure { get; } = structure;

    [ObservableProperty] private bool _estCochee;
}
