using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Planning;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Printing;

namespace LanbeLia.Desktop.ViewModels;

/// <summary>
/// Évaluation d'une ligne d'activité : résultats attendu et obtenu de la période, source de
/// vérification, statut d'exécution et commentaires. La ligne est renvoyée au service telle
/// qu'enregistrée, seuls ces champs changent.
/// </summary>
public partial class EvaluationEditorViewModel(ILigneActiviteService lignes) : Suite.DialogueViewModel
{
    private LigneActivitePlanifieeDto? _ligne;

    public IReadOnlyList<StatutExecution> Statuts { get; } = Enum.GetValues<StatutExecution>();

    /// <summary>Ligne évaluée, présentée comme sur les documents (code puis tâche).</summary>
    public string Intitule => _ligne is null ? string.Empty : MilitaryTableComposer.FormatAvecCode(_ligne.CodeHierarchique, _ligne.TacheDetail);

    [ObservableProperty] private int _resultatAttenduPeriode;
    [ObservableProperty] private int _resultatObtenuPeriode;
    [ObservableProperty] private string _sourceVerificationObtenue = string.Empty;
    [ObservableProperty] private StatutExecution _statut;
    [ObservableProperty] private string _commentairesJustificatifs = string.Empty;

    public void Charger(LigneActivitePlanifieeDto ligne)
    {
        _ligne = ligne;
        OnPropertyChanged(nameof(Intitule));
        ResultatAttenduPeriode = ligne.ResultatAttenduPeriode;
        ResultatObtenuPeriode = ligne.ResultatObtenuPeriode;
        SourceVerificationObtenue = ligne.SourceVerificationObtenue;
        // The DTO carries the status by name, as LigneActiviteMapper writes it; an unknown name
        // leaves the default, as the mapper does.
        Enum.TryParse<StatutExecution>(ligne.Statut, true, out var statut);
        Statut = statut;
        CommentairesJustificatifs = ligne.CommentairesJustificatifs;
    }

    [RelayCommand]
    private Task EnregistrerAsync() => RunBusyAsync(async () =>
    {
        var l = _ligne!;
        // The planning fields and the actors are sent back unchanged: an update without the
        // actors' ids would clear them.
        await lignes.UpdateAsync(l.Id, new UpdateLigneActiviteRequest
        {
            NomenclatureId = l.NomenclatureId,
            StructureProprietaireId = l.StructureProprietaireId,
            CodeHierarchique = l.CodeHierarchique,
            CategorieTitre = l.CategorieTitre,
            Activite = l.Activite,
            TacheDetail = l.TacheDetail,
            StructureResponsable = l.StructureResponsable,
            IndicateurPerformance = l.IndicateurPerformance,
            UniteMesure = l.UniteMesure,
            CibleReference = l.CibleReference,
            MoyensVerification = l.MoyensVerification,
            SourceFonds = l.SourceFonds,
            MoisPlanifies = l.MoisPlanifies,
            CibleT1 = l.CibleT1,
            CibleT2 = l.CibleT2,
            CibleT3 = l.CibleT3,
            CibleT4 = l.CibleT4,
            ResponsableIds = l.ResponsableIds,
            ResultatAttenduPeriode = ResultatAttenduPeriode,
            ResultatObtenuPeriode = ResultatObtenuPeriode,
            SourceVerificationObtenue = SourceVerificationObtenue,
            Statut = Statut.ToString(),
            CommentairesJustificatifs = CommentairesJustificatifs
        });
        DialogResult = true;
    });
}
