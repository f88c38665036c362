using LanbeLia.Contracts.Organigramme;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Application.Mapping;

/// <summary>Conversion entre les formats : schéma de fichier, domaine pur,
/// lignes de base, et la sortie JSON destinée au canevas (UI.Web).</summary>
public static class OrganigrammeMapper
{
    /// <summary>Fichier → domaine : valide ce qui relève de la syntaxe (type
    /// connu), en agrégeant les erreurs plutôt qu'en échouant au premier.</summary>
    public static (IReadOnlyList<NoeudOrganigramme> Noeuds, IReadOnlyList<ErreurOrganigramme> Erreurs) VersDomaine(
        OrganigrammeFichierDto document)
    {
        // Normalising first lets the loop below assume non-null lists, items and strings, so a
        // partial file from another client does not throw.
        document = Normaliser(document);
        var noeuds = new List<NoeudOrganigramme>();
        var erreurs = new List<ErreurOrganigramme>();
        foreach (var n in document.Noeuds)
        {
            // Enum.IsDefined rejects combined or out-of-range values; the int check rejects
            // numeric text such as "3", so only a known type name is accepted.
            if (!Enum.TryParse<TypeStructure>(n.Type, ignoreCase: true, out var type) || !Enum.IsDefined(type)
                // « 0 » passe TryParse<Enum> (parse numérique) : on le refuse pour s'en tenir au nom d'un type connu.
                || int.TryParse(n.Type, out _))
            {
                // The node is skipped but the loop goes on, so one file reports every bad type at
                // once instead of stopping at the first.
                erreurs.Add(new ErreurOrganigramme(n.Id, $"« {n.Sigle} » : type de structure inconnu « {n.Type} »."));
                continue;
            }

            // Valeurs inconnues → valeur neutre côté domaine.
            var rattachement = Enum.TryParse<Rattachement>(n.Rattachement, ignoreCase: true, out var r) && Enum.IsDefined(r) ? r : Rattachement.Subordonne;
            // An unreadable attachment or side, or a number that names no member, falls back to the
            // same neutral values Normaliser uses for empty text, so the two paths agree.
            var cote = Enum.TryParse<CoteAppui>(n.Cote, ignoreCase: true, out var c) && Enum.IsDefined(c) ? c : CoteAppui.Gauche;

            // Postes are mapped with the private overload, which tolerates null code, title and
            // attributions.
            noeuds.Add(new NoeudOrganigramme(
                Id: n.Id,
                Sigle: n.Sigle ?? string.Empty,
                Libelle: n.Libelle ?? string.Empty,
                Type: type,
                ParentId: n.ParentId,
                Ordre: n.Ordre,
                EstActif: n.EstActif,
                Postes: n.Postes.Select(VersDomaine).ToList(),
                Rattachement: rattachement,
                Cote: cote,
                EmpilementVerticalFeuilles: n.EmpilementVerticalFeuilles,
                EstReplie: n.EstReplie));
        }

        // Both lists are returned even when errors exist; the caller decides whether any error
        // blocks the import.
        return (noeuds, erreurs);
    }

    /// <summary>Lignes de base + positions persistées → fichier d'éditeur.
    /// Les structures non positionnées reçoivent la position (0, 0).</summary>
    public static OrganigrammeFichierDto DepuisBase(
        IReadOnlyList<StructureOrganisationnelle> structures,
        IReadOnlyList<PosteEmploi> postes,
        IReadOnlyDictionary<Guid, PositionNoeud> positions)
    {
        // A lookup returns an empty sequence for a structure without posts, so the indexer below
        // never throws.
        var postesParStructure = postes.ToLookup(p => p.StructureId);
        return new OrganigrammeFichierDto
        {
            Titre = "Organigramme — de la stratégie à la tactique",
            MisAJourLe = DateTimeOffset.UtcNow,
            Noeuds = structures
                .OrderBy(s => s.Niveau).ThenBy(s => s.OrdreAffichage).ThenBy(s => s.Sigle)
                .Select(s =>
                {
                    // The sort by level, display order then acronym gives a stable file order, so
                    // saving unchanged data yields the same node order.
                    return new NoeudFichierDto
                    {
                        Id = s.Id,
                        Sigle = s.Sigle,
                        Libelle = s.Libelle,
                        Type = s.TypeStructure.ToString(),
                        ParentId = s.ParentId,
                        Ordre = s.OrdreAffichage,
                        X = positions.TryGetValue(s.Id, out var posX) ? posX.X : 0,
                        Y = positions.TryGetValue(s.Id, out var posY) ? posY.Y : 0,
                        EstActif = s.EstActive,
                        Niveau = s.Niveau,
                        Rattachement = s.Rattachement.ToString(),
                        Cote = s.Cote.ToString(),
                        EmpilementVerticalFeuilles = s.EmpilementVerticalFeuilles,
                        Postes = postesParStructure[s.Id]
                            .OrderBy(x => x.OrdreAffichage).ThenBy(x => x.Code)
                            .Select(VersFichier).ToList(),
                    };
                })
                .ToList(),
        };
    }

    /// <summary>
    /// Error messages already name the acronym and type, so the DTO carries them as they are.
    /// </summary>
    public static ErreurOrganigrammeDto ToDto(ErreurOrganigramme e) => new(e.NoeudId, e.Message);

    /// <summary>Remplit les absences d'un fichier reçu d'un client tiers :
    /// listes ou éléments nuls, textes absents, un rattachement ou un
    /// côté vides doivent être tolérés (valeur neutre), pas
    /// refusés.</summary>
    public static OrganigrammeFichierDto Normaliser(OrganigrammeFichierDto document) => document with
    {
        Titre = document.Titre ?? "Organigramme",
        Noeuds = (document.Noeuds ?? Array.Empty<NoeudFichierDto>()).Where(n => n is not null).Select(n => n with
        {
            Sigle = n.Sigle ?? string.Empty,
            Libelle = n.Libelle ?? string.Empty,
            Type = n.Type ?? string.Empty,
            Rattachement = string.IsNullOrWhiteSpace(n.Rattachement) ? "Subordonne" : n.Rattachement,
            Cote = string.IsNullOrWhiteSpace(n.Cote) ? "Gauche" : n.Cote,
            Postes = (n.Postes ?? Array.Empty<PosteFichierDto>()).Where(p => p is not null).Select(p => p with
            {
                Code = p.Code ?? string.Empty,
                Intitule = p.Intitule ?? string.Empty,
                Attributions = (p.Attributions ?? Array.Empty<string>()).Where(a => a is not null).ToList(),
            }).ToList(),
        }).ToList(),
    };

    /// <summary>
    /// Null attributions become an empty array so domain code can enumerate them without a null
    /// check.
    /// </summary>
    private static PosteOrganigramme VersDomaine(PosteFichierDto p) => new(
        Id: p.Id,
        Code: p.Code ?? string.Empty,
        Intitule: p.Intitule ?? string.Empty,
        EstChefStructure: p.EstChefStructure,
        EstActif: p.EstActif,
        Attributions: p.Attributions ?? Array.Empty<string>(),
        PerimetreLectureNoeudId: p.PerimetreLectureNoeudId);

    /// <summary>
    /// Attributions are stored encoded on the post row and decoded here into the file's list form.
    /// </summary>
    private static PosteFichierDto VersFichier(PosteEmploi p) => new()
    {
        Id = p.Id,
        Code = p.Code,
        Intitule = p.Intitule,
        EstChefStructure = p.EstChefStructure,
        EstActif = p.EstActif,
        Attributions = AttributionsCodec.Lire(p.Attributions),
        PerimetreLectureNoeudId = p.PerimetreLectureStructureId,
    };
}
