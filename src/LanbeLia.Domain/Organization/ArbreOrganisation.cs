using LanbeLia.Domain.Exceptions;

namespace LanbeLia.Domain.Organization;

/// <summary>
/// Vue en mémoire d'un organigramme : résolution des ancêtres/descendants
/// et détection de cycle, sans accès base de données. Racine = parent nul.
/// </summary>
public sealed class ArbreOrganisation
{
    private readonly Dictionary<Guid, Guid?> _parents;
    private readonly ILookup<Guid, Guid> _enfants;

    /// <summary>
    /// Duplicate identifiers and any cycle throw at construction, so every walk up the parent chain
    /// afterwards terminates.
    /// </summary>
    public ArbreOrganisation(IEnumerable<(Guid Id, Guid? ParentId)> noeuds)
    {
        _parents = new Dictionary<Guid, Guid?>();
        foreach (var (id, parentId) in noeuds)
        {
            if (!_parents.TryAdd(id, parentId))
                throw new DomainException($"Structure en double dans l'arbre : {id}.");
        }

        // Parents that are not themselves nodes are kept as keys here; their children are
        // reachable only through them.
        _enfants = _parents
            .Where(kv => kv.Value is not null)
            .ToLookup(kv => kv.Value!.Value, kv => kv.Key);

        // Each node is checked separately, so this costs up to the depth per node.
        foreach (var id in _parents.Keys)
            EnsureSansCycle(id);
    }

    public bool Contient(Guid id) => _parents.ContainsKey(id);

    /// <summary>Vrai si <paramref name="ancetre"/> est un ancêtre strict de <paramref name="descendant"/>.</summary>
    public bool EstAncetreStrict(Guid ancetre, Guid descendant)
    {
        // An unknown descendant has no parent here, so the result is false rather than an error.
        var cursor = ParentDe(descendant);
        while (cursor is not null)
        {
            if (cursor == ancetre)
                return true;
            cursor = ParentDe(cursor.Value);
        }

        return false;
    }

    /// <summary>Vrai si <paramref name="cible"/> est la racine ou un descendant de <paramref name="racine"/> (sécurité 1 : perspective).</summary>
    public bool EstDansSousArbre(Guid racine, Guid cible) =>
        racine == cible || EstAncetreStrict(racine, cible);

    /// <summary>La structure et ses descendants ; vide si l'identifiant est inconnu.</summary>
    public IReadOnlySet<Guid> SousArbre(Guid racine)
    {
        var result = new HashSet<Guid>();
        if (!Contient(racine))
            return result;

        var file = new Queue<Guid>();
        file.Enqueue(racine);
        while (file.Count > 0)
        {
            var courant = file.Dequeue();
            // The set doubles as a visited guard, though with cycles rejected at construction each
            // node is reached once.
            if (!result.Add(courant))
                continue;
            foreach (var enfant in _enfants[courant])
                file.Enqueue(enfant);
        }

        return result;
    }

    /// <summary>
    /// Unknown identifiers and roots both yield null, so callers cannot tell them apart.
    /// </summary>
    private Guid? ParentDe(Guid id) => _parents.TryGetValue(id, out var parent) ? parent : null;

    private void EnsureSansCycle(Guid depart)
    {
        // The starting node is seeded so a chain leading back to it is detected as a cycle.
        var visites = new HashSet<Guid> { depart };
        var cursor = ParentDe(depart);
        while (cursor is not null)
        {
            if (!visites.Add(cursor.Value))
                throw new DomainException($"Cycle détecté dans l'organigramme autour de la structure {cursor}.");
            cursor = ParentDe(cursor.Value);
        }
    }
}
