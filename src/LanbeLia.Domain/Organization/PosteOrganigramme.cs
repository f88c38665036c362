namespace LanbeLia.Domain.Organization;

/// <summary>
/// Poste porté par une structure d'un organigramme importé, côté domaine pur (sans EF).
/// </summary>
/// <param name="Id">Identifiant stable du poste (PosteEmploi.Id).</param>
/// <param name="Code">Code du poste tel que saisi (normalisé lors du diff).</param>
/// <param name="Intitule">Intitulé du poste.</param>
/// <param name="EstChefStructure">Vrai pour le chef de la structure.</param>
/// <param name="EstActif">Un poste sur un nœud désactivé est traité comme inactif.</param>
/// <param name="Attributions">Fonctions rattachées, encodées par <see cref="AttributionsCodec"/> à l'enregistrement.</param>
/// <param name="PerimetreLectureNoeudId">Nœud définissant le périmètre de lecture du poste ; nul si aucun.</param>
public sealed record PosteOrganigramme(
    Guid Id,
    string Code,
    string Intitule,
    bool EstChefStructure,
    bool EstActif,
    IReadOnlyList<string> Attributions,
    Guid? PerimetreLectureNoeudId);
