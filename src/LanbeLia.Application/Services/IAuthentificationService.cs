/*
 * Local sign-in contract. It checks whether any account exists, signs in with an identifier and
 * password, changes the password and signs out.
 */
using LanbeLia.Contracts.Comptes;

namespace LanbeLia.Application.Services;

public interface IAuthentificationService
{
    Task<bool> ExisteCompteAsync(CancellationToken cancellationToken = default);

    Task<ResultatConnexionDto> ConnecterAsync(
        string identifiant,
        string motDePasse,
        CancellationToken cancellationToken = default);

    Task<string> ChangerMotDePasseAsync(
        string motDePasseActuel,
        string nouveauMotDePasse,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deconnecter is synchronous, unlike every other member here.
    /// </summary>
    void Deconnecter();
}
