/*
 * Reports the outcome of an organisation-chart import as six change counters plus an error list,
 * from which validity, the no-change flag and a French summary are computed.
 */
namespace LanbeLia.Contracts.Organigramme;

/// <summary>
/// Compte rendu d'un import de l'organigramme. <see cref="AucunChangement"/> indique
/// qu'aucune structure ni aucun poste n'a été créé, modifié ou désactivé.
/// </summary>
public sealed record RapportImportDto
{
    public bool EstApplique { get; init; }

    /// <summary>
    /// Defaults to an empty array, so an unset report counts as valid.
    /// </summary>
    public IReadOnlyList<ErreurOrganigrammeDto> Erreurs { get; init; } =
        Array.Empty<ErreurOrganigrammeDto>();

    public int StructuresCreees { get; init; }

    public int StructuresModifiees { get; init; }

    public int StructuresDesactivees { get; init; }

    public int PostesCrees { get; init; }

    public int PostesModifies { get; init; }

    public int PostesDesactives { get; init; }

    /// <summary>
    /// One error is enough to make Resume report that nothing was applied instead of printing the
    /// counters.
    /// </summary>
    public bool EstValide => Erreurs.Count == 0;

    /// <summary>
    /// The six counters are summed; one created post gives 1, so this is false.
    /// </summary>
    public bool AucunChangement =>
        StructuresCreees + StructuresModifiees + StructuresDesactivees
        + PostesCrees + PostesModifies + PostesDesactives == 0;

    public string Resume => EstValide
        ? $"Structures : {StructuresCreees} créée(s), {StructuresModifiees} modifiée(s), " +
          $"{StructuresDesactivees} désactivée(s). Postes : {PostesCrees} créé(s), " +
          $"{PostesModifies} modifié(s), {PostesDesactives} désactivé(s)."
        : $"{Erreurs.Count} erreur(s) : aucune modification appliquée.";
}
