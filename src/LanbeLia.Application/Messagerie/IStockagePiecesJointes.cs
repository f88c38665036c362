using System.Threading;
using System.Threading.Tasks;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Stockage local et fichiers temporaires en attente de téléversement.
/// </summary>
public interface IStockagePiecesJointes
{
    /// <summary>
    /// Stores the content and returns the local file name needed to read it back.
    /// </summary>
    Task<string> EnregistrerAsync(
        System.Guid compteId,
        byte[] contenu,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads a stored file by the name EnregistrerAsync returned, scoped to the account.
    /// </summary>
    Task<byte[]> LireAsync(
        System.Guid compteId,
        string nomFichierLocal,
        CancellationToken cancellationToken = default);
}
