namespace LanbeLia.Domain.Organization;

/// <summary>
/// Résultat de <see cref="OrganigrammeValidation.Valider"/> : toutes les erreurs relevées et
/// les niveaux hiérarchiques calculés (vides en cas de cycle).
/// </summary>
/// <param name="Erreurs">Toutes les erreurs, pas seulement la première.</param>
/// <param name="Niveaux">Niveau calculé par identifiant de nœud.</param>
public sealed record ResultatValidation(
    IReadOnlyList<ErreurOrganigramme> Erreurs,
    IReadOnlyDictionary<Guid, int> Niveaux);
