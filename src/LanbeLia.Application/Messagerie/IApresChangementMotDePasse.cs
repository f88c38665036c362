using System.Threading;
using System.Threading.Tasks;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Reporte un changement de mot de passe local sur le compte et le coffre
/// du service de messageries.
/// </summary>
public interface IApresChangementMotDePasse
{
    /// <summary>
    /// Receives the new password in clear so the remote account and the vault can be re-derived
    /// from it.
    /// </summary>
    Task ExecuterAsync(
        string nouveauMotDePasse,
        CancellationToken cancellationToken = default);
}
