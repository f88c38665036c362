using LanbeLia.Application.Messagerie.Crypto;
using System.Threading;
using System.Threading.Tasks;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Boîte aux lettres opaque du service distant. Elle ne connaît ni le contenu
/// ni les pièces jointes en clair, et sait recevoir un accusé avant même le contenu d'un pli.
/// </summary>
public interface ITransportMessagerie
{
    /// <summary>
    /// Dépose un courriel chiffré, ou un accusé signé, avec les blocs déjà chiffrés de ses
    /// pièces jointes. La réussite vaut acceptation par le transport, pas lecture.
    /// </summary>
    Task DeposerAsync(
        MessageChiffre message,
        IReadOnlyList<BlocsPieceJointe> piecesJointes,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Fetches messages for the recipient deposited since the cursor; a null cursor fetches
    /// everything still held.
    /// </summary>
    Task<IReadOnlyList<MessageDistant>> ReleverAsync(
        string destinataireId,
        DateTimeOffset? depuis,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Restitue les blocs d'une pièce jointe dans l'ordre, chacun déjà signé, chiffré et scellé.
    /// Le poste vérifie chaque bloc et refuse la pièce au premier manquant ou douteux, sans
    /// jamais écrire d'empreinte partielle.
    /// </summary>
    Task<IReadOnlyList<byte[]>> TelechargerBlocsAsync(
        string messageId,
        Guid pieceJointeId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Dépose les confirmations de réception et de lecture de ces accusés vers leur
    /// expéditeur.
    /// </summary>
    Task DeposerAccusesAsync(
        IReadOnlyList<AccuseDistant> accuses,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Relève les accusés déposés pour les messages émis par l'expéditeur à partir de
    /// <paramref name="depuis" />. Chacun arrive signé, jamais authentifié par sa seule
    /// position dans la boîte. Le curseur est la date du dépôt, pas celle du message relevé.
    /// </summary>
    Task<IReadOnlyList<(AccuseDistant Accuse, DateTimeOffset DeposeLe)>> ReleverAccusesAsync(
        string expediteurId,
        DateTimeOffset? depuis,
        CancellationToken cancellationToken = default);

    /// <summary>Supprime le message transporté après confirmation locale.</summary>
    Task PurgerAsync(string messageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the stored attachment blocks of a message, apart from the message itself.
    /// </summary>
    Task PurgerPiecesJointesAsync(
        string messageId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Supprime les messages déposés pour un expéditeur avant une date, sans écarter les plus
    /// récents. Le poste appelant associe <paramref name="expediteurId" /> à un compte dont
    /// l'authentification a été vérifiée : rien ici, au seul identifiant envoyé, ne prouve que
    /// l'appelant possède ce compte.
    /// </summary>
    Task<int> PurgerExpiresAsync(
        string expediteurId,
        DateTimeOffset deposesAvant,
        CancellationToken cancellationToken = default);
}
