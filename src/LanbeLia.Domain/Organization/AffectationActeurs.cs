using LanbeLia.Domain.Models;

namespace LanbeLia.Domain.Organization;

/// <summary>
/// Règles pures sur les acteurs d'une activité : propriété exclusive,
/// responsabilité conjointe optionnelle. Sans IO.
/// </summary>
public static class AffectationActeurs
{
    /// <summary>Vrai si la ligne d'activité concerne la structure : propriété, participation ou responsabilité conjointe.</summary>
    public static bool LigneConcerneStructure(
        LigneActivitePlanifiee ligne, Guid structureId, IEnumerable<Guid>? responsableIds = null)
    {
        // The ownership check runs first; the two responsible lists are only consulted when the
        // line is not owned by the structure.
        if (ligne.StructureProprietaireId == structureId)
            return true;

        // Identifiers passed in the call count as well as those already on the line, so unsaved
        // assignments can be tested.
        if (responsableIds is not null && responsableIds.Contains(structureId))
            return true;

        return ligne.Responsables.Any(r => r.StructureId == structureId);
    }

    /// <summary>Fusionne des sigles en un libellé séparé par « | », en ignorant les vides.</summary>
    public static string FormaterSigles(IEnumerable<string> sigles) =>
        string.Join(" | ", sigles.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
}
