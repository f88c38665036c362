using LanbeLia.Contracts.Organigramme;

namespace LanbeLia.Application.Services;

/// <summary>
/// Rapproche un document validé de la hiérarchie et des postes existants. La mise à jour de
/// l'intitulé ne touche jamais l'identifiant, un poste supprimé passe inactif plutôt que
/// d'être effacé.
/// </summary>
public interface IOrganigrammeImportService
{
    /// <summary>
    /// Dry run that produces the same report as ImporterAsync without saving.
    /// </summary>
    Task<RapportImportDto> SimulerAsync(
        OrganigrammeFichierDto document,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Applies the document; a removed post becomes inactive and keeps its identifier.
    /// </summary>
    Task<RapportImportDto> ImporterAsync(
        OrganigrammeFichierDto document,
        CancellationToken cancellationToken = default);
}
