using LanbeLia.Domain.Messagerie;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Vue de l'organisation nécessaire pour composer un message : les postes, les
/// structures organisationnelles et l'arbre hiérarchique.
/// </summary>
public sealed record OrganisationMessagerie(
    IReadOnlyDictionary<Guid, PosteEmploi>                 Postes,
    IReadOnlyDictionary<Guid, StructureOrganisationnelle> Structures,
    ArbreOrganisation                                      Arbre)
{
    /// <summary>Sens hiérarchique d'un envoi entre deux postes.</summary>
    public SensHierarchique Sens(Guid posteExpediteur, Guid posteDestinataire)
    {
        // Both posts must be in Postes.
        if (!Postes.TryGetValue(posteExpediteur, out var expediteur) ||
            !Postes.TryGetValue(posteDestinataire, out var destinataire))
        {
            // An unknown sender or recipient gives Transverse rather than an exception.
            return SensHierarchique.Transverse;
        }

        // The direction comes from the two posts' positions within the same tree.
        return RegleHierarchieMessages.Sens(
            PositionHierarchique.De(expediteur), PositionHierarchique.De(destinataire), Arbre);
    }

    /// <summary>Sigle de la structure du poste, ou « ? » s'il est inconnu.</summary>
    public string SigleDe(Guid posteId) =>
        Postes.TryGetValue(posteId, out var poste) &&
        Structures.TryGetValue(poste.StructureId, out var structure)
            ? structure.Sigle
            : "?";
}
