using LanbeLia.Contracts.Messagerie;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Relève les courriels chiffrés destinés au poste et ceux dont il est l'expéditeur,
/// à la demande de l'utilisateur ou au lancement.
/// </summary>
public interface IReleveMessagerieService
{
    /// <summary>
    /// The manual flag separates a user request from the fetch at startup.
    /// </summary>
    Task<ResultatReleveDto> ReleverAsync(
        bool manuelle,
        CancellationToken cancellationToken = default);
}
