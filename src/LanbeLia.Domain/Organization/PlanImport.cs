using LanbeLia.Domain.Models;

namespace LanbeLia.Domain.Organization;

/// <summary>
/// Plan d'importation calculé par <see cref="OrganigrammeDiff.Calculer"/> : structures et postes
/// à créer, à modifier ou à désactiver. Rien n'est jamais supprimé.
/// </summary>
/// <param name="StructuresACreer">Structures absentes de la base, parents avant enfants.</param>
/// <param name="StructuresAModifier">Structures existantes dont une valeur diffère.</param>
/// <param name="StructuresADesactiver">Structures actives absentes du fichier.</param>
/// <param name="PostesACreer">Postes absents de la base.</param>
/// <param name="PostesAModifier">Postes existants dont une valeur diffère.</param>
/// <param name="PostesADesactiver">Postes actifs absents du fichier.</param>
public sealed record PlanImport(
    IReadOnlyList<StructureOrganisationnelle> StructuresACreer,
    IReadOnlyList<StructureOrganisationnelle> StructuresAModifier,
    IReadOnlyList<Guid> StructuresADesactiver,
    IReadOnlyList<PosteEmploi> PostesACreer,
    IReadOnlyList<PosteEmploi> PostesAModifier,
    IReadOnlyList<Guid> PostesADesactiver)
{
    /// <summary>Vrai si le plan ne contient aucune opération : rien à écrire en base.</summary>
    public bool EstVide =>
        StructuresACreer.Count == 0 &&
        StructuresAModifier.Count == 0 &&
        StructuresADesactiver.Count == 0 &&
        PostesACreer.Count == 0 &&
        PostesAModifier.Count == 0 &&
        PostesADesactiver.Count == 0;
}
