/*
 * Turns domain organisation objects into contract DTOs for structures, nomenclature elements and
 * local settings. Enums are sent as their names through ToString, and the planning role and the
 * family are computed by HierarchyRules at mapping time rather than read from a stored field.
 */
using LanbeLia.Contracts.Organization;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Application.Mapping;

public static class OrganizationMapper
{
    public static StructureOrganisationnelleDto ToDto(StructureOrganisationnelle s) => new()
    {
        Id = s.Id,
        Sigle = s.Sigle,
        Libelle = s.Libelle,
        Niveau = s.Niveau,
        TypeStructure = s.TypeStructure.ToString(),
        RolePlanification = HierarchyRules.RoleOf(s).ToString(),
        ParentId = s.ParentId,
        EstActive = s.EstActive,
        OrdreAffichage = s.OrdreAffichage,
        Rattachement = s.Rattachement.ToString(),
        Cote = s.Cote.ToString(),
        Famille = HierarchyRules.FamilleOf(s.TypeStructure).ToString(),
        EmpilementVerticalFeuilles = s.EmpilementVerticalFeuilles,
    };

    public static ElementNomenclatureDto ToDto(ElementNomenclature n) => new()
    {
        Id = n.Id,
        CodeComplet = n.CodeComplet,
        SegmentLocal = n.SegmentLocal,
        Niveau = n.Niveau,
        Libelle = n.Libelle,
        ParentId = n.ParentId,
        StructureAuteurId = n.StructureAuteurId,
        EstFeuillePlanification = n.EstFeuillePlanification
    };

    /// <summary>
    /// The structure arrives as a separate argument and its fields are copied without being checked
    /// against p.StructureActiveId, so the caller must pass the active structure; when no poste is
    /// given, the three PosteActif fields stay null.
    /// </summary>
    public static ParametresLocauxDto ToDto(ParametresLocaux p, StructureOrganisationnelle structure, PosteEmploi? poste = null) => new()
    {
        StructureActiveId = p.StructureActiveId,
        StructureSigle = structure.Sigle,
        StructureLibelle = structure.Libelle,
        StructureNiveau = structure.Niveau,
        RolePlanification = HierarchyRules.RoleOf(structure).ToString(),
        AnneePlanification = p.AnneePlanification,
        Lieu = p.Lieu,
        PrefixeReference = p.PrefixeReference,
        PosteActifId = poste?.Id,
        PosteActifCode = poste?.Code,
        PosteActifIntitule = poste?.Intitule
    };
}
