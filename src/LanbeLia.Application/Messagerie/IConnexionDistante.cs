using LanbeLia.Application.Messagerie.Crypto;
using System.Threading;
using System.Threading.Tasks;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Ouvre la session du service distant sans bloquer la connexion locale.
/// L'identité distante est calculée à partir de l'utilisateur local, jamais saisie.
/// </summary>
public interface IConnexionDistante
{
    /// <summary>
    /// Opens the remote session for the local account; creerSiAbsent lets the first connection
    /// register the account when it does not yet exist.
    /// </summary>
    Task ConnecterAsync(
        System.Guid compteId,
        string identifiant,
        string motDePasseDistant,
        bool creerSiAbsent,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Changes only the remote password; the vault has to be resealed separately.
    /// </summary>
    Task ChangerMotDePasseAsync(
        string nouveauMotDePasseDistant,
        CancellationToken cancellationToken = default);
}
