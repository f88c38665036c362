using System.Windows.Documents;
using LanbeLia.Contracts.Organization;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Printing;

namespace LanbeLia.Desktop.Services.Printing;

/// <summary>
/// Impression des documents officiels (Chronogramme, PTA, Rapport d'évaluation) : composition
/// depuis les lignes du plan et les paramètres locaux, impression, aperçu et exports PDF et XPS.
/// </summary>
public interface IMilitaryDocumentPrinter
{
    DocumentEdition BuildDocument(
        TypeDocumentEdition type,
        int annee,
        ParametresLocauxDto parametres,
        IEnumerable<LigneActivitePlanifiee> lignes,
        string? periodeLibelle = null);

    MilitaryTableModel Compose(DocumentEdition document);

    EnteteMilitaire BuildEntete(ParametresLocauxDto parametres);

    /// <summary>Ouvre le dialogue d'impression ; rien n'est imprimé s'il est annulé.</summary>
    void Print(DocumentEdition document, FormatPapier format, bool landscape);

    void ExportXps(DocumentEdition document, FormatPapier format, bool landscape, string filePath);

    void ExportPdf(DocumentEdition document, FormatPapier format, bool landscape, string filePath);

    /// <summary>Document WPF paginé, tel qu'imprimé : sert aussi d'aperçu.</summary>
    FixedDocument CreateFixedDocument(DocumentEdition document, FormatPapier format, bool landscape);
}
