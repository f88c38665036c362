using LanbeLia.Contracts.Messagerie;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Validation des inscriptions : le dépôt central fait foi ; la file locale reflète ses états.
/// </summary>
public interface IValidationInscriptionsService
{
    /// <summary>
    /// Pending registrations as the central store reports them.
    /// </summary>
    Task<IReadOnlyList<InscriptionDto>> ListerEnAttenteAsync(CancellationToken cancellationToken = default);

    /// <summary>Compte validé, consultable pour ouvrir un dossier au nom d'un agent.</summary>
    Task<IReadOnlyList<InscriptionDto>> ListerActifsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// An optional adjusted title replaces the one entered at registration.
    /// </summary>
    Task ValiderAsync(
        string utilisateurId,
        string? intituleAjuste = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Refuses a pending registration.
    /// </summary>
    Task RejeterAsync(string utilisateurId, CancellationToken cancellationToken = default);

    /// <summary>Retire l'accès d'un compte validé sans entamer ses messages.</summary>
    Task DesactiverAsync(string utilisateurId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Grants the administration role to a validated account.
    /// </summary>
    Task AccorderAdministrationAsync(string utilisateurId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the administration role back without deactivating the account.
    /// </summary>
    Task RevoquerAdministrationAsync(string utilisateurId, CancellationToken cancellationToken = default);
}
