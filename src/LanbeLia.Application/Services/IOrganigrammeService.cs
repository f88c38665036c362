using LanbeLia.Contracts.Organigramme;

namespace LanbeLia.Application.Services;

/// <summary>
/// Exporte et importe l'organigramme au format ouvert .COG (JSON), un fichier lisible et
/// modifiable hors application. Le rendu graphique et le réordonnancement ne changent pas
/// les identifiants.
/// </summary>
public interface IOrganigrammeService
{
    /// <summary>
    /// Default file location offered for saving and loading.
    /// </summary>
    string CheminParDefaut { get; }

    Task<OrganigrammeFichierDto> ExporterDepuisBaseAsync(
        CancellationToken cancellationToken = default);

    Task<OrganigrammeFichierDto> ChargerAsync(
        string chemin,
        CancellationToken cancellationToken = default);

    Task EnregistrerAsync(
        string chemin,
        OrganigrammeFichierDto document,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns an empty list when the document is valid.
    /// </summary>
    IReadOnlyList<ErreurOrganigrammeDto> Valider(OrganigrammeFichierDto document);

    /// <summary>
    /// Computes the chart layout; identifiers stay the same.
    /// </summary>
    OrganigrammeFichierDto CalculerDisposition(OrganigrammeFichierDto document);
}
