using LanbeLia.Domain.Enums;

namespace LanbeLia.Domain.Models;

/// <summary>
/// Structure de l'organigramme (ministère, état-major, direction, division…), rangée dans un arbre
/// par <see cref="ParentId"/>.
/// </summary>
public sealed class StructureOrganisationnelle
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Sigle { get; set; } = string.Empty;
    public string Libelle { get; set; } = string.Empty;
    /// <summary>
    /// Niveau dans l'arbre : 1 pour le ministère, puis le niveau du parent plus un.
    /// </summary>
    public int Niveau { get; set; }
    public TypeStructure TypeStructure { get; set; }
    public Guid? ParentId { get; set; }
    public bool EstActive { get; set; } = true;
    public int OrdreAffichage { get; set; }
    /// <summary>
    /// Lien avec le parent : subordonnée (sous lui) ou appui (à côté de lui).
    /// </summary>
    public Rattachement Rattachement { get; set; } = Rattachement.Subordonne;
    /// <summary>
    /// Côté du parent où se place une structure d'appui.
    /// </summary>
    public CoteAppui Cote { get; set; } = CoteAppui.Gauche;
    /// <summary>
    /// Vrai : les enfants sans descendants sont empilés verticalement sous la structure.
    /// </summary>
    public bool EmpilementVerticalFeuilles { get; set; } = true;

    public StructureOrganisationnelle? Parent { get; set; }
    public ICollection<StructureOrganisationnelle> Enfants { get; set; } = new List<StructureOrganisationnelle>();
}
