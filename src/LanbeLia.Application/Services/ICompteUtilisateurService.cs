/*
 * Administers local user accounts by Guid. Each change returns the updated CompteUtilisateurDto,
 * so a caller can refresh one row without listing all accounts again.
 */
using LanbeLia.Contracts.Comptes;

namespace LanbeLia.Application.Services;

public interface ICompteUtilisateurService
{
    Task<IReadOnlyList<CompteUtilisateurDto>> ListAsync(CancellationToken cancellationToken = default);

    Task<CompteUtilisateurDto> CreerAsync(
        CreerCompteRequest request,
        CancellationToken cancellationToken = default);

    Task<CompteUtilisateurDto> ModifierAsync(
        Guid compteId,
        ModifierCompteRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The temporary password is nullable, so a reset can be requested without supplying one.
    /// </summary>
    Task<CompteUtilisateurDto> ReinitialiserMotDePasseAsync(
        Guid compteId,
        string? motDePasseTemporaire,
        CancellationToken cancellationToken = default);

    Task<CompteUtilisateurDto> DefinirActifAsync(
        Guid compteId,
        bool estActif,
        CancellationToken cancellationToken = default);

    Task<CompteUtilisateurDto> DeverrouillerAsync(
        Guid compteId,
        CancellationToken cancellationToken = default);
}
