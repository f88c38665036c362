namespace LanbeLia.Contracts.Organization;

/// <summary>
/// StructureActiveId is the only required field; the others may be left out by clients that do not
/// send them.
/// </summary>
public sealed class UpdateParametresLocauxRequest
{
    public required Guid StructureActiveId { get; init; }

    /// <summary>Année de planification (Plan annuel). Optionnelle pour la compatibilité.</summary>
    public int? AnneePlanification { get; init; }

    public string? Lieu { get; init; }
    public string? PrefixeReference { get; init; }

    /// <summary>Poste occupé par l’utilisateur (vue périmètre). Optionnel ; définit les droits côté serveur.</summary>
    public Guid? PosteActifId { get; init; }
}

public sealed class ParametresLocauxDto
{
    public required Guid StructureActiveId { get; init; }
    public required string StructureSigle { get; init; }
    public required string StructureLibelle { get; init; }
    public required int StructureNiveau { get; init; }
    public required string RolePlanification { get; init; }
    public required int AnneePlanification { get; init; }
    public required string Lieu { get; init; }
    public required string PrefixeReference { get; init; }

    /// <summary>Poste actif et privilèges calculés côté API.</summary>
    public Guid? PosteActifId { get; init; }

    public string? PosteActifCode { get; init; }
    public string? PosteActifIntitule { get; init; }
}

public sealed class CreateElementNomenclatureRequest
{
    public Guid? ParentId { get; init; }
    /// <summary>
    /// Only the local segment is sent; CodeComplet and Niveau appear only in the returned
    /// ElementNomenclatureDto.
    /// </summary>
    public required string SegmentLocal { get; init; }
    public required string Libelle { get; init; }

    /// <summary>Identifiant de la structure émettrice du segment (chef de cellule pour enfants de cellule). Optionnel.</summary>
    public Guid? StructureAuteurId { get; init; }
}

public sealed class ElementNomenclatureDto
{
    public required Guid Id { get; init; }
    public required string CodeComplet { get; init; }
    public required string SegmentLocal { get; init; }
    public required int Niveau { get; init; }
    public required string Libelle { get; init; }
    public Guid? ParentId { get; init; }
    /// <summary>
    /// Required in the response even though the create request allows it to be omitted.
    /// </summary>
    public required Guid StructureAuteurId { get; init; }
    public required bool EstFeuillePlanification { get; init; }
}

public sealed class StructureOrganisationnelleDto
{
    public required Guid Id { get; init; }
    public required string Sigle { get; init; }
    public required string Libelle { get; init; }
    public required int Niveau { get; init; }

    /// <summary>Catégorie structurelle (noyau : ou espace :), alignée RE.</summary>
    public required string TypeStructure { get; init; }

    public required string RolePlanification { get; init; }
    public Guid? ParentId { get; init; }
    /// <summary>
    /// String defaults apply only when the sender omits the property; an explicit null still
    /// overrides them.
    /// </summary>
    public string Rattachement { get; init; } = "Subordonne";
    public required bool EstActive { get; init; }
    public required int OrdreAffichage { get; init; }
    public string Cote { get; init; } = "Gauche";
    public string Famille { get; init; } = "Organique";

    /// <summary>Feuilles du même niveau hiérarchique empilées verticalement ; n’affecte que cette ligne (pas les autres niveaux).</summary>
    public bool EmpilementVerticalFeuilles { get; init; } = true;
}

public sealed class CreateStructureRequest
{
    public required string Sigle { get; init; }
    public required string Libelle { get; init; }
    public required string TypeStructure { get; init; }
    public Guid? ParentId { get; init; }
    public string Rattachement { get; init; } = "Subordonne";
    public int? OrdreAffichage { get; init; }
    public string Cote { get; init; } = "Gauche";
}

public sealed class UpdateStructureRequest
{
    public required string Sigle { get; init; }
    public required string Libelle { get; init; }
    public required string TypeStructure { get; init; }
    public Guid? ParentId { get; init; }
    public string Rattachement { get; init; } = "Subordonne";
    /// <summary>
    /// Unlike CreateStructureRequest, this is not nullable, so an omitted value arrives as 0 rather
    /// than meaning "unspecified".
    /// </summary>
    public int OrdreAffichage { get; init; }
    /// <summary>
    /// Defaults to true, so an update that omits the flag reactivates the structure.
    /// </summary>
    public bool EstActive { get; init; } = true;
    public string Cote { get; init; } = "Gauche";

    /// <summary>Voir <see cref="StructureOrganisationnelleDto.EmpilementVerticalFeuilles"/>.</summary>
    public bool EmpilementVerticalFeuilles { get; init; } = true;
}

/// <summary>Poste d'emploi (référentiel RH) exposé côté UI.</summary>
public sealed class PosteEmploiDto
{
    public required Guid Id { get; init; }
    public required string Code { get; init; }
    public required string Intitule { get; init; }
    public required Guid StructureId { get; init; }
    public required string StructureSigle { get; init; }
    /// <summary>
    /// Nullable, so a post may have no reading-scope structure distinct from StructureId.
    /// </summary>
    public Guid? PerimetreLectureStructureId { get; init; }
    public required bool EstChefStructure { get; init; }
    public required bool EstActif { get; init; }
    /// <summary>Libellé d’affichage du poste.</summary>
    public string Libelle => $"{Code} — {Intitule}";

    /// <summary>Lignes « attributions » pour le résumé UI uniquement (ce DTO n’est pas la fiche poste détaillée).</summary>
    public IReadOnlyList<string> Attributions { get; init; } = Array.Empty<string>();
}
