using System;

namespace LanbeLia.Domain.Models;

/// <summary>
/// Élément d'une nomenclature opérationnelle (NO) à 5 niveaux numériques autonomes (BR-ORG-010 à BR-ORG-015).
/// Un parent est immuable par ses subordonnés ; toute création naît chez l'auteur (BR-ORG-012).
/// </summary>
public partial class ElementNomenclature
{
    /// <summary>
    /// Identifier assigned with Guid.NewGuid() by NomenclatureRules.CreerEnfant; children point to
    /// it through ParentId. Both CodeComplet and SegmentLocal are stored already trimmed, so a
    /// root's CodeComplet equals its SegmentLocal (for example "45"), and a child's adds one
    /// segment (for example "45.645").
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>Élément parent dans la nomenclature ; <c>null</c> pour une racine ministérielle (niveau 1).</summary>
    public Guid? ParentId { get; set; }

    /// <summary>Code local de l'auteur à ce niveau (ex. <c>02</c>, <c>001</c>), sans point.</summary>
    public string SegmentLocal { get; set; } = null!;

    /// <summary>Code complet à points (ex. <c>45.645.001.001.001</c>) — référence canonique portée du Niveau 1 jusqu'au Niveau 5.</summary>
    public string CodeComplet { get; set; } = string.Empty;

    /// <summary>Niveau de l'élément dans la nomenclature : 1 (racine ministérielle) à 5.</summary>
    public int Niveau { get; set; }

    /// <summary>Libellé de l'élément.</summary>
    public string Libelle { get; set; } = null!;

    /// <summary>Structure auteur de cet élément — détermine la portée de décrément et la propriété (BR-ORG-012, BR-ORG-044).</summary>
    public required Guid StructureAuteurId { get; set; }
}
