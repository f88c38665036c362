/*
 * Checks a flat list of org-chart nodes and gathers every business error instead of stopping at
 * the first. Valider runs, in order, field checks, parent-link checks, a cycle scan, a
 * breadth-first hierarchy build and post checks, and all of them append to one shared error list.
 * Hierarchy levels are computed only when no cycle is found. Otherwise the returned level map
 * stays empty. Lookups by Id use a dictionary that keeps the first node of each Id.
 */
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Models;

namespace LanbeLia.Domain.Organization;

/// <summary>
/// Validation métier d'un organigramme avant remplacement (choix « refuser »). Renvoie TOUTES les erreurs (pas la première seulement).
/// </summary>
public static class OrganigrammeValidation
{
    /// <summary>
    /// Length limits apply to trimmed values, so surrounding spaces do not count toward them.
    /// </summary>
    public const int SigleLongueurMax = 32;
    public const int LibelleLongueurMax = 256;
    public const int CodePosteLongueurMax = 64;

    public static ResultatValidation Valider(IReadOnlyList<NoeudOrganigramme> noeuds)
    {
        var erreurs = new List<ErreurOrganigramme>();
        ValiderChamps(noeuds, erreurs);

        // ToDictionary would throw on a repeated Id, so only the first node of each Id is kept.
        // The duplicate itself is reported by ValiderChamps.
        var parId = noeuds.GroupBy(n => n.Id).Select(g => g.First()).ToDictionary(n => n.Id, n => n);
        ValiderRattachements(noeuds, parId, erreurs);

        var niveaux = new Dictionary<Guid, int>();
        // Levels are built only when no cycle was found. Otherwise niveaux is returned empty,
        // while the post checks still run.
        if (!ContientCycle(noeuds, parId, erreurs))
        {
            ValiderHierarchie(noeuds, parId, niveaux, erreurs);
        }

        ValiderPostes(noeuds, parId, erreurs);
        return new ResultatValidation(erreurs, niveaux);
    }

    private static void ValiderChamps(IReadOnlyList<NoeudOrganigramme> noeuds, List<ErreurOrganigramme> erreurs)
    {
        // One error per repeated Id, attached to that Id.
        foreach (var doublon in noeuds.GroupBy(n => n.Id).Where(g => g.Count() > 1))
        {
            erreurs.Add(new ErreurOrganigramme(doublon.Key, $"Identifiant en double : {doublon.Key}."));
        }

        // Sigles are compared trimmed and case-insensitively, so « DGA » and « dga » form one
        // group of two and give one error on the first node. Blank sigles are left to the per-node
        // check below.
        foreach (var doublon in noeuds
            .Where(n => !string.IsNullOrWhiteSpace(n.Sigle))
            .GroupBy(n => n.Sigle.Trim(), StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1))
        {
            erreurs.Add(new ErreurOrganigramme(
                doublon.First().Id,
                $"Sigle en double : « {doublon.Key} »."));
        }

        foreach (var noeud in noeuds)
        {
            if (string.IsNullOrWhiteSpace(noeud.Sigle) || noeud.Sigle.Trim().Length > SigleLongueurMax)
            {
                erreurs.Add(new ErreurOrganigramme(noeud.Id, $"Sigle obligatoire (au plus {SigleLongueurMax} caractères)."));
            }

            if (string.IsNullOrWhiteSpace(noeud.Libelle) || noeud.Libelle.Trim().Length > LibelleLongueurMax)
            {
                erreurs.Add(new ErreurOrganigramme(noeud.Id, $"« {noeud.Sigle} » : libellé obligatoire (au plus {LibelleLongueurMax} caractères)."));
            }
        }
    }

    private static void ValiderRattachements(
        IReadOnlyList<NoeudOrganigramme> noeuds,
        IReadOnlyDictionary<Guid, NoeudOrganigramme> parId,
        List<ErreurOrganigramme> erreurs)
    {
        foreach (var noeud in noeuds)
        {
            if (noeud.ParentId is { } parentId)
            {
                // An unknown parent ends this node's checks, so no activity or root-type error is
                // added for it.
                if (!parId.ContainsKey(parentId))
                {
                    erreurs.Add(new ErreurOrganigramme(noeud.Id, $"« {noeud.Sigle} » : structure parente introuvable dans le fichier."));
                    continue;
                }

                // An inactive node under an active parent is allowed; only an active node under an
                // inactive parent is refused.
                if (noeud.EstActif && !parId[parentId].EstActif)
                {
                    erreurs.Add(new ErreurOrganigramme(noeud.Id, $"« {noeud.Sigle} » est active sous une structure inactive (« {parId[parentId].Sigle} ») : désactivez-la aussi."));
                    continue;
                }
            }

            // A parentless node must be a Ministère. A node whose parent Id is absent from the
            // list is not checked here.
            if (noeud.ParentId is null && noeud.Type != TypeStructure.Ministere)
            {
                erreurs.Add(new ErreurOrganigramme(noeud.Id, $"« {noeud.Sigle} » : seule une structure de type Ministère peut être sans parent."));
            }
        }
    }

    private static bool ContientCycle(
        IReadOnlyList<NoeudOrganigramme> noeuds,
        IReadOnlyDictionary<Guid, NoeudOrganigramme> parId,
        List<ErreurOrganigramme> erreurs)
    {
        foreach (var noeud in noeuds)
        {
            // The start node is seeded into vus, and the parent chain is followed until it ends or
            // reaches an Id outside the list. Meeting an Id twice, as in A→B→A, marks a cycle. The
            // first cycle found ends the scan, so at most one cycle error is reported.
            var vus = new HashSet<Guid> { noeud.Id };
            Guid? courant = noeud.ParentId;
            while (courant is { } id && parId.TryGetValue(id, out var parent))
            {
                if (!vus.Add(id))
                {
                    erreurs.Add(new ErreurOrganigramme(noeud.Id, $"« {noeud.Sigle} » : boucle dans les rattachements (une structure ne peut pas dépendre d'elle-même)."));
                    return true;
                }

                courant = parent.ParentId;
            }
        }

        return false;
    }

    private static void ValiderHierarchie(
        IReadOnlyList<NoeudOrganigramme> noeuds,
        IReadOnlyDictionary<Guid, NoeudOrganigramme> parId,
        Dictionary<Guid, int> niveaux,
        List<ErreurOrganigramme> erreurs)
    {
        // Children are grouped by parent Id; an Id with no children yields an empty sequence.
        var enfantsParId = noeuds.Where(n => n.ParentId is not null).ToLookup(n => n.ParentId!.Value);
        // Roots are parentless nodes and nodes whose parent is absent from the list; they start
        // with a null parent.
        var queue = new Queue<(NoeudOrganigramme Noeud, Models.StructureOrganisationnelle? Parent)>(
            noeuds.Where(n => n.ParentId is null || !parId.ContainsKey(n.ParentId.Value)).Select(n => (n, (Models.StructureOrganisationnelle?)null)));

        while (queue.Count > 0)
        {
            var (noeud, parent) = queue.Dequeue();
            // A node refused by the rules gets no level, and its children are never enqueued. Its
            // whole subtree is therefore left without levels or hierarchy checks.
            var structure = VersStructure(noeud, parent, erreurs);
            if (structure is null)
            {
                continue;
            }

            niveaux[noeud.Id] = structure.Niveau;
            foreach (var enfant in enfantsParId[noeud.Id])
            {
                queue.Enqueue((enfant, structure));
            }
        }
    }

    private static Models.StructureOrganisationnelle? VersStructure(
        NoeudOrganigramme noeud,
        Models.StructureOrganisationnelle? parent,
        List<ErreurOrganigramme> erreurs)
    {
        try
        {
            // The level comes from HierarchyRules using the parent structure already built.
            // Parent-child compatibility is checked only for non-root nodes. Any DomainException
            // becomes an error carrying its message.
            var structure = new Models.StructureOrganisationnelle
            {
                Id = noeud.Id,
                Sigle = noeud.Sigle,
                TypeStructure = noeud.Type,
                ParentId = noeud.ParentId,
                Niveau = HierarchyRules.NiveauPour(noeud.Type, parent),
                Rattachement = noeud.Rattachement,
                Cote = noeud.Cote,
                EmpilementVerticalFeuilles = noeud.EmpilementVerticalFeuilles,
            };

            if (parent is not null)
            {
                HierarchyRules.EnsureValidParentChild(parent, structure);
            }

            return structure;
        }
        catch (Exceptions.DomainException exception)
        {
            erreurs.Add(new ErreurOrganigramme(noeud.Id, $"« {noeud.Sigle} » : {exception.Message}"));
            return null;
        }
    }

    private static void ValiderPostes(
        IReadOnlyList<NoeudOrganigramme> noeuds,
        IReadOnlyDictionary<Guid, NoeudOrganigramme> parId,
        List<ErreurOrganigramme> erreurs)
    {
        // Posts of all nodes are flattened, so duplicate codes and Ids are found across the whole
        // chart, not just within one node.
        var tousLesPostes = noeuds
            .SelectMany(n => n.Postes.Select(p => (Noeud: n, Poste: p)))
            .ToList();

        foreach (var doublon in tousLesPostes
            .Where(x => !string.IsNullOrWhiteSpace(x.Poste.Code))
            .GroupBy(x => x.Poste.Code.Trim(), StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1))
        {
            erreurs.Add(new ErreurOrganigramme(
                doublon.First().Noeud.Id,
                $"Code de poste en double : « {doublon.Key} »."));
        }

        foreach (var doublon in tousLesPostes.GroupBy(x => x.Poste.Id).Where(g => g.Count() > 1))
        {
            erreurs.Add(new ErreurOrganigramme(doublon.First().Noeud.Id, $"Identifiant de poste en double : {doublon.Key}."));
        }

        foreach (var (noeud, poste) in tousLesPostes)
        {
            if (string.IsNullOrWhiteSpace(poste.Code) || poste.Code.Trim().Length > CodePosteLongueurMax)
            {
                erreurs.Add(new ErreurOrganigramme(noeud.Id, $"« {noeud.Sigle} » : code de poste obligatoire (au plus {CodePosteLongueurMax} caractères)."));
            }

            if (string.IsNullOrWhiteSpace(poste.Intitule))
            {
                erreurs.Add(new ErreurOrganigramme(noeud.Id, $"« {noeud.Sigle} » : intitulé du poste « {poste.Code} » obligatoire."));
            }

            if (poste.PerimetreLectureNoeudId is { } perimetre
                && !EstSurLaMemeBranche(noeud.Id, perimetre, parId))
            {
                erreurs.Add(new ErreurOrganigramme(noeud.Id, $"« {poste.Code} » : le périmètre de lecture doit être la structure du poste, un de ses ancêtres ou de ses subordonnés."));
            }
        }
    }

    private static bool EstSurLaMemeBranche(Guid a, Guid b, IReadOnlyDictionary<Guid, NoeudOrganigramme> parId)
    {
        // A perimeter pointing outside the list is refused. The node Id a always comes from the
        // list.
        if (!parId.ContainsKey(b))
        {
            return false;
        }

        // Both directions are tried. For a post on B whose perimeter is its parent A,
        // EstAncetre(B, A) fails and EstAncetre(A, B) succeeds on the first step.
        return a == b || EstAncetre(a, b, parId) || EstAncetre(b, a, parId);
    }

    private static bool EstAncetre(Guid ancetre, Guid descendant, IReadOnlyDictionary<Guid, NoeudOrganigramme> parId)
    {
        // Walks up from the descendant's parent. vus stops the walk on a loop, which matters
        // because the post checks still run when a cycle was found.
        var vus = new HashSet<Guid>();
        Guid? courant = parId.TryGetValue(descendant, out var noeud) ? noeud.ParentId : null;
        while (courant is { } id)
        {
            if (!vus.Add(id))
            {
                return false;
            }

            if (id == ancetre)
            {
                return true;
            }

            // The walk ends when an Id is not in the list or has no parent.
            courant = parId.TryGetValue(id, out var parent) ? parent.ParentId : null;
        }

        return false;
    }
}
