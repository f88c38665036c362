/*
 * Exposes mail features to the user interface as DTOs. It lists a folder by name with an optional
 * search and a page number, and opens a message, its conversation or an attachment. It also sends,
 * archives, flags, marks unread, sets an action state and reports overall state. Messages are
 * addressed by their local Guid, not by a transport id.
 */
using LanbeLia.Contracts.Messagerie;

namespace LanbeLia.Application.Messagerie;

public interface IMessagerieService
{
    Task<IReadOnlyList<MessageResumeDto>> ListerAsync(
        string dossier,
        string? recherche = null,
        int page = 0,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MessageResumeDto>> ConversationAsync(
        Guid id,
        CancellationToken cancellationToken = default);

    Task<MessageDetailDto?> OuvrirAsync(
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the attachment content as a byte array, located by both message id and attachment
    /// id.
    /// </summary>
    Task<byte[]> LirePieceJointeAsync(
        Guid messageId,
        Guid pieceJointeId,
        CancellationToken cancellationToken = default);

    Task<MessageResumeDto> EnvoyerAsync(
        NouveauMessageRequest demande,
        CancellationToken cancellationToken = default);

    Task ArchiverAsync(Guid id, CancellationToken cancellationToken = default);

    Task MarquerSuiviAsync(
        Guid id,
        bool suivi,
        CancellationToken cancellationToken = default);

    /// <summary>Marque non lu ; ne modifie pas le suivi personnel.</summary>
    Task MarquerNonLuAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// etatAction is nullable, so a call can pass no state at all.
    /// </summary>
    Task DefinirEtatActionAsync(
        Guid id,
        string? etatAction,
        CancellationToken cancellationToken = default);

    Task<EtatMessagerieDto> EtatAsync(CancellationToken cancellationToken = default);
}
