using LanbeLia.Domain.Models;

namespace LanbeLia.Domain.Organization;

/// <summary>
/// Calcul du diff entre le fichier Organigrammes importé et l'état courant :
/// structures à créer/mettre à jour/désactiver et postes Fiches. Les structures
/// et postes ABSENTS du fichier ne sont jamais supprimés — ils sont SIGNALÉS
/// (jamais automatique) car des données métier y sont historiquement rattachées.
/// Pur (sans EF) : testable unitairement.
/// </summary>
public static class OrganigrammeDiff
{
    public static PlanImport Calculer(
        IReadOnlyList<StructureOrganisationnelle> structuresExistantes,
        IReadOnlyList<PosteEmploi> postesExistants,
        IReadOnlyList<NoeudOrganigramme> noeuds,
        IReadOnlyDictionary<Guid, int> niveaux)
    {
        // ToDictionary throws on a duplicate Id, so the existing structures must have unique
        // identifiers; the same holds for existing positions below.
        var parId = structuresExistantes.ToDictionary(s => s.Id);

        // Structures du fichier, projetées (niveau calculé à la validation),
        // parents d'abord (ordre du parcours : racine puis enfants).
        var structuresFichier = noeuds
            .OrderBy(n => niveaux.GetValueOrDefault(n.Id))
            .Select(n => VersStructure(n, niveaux.GetValueOrDefault(n.Id)))
            .ToList();

        // Creation lists keep the level order, so parents precede their children.
        var structuresACreer = structuresFichier.Where(s => !parId.ContainsKey(s.Id)).ToList();
        var structuresAMettreAJour = structuresFichier
            .Where(s => parId.TryGetValue(s.Id, out var a) && Differe(a, s))
            .ToList();

        // A structure is an orphan only if active and absent from the file; an inactive absent one
        // is not flagged again.
        var idsFichier = noeuds.Select(n => n.Id).ToHashSet();
        var structuresOrphelines = structuresExistantes
            .Where(s => s.EstActive && !idsFichier.Contains(s.Id))
            .Select(s => s.Id)
            .ToList();

        var (postesACreer, postesAMettreAJour, posteOrphelins) = CalculerPostes(postesExistants, noeuds);

        return new PlanImport(
            structuresACreer,
            structuresAMettreAJour,
            structuresOrphelines,
            postesACreer,
            postesAMettreAJour,
            posteOrphelins);
    }

    // Un nœud peut porter plusieurs postes : chacun est un poste indépendant
    // (PosteEmploi.Id = identifiant stable du poste). Les postes orphelins
    // restent signalés, jamais supprimés automatiquement.
    private static (List<PosteEmploi> aCreer, List<PosteEmploi> aMettreAJour, List<Guid> orphelins)
        CalculerPostes(IReadOnlyList<PosteEmploi> postesExistants, IReadOnlyList<NoeudOrganigramme> noeuds)
    {
        // ToDictionary throws if two existing positions share an Id.
        var existants = postesExistants.ToDictionary(p => p.Id);
        // Display order is the 1-based rank of the position within its node, so reordering
        // positions in the file marks every shifted position for update.
        var postesFichier = noeuds
            .SelectMany(n => n.Postes.Select((p, i) => VersPoste(p, n, i + 1)))
            .ToList();
        var aCreer = postesFichier.Where(p => !existants.ContainsKey(p.Id)).ToList();
        var aMettreAJour = postesFichier
            .Where(p => existants.TryGetValue(p.Id, out var a) && Differe(a, p))
            .ToList();
        // Orphans are judged against file positions, so a position moved to another node is
        // updated, not flagged.
        var idsFichier = postesFichier.Select(p => p.Id).ToHashSet();
        var orphelins = postesExistants
            .Where(p => p.EstActif && !idsFichier.Contains(p.Id))
            .Select(p => p.Id)
            .ToList();
        return (aCreer, aMettreAJour, orphelins);
    }

    /// <summary>
    /// Nodes without a computed level get level 0 here and in the sort.
    /// </summary>
    private static StructureOrganisationnelle VersStructure(NoeudOrganigramme n, int niveau) => new()
    {
        Id = n.Id,
        Sigle = n.Sigle.Trim().ToUpperInvariant(),
        Libelle = n.Libelle.Trim(),
        TypeStructure = n.Type,
        Niveau = niveau,
        ParentId = n.ParentId,
        EstActive = n.EstActif,
        OrdreAffichage = n.Ordre,
        // Positionnement par croquis.
        Rattachement = n.Rattachement,
        Cote = n.Cote,
        EmpilementVerticalFeuilles = n.EmpilementVerticalFeuilles
    };

    private static PosteEmploi VersPoste(PosteOrganigramme p, NoeudOrganigramme noeud, int ordre) => new()
    {
        Id = p.Id,
        Code = p.Code.Trim().ToUpperInvariant(),
        Intitule = p.Intitule.Trim(),
        StructureId = noeud.Id,
        PerimetreLectureStructureId = p.PerimetreLectureNoeudId,
        EstChefStructure = p.EstChefStructure,
        Attributions = AttributionsCodec.Ecrire(p.Attributions),
        // Un poste sur un nœud désactivé est traité comme inactif.
        EstActif = p.EstActif && noeud.EstActif,
        OrdreAffichage = ordre
    };

    /// <summary>
    /// Compares the normalised file projection with stored values, so a sigle differing only by
    /// case or surrounding spaces in the file does not count as a change.
    /// </summary>
    private static bool Differe(StructureOrganisationnelle a, StructureOrganisationnelle b) =>
        a.Sigle != b.Sigle || a.Libelle != b.Libelle || a.TypeStructure != b.TypeStructure ||
        a.Niveau != b.Niveau || a.ParentId != b.ParentId || a.EstActive != b.EstActive ||
        a.OrdreAffichage != b.OrdreAffichage || a.Rattachement != b.Rattachement ||
        a.Cote != b.Cote || a.EmpilementVerticalFeuilles != b.EmpilementVerticalFeuilles;

    /// <summary>
    /// Attributions are compared in their encoded form, so two encodings of the same content still
    /// count as a change.
    /// </summary>
    private static bool Differe(PosteEmploi a, PosteEmploi b) =>
        a.Code != b.Code || a.Intitule != b.Intitule || a.StructureId != b.StructureId ||
        a.PerimetreLectureStructureId != b.PerimetreLectureStructureId ||
        a.EstChefStructure != b.EstChefStructure || a.Attributions != b.Attributions ||
        a.EstActif != b.EstActif || a.OrdreAffichage != b.OrdreAffichage;
}
