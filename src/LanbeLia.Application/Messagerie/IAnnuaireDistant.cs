using LanbeLia.Application.Messagerie.Crypto;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Service distant d'annuaire, d'inscription et de coffre de clés.
/// Implémenté côté infrastructure ; le poste poste et lit des fiches signées,
/// le serveur vérifie les signatures avant d'accepter ou de restituer.
/// </summary>
public interface IAnnuaireDistant
{
    /// <summary>Fiches publiées depuis une date, utilisé pour resynchroniser sans tout relire.</summary>
    Task<IReadOnlyList<FicheAnnuaire>> ListerAsync(
        DateTimeOffset? depuis = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads the published record of one user, for example to compare its fingerprint with a pinned
    /// key.
    /// </summary>
    Task<FicheAnnuaire?> LireFicheAsync(
        string utilisateurId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The server checks the record's signature before accepting it, so the record must already be
    /// signed when passed here.
    /// </summary>
    Task PublierFicheAsync(
        FicheAnnuaire fiche,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the sealed key vault of the user; opening it needs the vault key and the recovery
    /// key on the station.
    /// </summary>
    Task<CoffreScelle?> LireCoffreAsync(
        string utilisateurId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the stored vault with a new one sealed on the station, as after a password change.
    /// </summary>
    Task DeposerCoffreAsync(
        string utilisateurId,
        CoffreScelle coffre,
        CancellationToken cancellationToken = default);
}
