using LanbeLia.Domain.Enums;

namespace LanbeLia.Domain.Organization;

/// <summary>
/// Structure d'un organigramme importé, côté domaine pur (sans EF) : telle que lue dans le
/// fichier, avant validation et calcul du diff. Le niveau n'y figure pas : il est calculé
/// par <see cref="OrganigrammeValidation"/>.
/// </summary>
/// <param name="Id">Identifiant stable de la structure.</param>
/// <param name="Sigle">Sigle tel que saisi (normalisé lors du diff).</param>
/// <param name="Libelle">Libellé tel que saisi.</param>
/// <param name="Type">Type de structure (détermine le niveau et les rattachements permis).</param>
/// <param name="ParentId">Structure parente ; nul pour la racine.</param>
/// <param name="Ordre">Ordre d'affichage parmi les structures sœurs.</param>
/// <param name="EstActif">Désactivée = non supprimée.</param>
/// <param name="Postes">Postes portés par la structure, dans l'ordre du fichier.</param>
/// <param name="Rattachement">Subordonné (sous le parent) ou appui (bande latérale).</param>
/// <param name="Cote">Côté de la bande d'appui.</param>
/// <param name="EmpilementVerticalFeuilles">Empilement vertical des feuilles sous ce nœud.</param>
/// <param name="EstReplie">Sous-arbre réduit à l'affichage.</param>
public sealed record NoeudOrganigramme(
    Guid Id,
    string Sigle,
    string Libelle,
    TypeStructure Type,
    Guid? ParentId,
    int Ordre,
    bool EstActif,
    IReadOnlyList<PosteOrganigramme> Postes,
    Rattachement Rattachement,
    CoteAppui Cote,
    bool EmpilementVerticalFeuilles,
    bool EstReplie);
