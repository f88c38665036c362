namespace LanbeLia.Domain.Organization;

/// <summary>
/// Positions (curseur en haut à gauche de la carte) des nœuds d'un organigramme,
/// pour un arbre de largeur variable : chaque nœud reçoit une largeur de sous-arbre
/// (la place que ses descendants occupent) et se centre au-dessus de ses enfants,
/// de sorte qu'aucun arbre ne soit coupé ni ne chevauche ses voisins.
/// Pur et sans état.
/// </summary>
public static class OrganigrammeLayout
{
    /// <summary>
    /// This overload treats every node as a subordinate with no collapsed branch.
    /// </summary>
    public static IReadOnlyDictionary<Guid, PositionNoeud> Calculer(
        IReadOnlyList<(Guid Id, Guid? ParentId, int Ordre, string Sigle)> noeuds,
        OptionsDisposition? options = null)
        => Calculer(noeuds.Select(n => new NoeudDisposition(n.Id, n.ParentId, n.Ordre, n.Sigle, false)).ToList(), null, options);

    public static IReadOnlyDictionary<Guid, PositionNoeud> Calculer(
        IReadOnlyList<NoeudDisposition> noeuds,
        IReadOnlySet<Guid>? replies = null,
        OptionsDisposition? options = null)
    {
        // These defaults apply when no options are passed.
        var o = options ?? new OptionsDisposition(200, 84, 24, 64, 24, 40, 28);
        var visibles = FiltrerVisibles(noeuds, replies);
        var ids = visibles.Select(n => n.Id).ToHashSet();
        var parId = visibles.ToDictionary(n => n.Id);
        var enfantsSubordonnes = visibles
            .Where(n => n.ParentId is { } p && ids.Contains(p) && !n.EstAppui)
            .GroupBy(n => n.ParentId!.Value)
            .ToDictionary(
                g => g.Key,
                g => g.OrderBy(n => n.Ordre).ThenBy(n => n.Sigle, StringComparer.OrdinalIgnoreCase).ToList());
        var enfantsAppui = visibles
            .Where(n => n.ParentId is { } p && ids.Contains(p) && n.EstAppui)
            .GroupBy(n => n.ParentId!.Value)
            .ToDictionary(
                g => g.Key,
                g => g.OrderBy(n => n.Ordre).ThenBy(n => n.Sigle, StringComparer.OrdinalIgnoreCase).ToList());
        // A node is a root when it has no parent or its parent is not among the visible nodes.
        // Hidden nodes are removed together with their whole branch, so this catches parents
        // missing from the input. Ordering is by Ordre, then Sigle ignoring case, as for siblings.
        var racines = visibles
            .Where(n => n.ParentId is not { } p || !ids.Contains(p))
            .OrderBy(n => n.Ordre).ThenBy(n => n.Sigle, StringComparer.OrdinalIgnoreCase)
            .Select(n => n.Id)
            .ToList();

        var largeurs = new Dictionary<Guid, double>();
        var hauteursSousArbre = new Dictionary<Guid, double>();
        foreach (var r in racines)
            CalculerLargeur(
                r,
                enfantsSubordonnes,
                enfantsAppui,
                largeurs,
                hauteursSousArbre,
                o,
                [],
                parId);
        // Nodes on a cycle always have a visible parent, so none of them becomes a root and none
        // gets measured. A count below the number of visible nodes therefore signals a cycle that
        // no root reaches.
        if (largeurs.Count != ids.Count)
            throw new Exceptions.DomainException("Cycle détecté dans l'organigramme : disposition impossible.");

        var positions = new Dictionary<Guid, PositionNoeud>();
        var curseur = o.Marge;
        foreach (var r in racines)
        {
            Placer(r, curseur, o.Marge, enfantsSubordonnes, enfantsAppui, largeurs, hauteursSousArbre, positions, o, parId);
            // Top-level trees are laid out left to right, each taking its full subtree width plus
            // one horizontal gap.
            curseur += largeurs[r] + o.EcartHorizontal;
        }
        return positions;
    }

    private static List<NoeudDisposition> FiltrerVisibles(
        IReadOnlyList<NoeudDisposition> noeuds,
        IReadOnlySet<Guid>? replies)
    {
        // Without collapsed nodes, every input node is visible.
        if (replies is null || replies.Count == 0)
            return [.. noeuds];

        var enfantsParParent = noeuds
            .Where(n => n.ParentId is not null)
            .ToLookup(n => n.ParentId!.Value);
        var masques = new HashSet<Guid>();
        foreach (var racineReplie in replies)
        {
            var file = new Queue<Guid>();
            // The collapsed node itself stays visible. Only its descendants are hidden.
            foreach (var enfant in enfantsParParent[racineReplie])
                file.Enqueue(enfant.Id);

            while (file.Count > 0)
            {
                var id = file.Dequeue();
                // A node already hidden is skipped. This keeps overlapping collapsed branches, or
                // a cycle, from being walked again forever.
                if (!masques.Add(id))
                    continue;
                foreach (var enfant in enfantsParParent[id])
                    file.Enqueue(enfant.Id);
            }
        }

        return [.. noeuds.Where(n => !masques.Contains(n.Id))];
    }

    /// <summary>
    /// Largeur de sous-arbre d'un nœud : la plus grande de sa carte et de l'empan
    /// de ses enfants (bande d'appui plus arbres subordonnés), plus une bande d'appui
    /// de part et d'autre pour les nœuds « Appui Direction Générale » (CDC §5.2).
    /// </summary>
    private static double CalculerLargeur(
        Guid id,
        IReadOnlyDictionary<Guid, List<NoeudDisposition>> enfantsSubordonnes,
        IReadOnlyDictionary<Guid, List<NoeudDisposition>> enfantsAppui,
        Dictionary<Guid, double> largeurs,
        Dictionary<Guid, double> hauteursSousArbre,
        OptionsDisposition o,
        HashSet<Guid> chemin,
        IReadOnlyDictionary<Guid, NoeudDisposition> parId)
    {
        // The path set catches a node that reaches itself through its own descendants. The width
        // check catches a node reached a second time. Either case means the structure is not a
        // tree.
        if (!chemin.Add(id) || largeurs.ContainsKey(id))
            throw new Exceptions.DomainException("Cycle détecté dans l'organigramme : disposition impossible.");
        var noeud = parId[id];
        var hauteurCarte = noeud.HauteurCarte > 0 ? noeud.HauteurCarte : o.HauteurCarte;
        var largeurAppuiGauche = LargeurBandeAppui(id, true, enfantsAppui, enfantsSubordonnes, largeurs, hauteursSousArbre, o, chemin, parId);
        var largeurAppuiDroite = LargeurBandeAppui(id, false, enfantsAppui, enfantsSubordonnes, largeurs, hauteursSousArbre, o, chemin, parId);
        double largeurEnfants;
        double hauteurSousArbreEnfants = 0;
        if (enfantsSubordonnes.TryGetValue(id, out var kids) && kids.Count > 0)
        {
            // Stacking applies only when every subordinate child is a leaf with no support
            // children. Otherwise the normal side-by-side layout is used. Placer must test the
            // same condition.
            if (noeud.EmpilementVerticalFeuilles && kids.All(e =>
                    !enfantsSubordonnes.ContainsKey(e.Id)
                    && !enfantsAppui.ContainsKey(e.Id)))
            {
                foreach (var enfant in kids)
                    CalculerLargeur(enfant.Id, enfantsSubordonnes, enfantsAppui, largeurs, hauteursSousArbre, o, chemin, parId);

                // Colonne décalée sous le parent :
                // retrait horizontal tenu + empilement vertical resserré entre cartes.
                const double facteurEmpilement = 0.35;
                // The stacked column is one card wide, shifted right by the indent. Its width
                // therefore does not depend on how many leaves it holds.
                largeurEnfants = o.LargeurCarte + o.RetraitEmpilement;
                // The column height is the card heights plus a tightened gap of 0.35 ×
                // EcartVertical between consecutive cards, with no gap after the last card.
                // Example: three 84-high cards with a vertical gap of 64 give 3×84 + 2×22.4 =
                // 296.8.
                hauteurSousArbreEnfants = kids.Sum(enfant =>
                    (enfant.HauteurCarte > 0 ? enfant.HauteurCarte : o.HauteurCarte)
                    + o.EcartVertical * facteurEmpilement) - (o.EcartVertical * facteurEmpilement);
            }
            else
            {
                // Subordinate subtrees sit side by side with one horizontal gap between
                // neighbours. Example: widths 200 and 424 with gap g give 624 + g.
                largeurEnfants = kids.Sum(e => CalculerLargeur(e.Id, enfantsSubordonnes, enfantsAppui, largeurs, hauteursSousArbre, o, chemin, parId))
                               + o.EcartHorizontal * (kids.Count - 1);
                hauteurSousArbreEnfants = kids.Max(e => hauteursSousArbre[e.Id]);
            }
        }
        else
            largeurEnfants = o.LargeurCarte;
        chemin.Remove(id);
        // A node is never narrower than its own card, even when its bands and children are
        // narrower.
        var largeur = Math.Max(o.LargeurCarte, largeurAppuiGauche + largeurEnfants + largeurAppuiDroite);
        largeurs[id] = largeur;
        var hAppui = HauteurBandeAppui(id, enfantsAppui, hauteursSousArbre, o);
        // The vertical gap is added only when there are children below the card. A leaf's height
        // is just its card height.
        hauteursSousArbre[id] = hauteurCarte
                                + (hauteurSousArbreEnfants > 0 ? o.EcartVertical + hauteurSousArbreEnfants : 0)
                                + hAppui;
        return largeur;
    }

    private static double LargeurBandeAppui(
        Guid parentId, bool gauche,
        IReadOnlyDictionary<Guid, List<NoeudDisposition>> enfantsAppui,
        IReadOnlyDictionary<Guid, List<NoeudDisposition>> enfantsSubordonnes,
        Dictionary<Guid, double> largeurs, Dictionary<Guid, double> hauteursSousArbre,
        OptionsDisposition o, HashSet<Guid> chemin, IReadOnlyDictionary<Guid, NoeudDisposition> parId)
    {
        if (!enfantsAppui.TryGetValue(parentId, out var kids)) return 0;
        var cote = kids.Where(a => a.CoteGauche == gauche).ToList();
        if (cote.Count == 0) return 0;
        foreach (var a in cote)
            CalculerLargeur(a.Id, enfantsSubordonnes, enfantsAppui, largeurs, hauteursSousArbre, o, chemin, parId);
        return LargeurBande(cote, largeurs, o);
    }

    /// <summary>
    /// Width of one side's support band: its subtrees side by side, half a horizontal gap apart as
    /// Placer lays them, plus the support gap. An empty side takes no room.
    /// </summary>
    private static double LargeurBande(
        IReadOnlyCollection<NoeudDisposition> cote, IReadOnlyDictionary<Guid, double> largeurs, OptionsDisposition o)
        => cote.Count == 0 ? 0 : cote.Sum(a => largeurs[a.Id]) + (o.EcartHorizontal * 0.5) * (cote.Count - 1) + o.EcartAppui;

    private static double HauteurBandeAppui(
        Guid parentId, IReadOnlyDictionary<Guid, List<NoeudDisposition>> enfantsAppui,
        IReadOnlyDictionary<Guid, double> hauteursSousArbre, OptionsDisposition o)
    {
        return 0;
    }

    private static void Placer(
        Guid id, double debut, double y,
        IReadOnlyDictionary<Guid, List<NoeudDisposition>> enfantsSubordonnes,
        IReadOnlyDictionary<Guid, List<NoeudDisposition>> enfantsAppui,
        IReadOnlyDictionary<Guid, double> largeurs, IReadOnlyDictionary<Guid, double> hauteursSousArbre,
        Dictionary<Guid, PositionNoeud> positions, OptionsDisposition o,
        IReadOnlyDictionary<Guid, NoeudDisposition> parId)
    {
        var noeud = parId[id];
        var largeur = largeurs[id];
        var hauteurCarte = noeud.HauteurCarte > 0 ? noeud.HauteurCarte : o.HauteurCarte;
        // Bandes d'appui latérales (CDC §5.2) : la Direction Générale s'élargit à gauche et à droite de
        // l'arbre subordonné ; les nœuds d'appui sont centrés verticalement sur la Direction Générale.
        var appuiGauche = enfantsAppui.TryGetValue(id, out var ag) ? ag.Where(a => a.CoteGauche).ToList() : [];
        var appuiDroite = enfantsAppui.TryGetValue(id, out var ad) ? ad.Where(a => !a.CoteGauche).ToList() : [];
        double larGauche = LargeurBande(appuiGauche, largeurs, o);
        double larDroite = LargeurBande(appuiDroite, largeurs, o);
        // Subordinate children use only the space left between the two support bands.
        var debutEnfants = debut + larGauche;
        var largEnfants = largeur - larGauche - larDroite;
        // The card is centred in that same space, as its subordinates are. Example: width 624 with
        // a 200-wide card and a 224-wide left band only gives x = debut + 224 + 100.
        var x = debutEnfants + (largEnfants - o.LargeurCarte) / 2;
        positions[id] = new PositionNoeud(x, y);

        // Support nodes start half a card-plus-gap below the parent's top, so they sit level with
        // the middle of the parent card.
        var yEnfant = y + (hauteurCarte + o.EcartVertical) / 2;

        double curseurGauche = debut;
        foreach (var a in appuiGauche)
        {
            Placer(a.Id, curseurGauche, yEnfant, enfantsSubordonnes, enfantsAppui, largeurs, hauteursSousArbre, positions, o, parId);
            curseurGauche += largeurs[a.Id] + (o.EcartHorizontal * 0.5);
        }

        // The right band is aligned to the right edge of the subtree, so it mirrors the left band.
        double debutDroite = debut + largeur - larDroite;
        foreach (var a in appuiDroite)
        {
            Placer(a.Id, debutDroite, yEnfant, enfantsSubordonnes, enfantsAppui, largeurs, hauteursSousArbre, positions, o, parId);
            debutDroite += largeurs[a.Id] + (o.EcartHorizontal * 0.5);
        }

        if (!enfantsSubordonnes.TryGetValue(id, out var kids) || kids.Count == 0) return;
        var yS = y + hauteurCarte + o.EcartVertical;

        if (noeud.EmpilementVerticalFeuilles && kids.All(e =>
                !enfantsSubordonnes.ContainsKey(e.Id)
                && !enfantsAppui.ContainsKey(e.Id)))
        {
            var yFeuille = yS;
            // The card and its indented column share the width reserved for them: the card goes to
            // the left edge of that space instead of its centre, so the leaves end at its right edge.
            x = debutEnfants;
            positions[id] = new PositionNoeud(x, y);
            foreach (var enfant in kids)
            {
                // Stacked leaves have no descendants, so they are positioned directly, indented
                // from the parent card's left edge, without recursing.
                positions[enfant.Id] = new PositionNoeud(x + o.RetraitEmpilement, yFeuille);
                yFeuille += (enfant.HauteurCarte > 0 ? enfant.HauteurCarte : o.HauteurCarte)
                          + (o.EcartVertical * 0.35);
            }
            return;
        }

        var largTotalE = kids.Sum(e => largeurs[e.Id]) + o.EcartHorizontal * (kids.Count - 1);
        // Children are centred in that space. When the node's own card is the wider of the two,
        // the children end up centred under the parent.
        var xE = debutEnfants + (largEnfants - largTotalE) / 2;
        foreach (var e in kids)
        {
            Placer(e.Id, xE, yS, enfantsSubordonnes, enfantsAppui, largeurs, hauteursSousArbre, positions, o, parId);
            xE += largeurs[e.Id] + o.EcartHorizontal;
        }
    }
}
