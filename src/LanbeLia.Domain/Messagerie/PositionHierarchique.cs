using LanbeLia.Domain.Models;

namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Position d'un poste dans la hiérarchie, telle que la règle des messages la compare : la
/// structure du poste et le fait qu'il en porte le commandement (MSG-28).
/// </summary>
public sealed record PositionHierarchique(Guid StructureId, bool EstChefStructure)
{
    /// <summary>Position d'un poste d'emploi : sa structure et son rôle de chef de structure.</summary>
    public static PositionHierarchique De(PosteEmploi poste)
    {
        ArgumentNullException.ThrowIfNull(poste);
        return new PositionHierarchique(poste.StructureId, poste.EstChefStructure);
    }
}
