using LanbeLia.Contracts.Organigramme;

namespace LanbeLia.Application.Abstractions;

/// <summary>
/// Stockage du fichier JSON de l'organigramme — la source de vérité de
/// l'éditeur de canevas. Vit côté Infrastructure.
/// </summary>
public interface IOrganigrammeFichierStore
{
    /// <summary>Chemin par défaut du fichier.</summary>
    string CheminParDefaut { get; }

    /// <summary>Charge le fichier (sans chemin : le chemin par défaut).</summary>
    Task<OrganigrammeFichierDto> ChargerAsync(string? chemin, CancellationToken cancellationToken = default);

    /// <summary>
    /// Overwrites the file at the given path with the whole document.
    /// </summary>
    Task EnregistrerAsync(string? chemin, OrganigrammeFichierDto document, CancellationToken cancellationToken = default);
}
