using LanbeLia.Application.Messagerie.Crypto;
using System.Threading;
using System.Threading.Tasks;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Applique l'ouverture en ligne des comptes non transférés : le poste interroge
/// le service distant, déverrouille le coffre distant et réconcilie le compte local,
/// sans saisissable URL ni écran technique.
/// </summary>
public interface IConnexionEnLigne
{
    /// <summary>
    /// Tente l'ouverture du compte local en cours. Retourne la session transmise au poste,
    /// ou null quand rien n'est joignable et que le compte local reste valable.
    /// </summary>
    Task<CompteEnLigneDto?> TenterAsync(
        string identifiant,
        string motDePasse,
        CancellationToken cancellationToken = default);
}
