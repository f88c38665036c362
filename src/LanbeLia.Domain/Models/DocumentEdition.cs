/*
 * Describes one annual document: its type, year, titles, period label, official header and the
 * planned activity lines it lists.
 */
using LanbeLia.Domain.Enums;

namespace LanbeLia.Domain.Models;

/// <summary>
/// Composition d'un document annuel.
/// </summary>
public sealed class DocumentEdition
{
    public TypeDocumentEdition Type { get; set; }
    /// <summary>
    /// Defaults to the current UTC year, and the period label to "Annuel".
    /// </summary>
    public int Annee { get; set; } = DateTime.UtcNow.Year;
    public string Titre { get; set; } = string.Empty;
    public string SousTitre { get; set; } = string.Empty;
    public string PeriodeLibelle { get; set; } = "Annuel";
    public EnteteMilitaire Entete { get; set; } = new();
    public List<LigneActivitePlanifiee> Lignes { get; set; } = [];
}
