/*
 * Exercises the org-chart pipeline. OrganigrammeValidation.Valider checks a flat list of nodes and
 * computes their levels, and OrganigrammeDiff.Calculer turns nodes plus those levels into a plan
 * against the existing structures and posts. OrganigrammeLayout.Calculer places the cards for
 * display. The diff tests feed Valider's Niveaux straight into Calculer, so the plan is computed
 * on a validated tree. Nodes come from N and posts from P with random ids, so tests link parents
 * by id and use `with` to rewrite one field at a time.
 */
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Tests.Domain;

public sealed class OrganigrammeTests
{
    /// <summary>
    /// Builds a node with a fresh id, a label derived from the sigle, display order 0, subordinate
    /// attachment and left support side. The parent is only referenced by its id, so nodes can be
    /// listed in any order.
    /// </summary>
    private static NoeudOrganigramme N(string sigle, TypeStructure type, NoeudOrganigramme? parent, params PosteOrganigramme[] postes)
        => new(Guid.NewGuid(), sigle, "Libellé " + sigle, type, parent?.Id, 0, true, postes,
            Rattachement.Subordonne, CoteAppui.Gauche, true, false);

    /// <summary>
    /// Builds a post with a fresh id, the code exactly as given (spaces and case kept), a single
    /// 'Courrier' entry and an optional read scope pointing at a node id.
    /// </summary>
    private static PosteOrganigramme P(string code, Guid? perimetre = null)
        => new(Guid.NewGuid(), code, "Intitulé " + code, false, true, ["Courrier"], perimetre);

    [Fact]
    public void Valider_un_arbre_conforme_ne_donne_aucune_erreur_et_calcule_les_niveaux()
    {
        var min = N("MIN", TypeStructure.Ministere, null);
        var cemga = N("CEMGA", TypeStructure.Cemga, min);
        var ema = N("EMA", TypeStructure.EtatMajorArmee, cemga);
        var emo = N("EMO", TypeStructure.EtatMajorOrganique, ema);
        var div = N("DIV", TypeStructure.Division, emo);
        // The nodes are passed leaf first, yet levels 1 to 5 come out in tree order, so Valider
        // follows the parent links and not the list position.
        var resultat = OrganigrammeValidation.Valider([div, emo, ema, cemga, min]);

        Assert.Empty(resultat.Erreurs);
        Assert.Equal([1, 2, 3, 4, 5], new[] { min, cemga, ema, emo, div }.Select(n => resultat.Niveaux[n.Id]));
    }

    [Fact]
    public void Valider_rend_toutes_les_erreurs_a_la_fois()
    {
        var min = N("MIN", TypeStructure.Ministere, null);
        var cemga = N("cemga", TypeStructure.Cemga, min);
        // ' CEMGA ' clashes with 'cemga' once trimmed and compared without case. The expected
        // errors name cemga and not doublon.
        var doublon = N(" CEMGA ", TypeStructure.Cemga, min);
        var sansLibelle = N("EMA", TypeStructure.EtatMajorArmee, cemga) with { Libelle = " " };
        var orphelin = N("ORPH", TypeStructure.EtatMajorArmee, null) with { ParentId = Guid.NewGuid() };
        var racineIllegale = N("CZ", TypeStructure.CommandementZone, null);

        var erreurs = OrganigrammeValidation.Valider([min, cemga, doublon, sansLibelle, orphelin, racineIllegale]).Erreurs;

        // Expected errors are cemga (duplicate sigle), the blank label, the parent id matching no
        // listed node, and a Commandement de zone without a parent. Order() on both sides makes
        // the check independent of the order in which errors are reported.
        Assert.Equal(
            new[] { cemga.Id, sansLibelle.Id, orphelin.Id, racineIllegale.Id }.Order(),
            erreurs.Select(e => e.NoeudId!.Value).Order());
    }

    [Fact]
    public void Valider_signale_une_boucle_sans_calculer_de_niveau()
    {
        var min = N("MIN", TypeStructure.Ministere, null);
        var a = N("A", TypeStructure.Cemga, min);
        var b = N("B", TypeStructure.Cemga, a);
        // a's parent becomes b while b's parent is a, which makes a two-node cycle. Niveaux must
        // then be empty for the whole list, min included, even though min sits outside the cycle.
        var resultat = OrganigrammeValidation.Valider([min, a with { ParentId = b.Id }, b]);

        Assert.Contains(resultat.Erreurs, e => e.Message.Contains("boucle"));
        Assert.Empty(resultat.Niveaux);
    }

    [Fact]
    public void Valider_refuse_un_rattachement_interdit_et_ne_descend_pas_sous_lui()
    {
        var min = N("MIN", TypeStructure.Ministere, null) with { EstActif = false };
        var cemga = N("CEMGA", TypeStructure.Cemga, min);
        var groupe = N("GRP", TypeStructure.Groupe, min) with { EstActif = false };
        var sousGroupe = N("SGRP", TypeStructure.Groupe, groupe) with { EstActif = false };
        // Errors are expected on cemga and then groupe, in that order. sousGroupe gets neither an
        // error nor a level because it sits under the refused groupe.
        var resultat = OrganigrammeValidation.Valider([min, cemga, groupe, sousGroupe]);

        Assert.Equal([cemga.Id, groupe.Id], resultat.Erreurs.Select(e => e.NoeudId!.Value));
        Assert.False(resultat.Niveaux.ContainsKey(sousGroupe.Id));
    }

    [Fact]
    public void Valider_controle_les_codes_de_poste_et_le_perimetre_de_lecture_sur_la_branche()
    {
        var min = N("MIN", TypeStructure.Ministere, null, P("ab1"));
        var cemga = N("CEMGA", TypeStructure.Cemga, min, P(" AB1 "));
        var ema1 = N("EMA1", TypeStructure.EtatMajorArmee, cemga);
        var ema2 = N("EMA2", TypeStructure.EtatMajorArmee, cemga);
        // Reassigned after both EMA nodes exist so that posts can reference sibling ids. The setup
        // mixes a code clash between 'ab1' and ' AB1 ' with read scopes on the node itself, a
        // sibling, an ancestor and a descendant. Only min and ema1 are expected to be reported,
        // once each.
        ema1 = ema1 with { Postes = [P("E1", ema2.Id), P("E2", min.Id)] };
        ema2 = ema2 with { Postes = [P("E3", ema2.Id)] };
        min = min with { Postes = [.. min.Postes, P("M2", ema2.Id)] };

        var erreurs = OrganigrammeValidation.Valider([min, cemga, ema1, ema2]).Erreurs;

        Assert.Equal([min.Id, ema1.Id], erreurs.Select(e => e.NoeudId!.Value));
    }

    [Fact]
    public void Calculer_cree_parents_d_abord_en_normalisant_puis_ne_rejoue_rien()
    {
        var min = N("MIN", TypeStructure.Ministere, null, P(" m1 "), P("m2"));
        var cemga = N(" cemga ", TypeStructure.Cemga, min);
        var inactif = N("EMA", TypeStructure.EtatMajorArmee, cemga, P("e1")) with { EstActif = false };
        NoeudOrganigramme[] noeuds = [inactif, cemga, min];
        var niveaux = OrganigrammeValidation.Valider(noeuds).Niveaux;

        // Diffing against empty existing sets turns every node into a creation. Structures come
        // out parents first whatever the input order, with sigles and post codes trimmed and
        // upper-cased. Posts are numbered from 1 within each structure by list position. The post
        // of the inactive structure is created inactive.
        var plan = OrganigrammeDiff.Calculer([], [], noeuds, niveaux);

        Assert.Equal(["MIN", "CEMGA", "EMA"], plan.StructuresACreer.Select(s => s.Sigle));
        Assert.Equal([("E1", 1, false), ("M1", 1, true), ("M2", 2, true)],
            plan.PostesACreer.Select(p => (p.Code, p.OrdreAffichage, p.EstActif)));
        // Feeding the plan's own creations back in as the existing state must give an empty plan,
        // so a second import changes nothing.
        Assert.True(OrganigrammeDiff.Calculer(plan.StructuresACreer, plan.PostesACreer, noeuds, niveaux).EstVide);
    }

    [Fact]
    public void Calculer_modifie_les_changements_et_signale_les_absents_actifs_sans_les_supprimer()
    {
        var min = N("MIN", TypeStructure.Ministere, null, P("M1"), P("M2"));
        var cemga = N("CEMGA", TypeStructure.Cemga, min);
        var ema = N("EMA", TypeStructure.EtatMajorArmee, cemga, P("E1"));
        var niveaux = OrganigrammeValidation.Valider([min, cemga, ema]).Niveaux;
        var existant = OrganigrammeDiff.Calculer([], [], [min, cemga, ema], niveaux);
        // OLD is absent from the file but already inactive, so it must not appear among the
        // deactivations. Only the active absentee ema does.
        var ancienInactif = new StructureOrganisationnelle { Sigle = "OLD", EstActive = false };

        // The file swaps min's two posts, relabels cemga and leaves ema out. The swap changes both
        // display orders, so M2 and M1 are both modifications. Nothing is deleted: ema and its
        // post E1 are only listed for deactivation.
        var fichier = new[] { min with { Postes = [min.Postes[1], min.Postes[0]] }, cemga with { Libelle = "Nouveau" } };
        var plan = OrganigrammeDiff.Calculer(
            [.. existant.StructuresACreer, ancienInactif], existant.PostesACreer, fichier, niveaux);

        Assert.Empty(plan.StructuresACreer);
        Assert.Equal([cemga.Id], plan.StructuresAModifier.Select(s => s.Id));
        Assert.Equal([ema.Id], plan.StructuresADesactiver);
        Assert.Equal(["M2", "M1"], plan.PostesAModifier.Select(p => p.Code));
        Assert.Equal([ema.Postes[0].Id], plan.PostesADesactiver);
    }

    private static IReadOnlyDictionary<Guid, PositionNoeud> Disposer(IReadOnlySet<Guid>? replies, params NoeudDisposition[] noeuds)
        => OrganigrammeLayout.Calculer(noeuds, replies);

    /// <summary>
    /// Fixed ids shared by the layout tests. Being static, they are drawn once and reused by every
    /// test in the class.
    /// </summary>
    private static readonly Guid R = Guid.NewGuid(), C1 = Guid.NewGuid(), C2 = Guid.NewGuid(), C3 = Guid.NewGuid();

    [Fact]
    public void Disposition_centre_le_parent_sur_ses_enfants_ranges_par_ordre_puis_sigle()
    {
        // C3 has order 0 and comes first. C2 'A' and C1 'b' tie on order 1 and are then sorted by
        // sigle, 'A' before 'b'.
        var positions = Disposer(null,
            new(R, null, 0, "R", false, EmpilementVerticalFeuilles: false),
            new(C1, R, 1, "b", false), new(C2, R, 1, "A", false), new(C3, R, 0, "Z", false));

        // Trois sous-arbres de 200 et deux écarts de 24 : 648 de large, carte centrée à 24 + 224.
        Assert.Equal(new PositionNoeud(248, 24), positions[R]);
        Assert.Equal([24d, 248d, 472d], new[] { C3, C2, C1 }.Select(id => positions[id].X));
        // Each child's Y is the 24 margin plus a card height of 84 plus 64.
        Assert.All(new[] { C1, C2, C3 }, id => Assert.Equal(24 + 84 + 64, positions[id].Y));
    }

    [Fact]
    public void Disposition_empile_les_feuilles_et_range_les_racines_de_gauche_a_droite()
    {
        var r2 = Guid.NewGuid();
        // The tuple overload takes only id, parent, order and sigle, and here it stacks leaves in
        // a column. The other tests have to pass EmpilementVerticalFeuilles: false to get a row.
        var positions = OrganigrammeLayout.Calculer(new List<(Guid, Guid?, int, string)>
        {
            (R, null, 0, "R"), (C1, R, 0, "A"), (C2, R, 1, "B"), (r2, null, 1, "S"),
        });

        // Colonne de feuilles : une carte + retrait 28, soit 228 de large ; parent au bord gauche, feuilles de 52 à 252.
        Assert.Equal(new PositionNoeud(24, 24), positions[R]);
        Assert.Equal(new PositionNoeud(52, 172), positions[C1]);
        // The second stacked leaf sits one card height plus 64 * 0.35 below the first: 172 + 84 +
        // 22.4.
        Assert.Equal(new PositionNoeud(52, 172 + (84 + 64 * 0.35)), positions[C2]);
        // The second root starts after the first tree's 228 width plus a 24 gap.
        Assert.Equal(new PositionNoeud(24 + 228 + 24, 24), positions[r2]);
    }

    [Fact]
    public void Disposition_place_les_bandes_d_appui_de_part_et_d_autre_de_l_arbre_subordonne()
    {
        // Children flagged true go to a side band and sit halfway between the parent row and the
        // subordinate row: 24 + 148 / 2 = 98. R and its single subordinate S share X 264, which is
        // the margin plus the 240 left band. D starts at 464, where the 200-wide subordinate tree
        // ends.
        var positions = Disposer(null,
            new(R, null, 0, "R", false, EmpilementVerticalFeuilles: false),
            new(C1, R, 0, "G", true, CoteGauche: true),
            new(C2, R, 0, "D", true, CoteGauche: false),
            new(C3, R, 0, "S", false));

        // Bandes de 200 + 40 de chaque côté, arbre subordonné de 200 au milieu : 680 de large.
        Assert.Equal(new PositionNoeud(264, 24), positions[R]);
        Assert.Equal(new PositionNoeud(24, 24 + (84 + 64) / 2), positions[C1]);
        Assert.Equal(new PositionNoeud(464, 24 + (84 + 64) / 2), positions[C2]);
        Assert.Equal(new PositionNoeud(264, 172), positions[C3]);

        // Deux structures d'appui du même côté et un seul subordonné : la bande les contient toutes deux, aucune carte n'en chevauche une autre.
        var cartes = Disposer(null,
            new(R, null, 0, "R", false, EmpilementVerticalFeuilles: false),
            new(C1, R, 0, "G1", true, CoteGauche: true), new(Guid.NewGuid(), R, 1, "G2", true, CoteGauche: true),
            new(C2, R, 0, "S1", false)).Values.ToList();
        // Pairs each card with every later one. Each pair must be at least a card width apart
        // horizontally or a card height apart vertically, so two supports on the same side must
        // not overlap inside their band.
        Assert.All(cartes.SelectMany((a, i) => cartes.Skip(i + 1).Select(b => (a, b))),
            p => Assert.True(Math.Abs(p.a.X - p.b.X) >= 200 || Math.Abs(p.a.Y - p.b.Y) >= 84, $"{p.a} / {p.b}"));
    }

    [Fact]
    public void Disposition_masque_les_descendants_d_un_noeud_replie_et_refuse_un_cycle()
    {
        // C1 is folded, so its child C2 gets no position while C1 itself keeps one.
        var positions = Disposer(new HashSet<Guid> { C1 },
            new(R, null, 0, "R", false), new(C1, R, 0, "C", false), new(C2, C1, 0, "G", false));
        Assert.Equal(new[] { R, C1 }.Order(), positions.Keys.Order());

        // C1 and C2 name each other as parent, and the layout is expected to throw a
        // DomainException.
        Assert.Throws<DomainException>(() => Disposer(null,
            new(R, null, 0, "R", false), new(C1, C2, 0, "A", false), new(C2, C1, 0, "B", false)));
    }
}
