/*
 * Defines local storage for the mail feature. Most members are keyed by account id: stored
 * messages with filtered and paged listing, lookups, counts and conversations, plus the account's
 * key ring, pinned keys and retrieval state. The directory methods take no account id, so one
 * local directory copy serves every account.
 */
using LanbeLia.Domain.Messagerie;

namespace LanbeLia.Application.Messagerie;

public interface IMessagerieRepository
{
    /// <summary>
    /// The two filters, dossier and recherche, can be null. saut and prise are a skip and take
    /// pair: saut 40 with prise 20 returns items 41 to 60 of the listing.
    /// </summary>
    Task<IReadOnlyList<MessageLocal>> ListerAsync(
        Guid compteId,
        DossierMessage? dossier,
        string? recherche,
        int saut,
        int prise,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MessageLocal>> ListerATraiterAsync(
        Guid compteId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// GetAsync looks a message up by its local Guid, and GetParMessageIdAsync by its string
    /// message id. Both can return null.
    /// </summary>
    Task<MessageLocal?> GetAsync(
        Guid compteId,
        Guid id,
        CancellationToken cancellationToken = default);

    Task<MessageLocal?> GetParMessageIdAsync(
        Guid compteId,
        string messageId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks by the string message id, the same key that GetParMessageIdAsync uses.
    /// </summary>
    Task<bool> ExisteAsync(
        Guid compteId,
        string messageId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MessageLocal>> ListerConversationAsync(
        Guid compteId,
        string conversationId,
        CancellationToken cancellationToken = default);

    Task<int> CompterNonLusAsync(
        Guid compteId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a window of send dates, from envoyesApres to envoyesAvant, as DateTime values rather
    /// than DateTimeOffset.
    /// </summary>
    Task<IReadOnlyList<MessageLocal>> ListerEnSouffranceAsync(
        Guid compteId,
        DateTime envoyesApres,
        DateTime envoyesAvant,
        CancellationToken cancellationToken = default);

    Task<int> CompterATraiterAsync(
        Guid compteId,
        CancellationToken cancellationToken = default);

    Task AjouterAsync(MessageLocal message, CancellationToken cancellationToken = default);

    Task MettreAJourAsync(MessageLocal message, CancellationToken cancellationToken = default);

    Task SupprimerAsync(Guid compteId, Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Only compteId addresses the key ring, so each account has at most one stored ring.
    /// </summary>
    Task<TrousseauLocal?> GetTrousseauAsync(
        Guid compteId,
        CancellationToken cancellationToken = default);

    Task EnregistrerTrousseauAsync(
        TrousseauLocal trousseau,
        CancellationToken cancellationToken = default);

    Task SupprimerTrousseauAsync(Guid compteId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<CleEpinglee>> ListerClesEpingleesAsync(
        Guid compteId,
        CancellationToken cancellationToken = default);

    Task EnregistrerCleEpingleeAsync(
        CleEpinglee cle,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<FicheAnnuaireLocale>> ListerAnnuaireAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Both directory writes take a complete list of local entries, with no account id.
    /// </summary>
    Task RemplacerAnnuaireAsync(
        IReadOnlyList<FicheAnnuaireLocale> fiches,
        CancellationToken cancellationToken = default);

    Task FusionnerAnnuaireAsync(
        IReadOnlyList<FicheAnnuaireLocale> fiches,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Read by account id and written back as a whole EtatReleve.
    /// </summary>
    Task<EtatReleve?> GetEtatReleveAsync(
        Guid compteId,
        CancellationToken cancellationToken = default);

    Task EnregistrerEtatReleveAsync(
        EtatReleve etat,
        CancellationToken cancellationToken = default);
}
