/*
 * Adds navigation links to ElementNomenclature: parent, children and authoring structure.
 */
namespace LanbeLia.Domain.Models;

public sealed partial class ElementNomenclature
{
    public ElementNomenclature? Parent { get; set; }
    public ICollection<ElementNomenclature> Enfants { get; set; } = new List<ElementNomenclature>();
    public StructureOrganisationnelle? StructureAuteur { get; set; }

    /// <summary>
    /// An element is a planning leaf exactly when its Enfants collection is empty.
    /// </summary>
    public bool EstFeuillePlanification => Enfants.Count == 0;
}
