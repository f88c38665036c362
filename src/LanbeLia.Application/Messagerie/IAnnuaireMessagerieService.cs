using LanbeLia.Contracts.Messagerie;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Annuaire pour l'interface : recherche, destinataires, groupes et empreinte.
/// </summary>
public interface IAnnuaireMessagerieService
{
    /// <summary>Synchronise manuellement avec le service distant.</summary>
    Task SynchroniserAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches the cached directory by free text; an empty list means no match.
    /// </summary>
    Task<IReadOnlyList<CorrespondantDto>> RechercherAsync(
        string texte,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists the recipient groups the interface can offer as a single address.
    /// </summary>
    Task<IReadOnlyList<GroupeDestinatairesDto>> GroupesAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Types de courrier que l'expéditeur peut adresser à ces destinataires.
    /// Le service applique lui-même les restrictions hiérarchiques.
    /// </summary>
    Task<IReadOnlyList<string>> TypesAutorisesAsync(
        IReadOnlyList<string> destinataires,
        CancellationToken cancellationToken = default);

    /// <summary>Lit l'empreinte en cache ; si elle est inconnue, la lit auprès du service distant.</summary>
    Task<string> EmpreinteAsync(
        string utilisateurId,
        bool nouvelle = false,
        CancellationToken cancellationToken = default);

    /// <summary>Accepte le changement d'empreinte après vérification de l'utilisateur.</summary>
    Task AccepterNouvelleCleAsync(
        string utilisateurId,
        CancellationToken cancellationToken = default);
}
