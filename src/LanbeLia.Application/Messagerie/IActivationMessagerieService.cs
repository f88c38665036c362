using LanbeLia.Contracts.Messagerie;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Activation de la messagerie confidentielle : le coffre est
/// chiffré au mot de passe ; l'activation se fait côté administration et
/// fournit la clé de secours.
/// </summary>
public interface IActivationMessagerieService
{
    /// <summary>Vrai si la messagerie est activée.</summary>
    Task<bool> EstActiveeAsync(CancellationToken cancellationToken = default);

    /// <summary>Vrai si un coffre existe déjà dans le répertoire distant.</summary>
    Task<bool> ExisteCoffreDistantAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates and encrypts the vault with the password and returns the backup key, which restore
    /// needs later.
    /// </summary>
    Task<ActivationMessagerieDto> ActiverAsync(
        string motDePasse, CancellationToken cancellationToken = default);

    /// <summary>Réactivation dans une nouvelle installation : retrouve le
    /// coffre du répertoire distant avec le mot de passe et la clé de secours.</summary>
    Task<ActivationMessagerieDto> RestaurerAsync(
        string motDePasse, string cleSecours,
        CancellationToken cancellationToken = default);

    /// <summary>Rechiffre le coffre avec le nouveau mot de passe.</summary>
    Task ResellerCoffreAsync(
        string nouveauMotDePasse, CancellationToken cancellationToken = default);
}
