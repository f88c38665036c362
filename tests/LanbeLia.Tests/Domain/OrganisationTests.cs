/*
 * Covers two rule classes. HierarchyRules fixes levels, planning roles, families and admissible
 * parent–child pairs from a structure's type and level. NomenclatureRules builds dotted full
 * codes, creates child elements authored by a structure, and refuses changes to a parent element's
 * code or label. Structures come from S, whose sigle is the type name, and every refusal is
 * expected as a DomainException.
 */
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Tests.Domain;

public sealed class OrganisationTests
{
    /// <summary>
    /// Sets the parent link only through ParentId. appui switches the attachment from subordinate
    /// to support, which the pair checks and NiveauAffiche read.
    /// </summary>
    private static StructureOrganisationnelle S(
        TypeStructure type, int niveau, StructureOrganisationnelle? parent = null, bool appui = false) => new()
    {
        Sigle = type.ToString(),
        TypeStructure = type,
        Niveau = niveau,
        ParentId = parent?.Id,
        Rattachement = appui ? Rattachement.Appui : Rattachement.Subordonne,
    };

    [Fact]
    public void NiveauPour_fixe_les_types_absolus_et_ajoute_un_au_parent_pour_les_relatifs()
    {
        // Absolute types ignore the parent: Ministere gets 1 despite a level-9 parent, and
        // ServiceOperatif gets 4 with no parent. A relative type takes the parent level plus one,
        // so SectionOperationnelle under a level-9 Compagnie is 10. Bureau without a parent
        // throws.
        var parent = S(TypeStructure.Compagnie, 9);
        Assert.Equal(1, HierarchyRules.NiveauPour(TypeStructure.Ministere, parent));
        Assert.Equal(4, HierarchyRules.NiveauPour(TypeStructure.ServiceOperatif, null));
        Assert.Equal(10, HierarchyRules.NiveauPour(TypeStructure.SectionOperationnelle, parent));
        Assert.Throws<DomainException>(() => HierarchyRules.NiveauPour(TypeStructure.Bureau, null));
    }

    [Theory]
    [InlineData(TypeStructure.Ministere, 1, RolePlanification.Politique)]
    [InlineData(TypeStructure.Cemga, 2, RolePlanification.Strategique)]
    [InlineData(TypeStructure.EtatMajorArmee, 3, RolePlanification.Operatif)]
    [InlineData(TypeStructure.Bataillon, 7, RolePlanification.Tactique)]
    [InlineData(TypeStructure.ServiceOperatif, 4, RolePlanification.Operatif)]
    [InlineData(TypeStructure.Bureau, 6, RolePlanification.Operatif)]
    [InlineData(TypeStructure.Bataillon, 0, null)]
    public void RoleOf_deduit_le_role_du_niveau_sauf_pour_le_service_operatif_et_l_organique(
        TypeStructure type, int niveau, RolePlanification? attendu)
    {
        // Level decides the role for most rows: 1 is politique, 2 strategique, 3 operatif and 7
        // tactique. ServiceOperatif at 4 and Bureau at 6 are still expected to be operatif. Level
        // 0 has no role and throws.
        if (attendu is null)
            Assert.Throws<DomainException>(() => HierarchyRules.RoleOf(S(type, niveau)));
        else
            Assert.Equal(attendu, HierarchyRules.RoleOf(S(type, niveau)));
    }

    [Theory]
    [InlineData(TypeStructure.Section, FamilleStructure.Organique)]
    [InlineData(TypeStructure.SectionOperationnelle, FamilleStructure.Terrestre)]
    [InlineData(TypeStructure.UniteTactique, FamilleStructure.Terrestre)]
    [InlineData(TypeStructure.Escadron, FamilleStructure.Aerien)]
    public void FamilleOf_range_chaque_type_dans_sa_filiere(TypeStructure type, FamilleStructure attendue)
        => Assert.Equal(attendue, HierarchyRules.FamilleOf(type));

    /// <summary>
    /// Each row reads parent type and level, child type and level, support flag, and expected
    /// outcome. EtatMajorArmee at 3 may hold a GrandeFormation at 4, but Division at 3 may not. A
    /// SectionOperationnelle at 7 admits a Groupe only at 8. As a support, a Bureau under
    /// EtatMajorArmee passes at 4, a Brigade does not, and a Bureau at 5 does not either.
    /// </summary>
    [Theory]
    [InlineData(TypeStructure.Ministere, 1, TypeStructure.Cemga, 2, false, true)]
    [InlineData(TypeStructure.EtatMajorArmee, 3, TypeStructure.GrandeFormation, 4, false, true)]
    [InlineData(TypeStructure.Ministere, 1, TypeStructure.EtatMajorArmee, 3, false, false)]
    [InlineData(TypeStructure.Division, 3, TypeStructure.GrandeFormation, 4, false, false)]
    [InlineData(TypeStructure.CommandementZone, 3, TypeStructure.ServiceOperatif, 4, false, true)]
    [InlineData(TypeStructure.Cemga, 2, TypeStructure.ServiceOperatif, 4, false, false)]
    [InlineData(TypeStructure.EtatMajorArmee, 3, TypeStructure.ServiceOperatif, 5, false, false)]
    [InlineData(TypeStructure.SectionOperationnelle, 7, TypeStructure.Groupe, 8, false, true)]
    [InlineData(TypeStructure.Compagnie, 7, TypeStructure.Groupe, 8, false, false)]
    [InlineData(TypeStructure.SectionOperationnelle, 7, TypeStructure.Groupe, 9, false, false)]
    [InlineData(TypeStructure.EtatMajorArmee, 3, TypeStructure.Bureau, 4, true, true)]
    [InlineData(TypeStructure.EtatMajorArmee, 3, TypeStructure.Brigade, 4, true, false)]
    [InlineData(TypeStructure.EtatMajorArmee, 3, TypeStructure.Bureau, 5, true, false)]
    public void EnsureValidParentChild_applique_type_admis_et_niveau_parent_plus_un(
        TypeStructure typeParent, int niveauParent, TypeStructure typeEnfant, int niveauEnfant, bool appui, bool admis)
    {
        var parent = S(typeParent, niveauParent);
        var enfant = S(typeEnfant, niveauEnfant, parent, appui);
        var erreur = Record.Exception(() => HierarchyRules.EnsureValidParentChild(parent, enfant));
        if (admis)
            Assert.Null(erreur);
        else
            Assert.IsType<DomainException>(erreur);
    }

    [Fact]
    public void EnsureValidParentChild_refuse_un_enfant_qui_ne_pointe_pas_sur_le_parent()
    {
        var parent = S(TypeStructure.Ministere, 1);
        // The types and levels match an admitted row, but the child was built without a parent, so
        // its null ParentId alone causes the refusal.
        Assert.Throws<DomainException>(() => HierarchyRules.EnsureValidParentChild(parent, S(TypeStructure.Cemga, 2)));
    }

    [Fact]
    public void TypeEnfantParDefaut_propose_un_enfant_que_le_parent_admet()
    {
        // These four types are left out of the loop. Every other type builds its default child at
        // the level NiveauPour gives and must pass the pair check. TypeEnfantParDefaut returns a
        // string, so it must match an enum name for Enum.Parse.
        var feuilles = new[] { TypeStructure.Atelier, TypeStructure.Groupe, TypeStructure.Peloton, TypeStructure.Escadrille };
        foreach (var type in Enum.GetValues<TypeStructure>().Except(feuilles))
        {
            // Relative types get level 5 as the parent level. Absolute types get their fixed level
            // from NiveauOf.
            var parent = S(type, HierarchyRules.EstNiveauRelatif(type) ? 5 : HierarchyRules.NiveauOf(type));
            var typeEnfant = Enum.Parse<TypeStructure>(HierarchyRules.TypeEnfantParDefaut(type));
            var enfant = S(typeEnfant, HierarchyRules.NiveauPour(typeEnfant, parent), parent);
            var erreur = Record.Exception(() => HierarchyRules.EnsureValidParentChild(parent, enfant));
            Assert.True(erreur is null, $"{type} → {typeEnfant} : {erreur?.Message}");
        }
    }

    [Fact]
    public void NiveauAffiche_place_l_appui_a_mi_niveau_du_parent_seulement()
    {
        var parent = S(TypeStructure.EtatMajorArmee, 3);
        // A support structure is shown half a level above its real level, 3.5 between parent 3 and
        // child 4, but only when the parent is passed. Without a parent, or for a subordinate, it
        // shows its own level.
        Assert.Equal(3.5, HierarchyRules.NiveauAffiche(S(TypeStructure.Bureau, 4, parent, appui: true), parent));
        Assert.Equal(4, HierarchyRules.NiveauAffiche(S(TypeStructure.Bureau, 4, parent, appui: true), null));
        Assert.Equal(4, HierarchyRules.NiveauAffiche(S(TypeStructure.EtatMajorOrganique, 4, parent), parent));
    }

    /// <summary>
    /// Both parts are trimmed and the segment's outer dots are stripped before joining, so '45' and
    /// '.02.' give '45.02'. Without a parent code, the segment alone is the full code.
    /// </summary>
    [Theory]
    [InlineData(null, "45", "45")]
    [InlineData("45.645 ", " 001", "45.645.001")]
    [InlineData("45", ".02.", "45.02")]
    public void ComposeCodeComplet_joint_le_code_parent_et_le_segment_par_un_point(string? parent, string segment, string attendu)
        => Assert.Equal(attendu, NomenclatureRules.ComposeCodeComplet(parent, segment));

    /// <summary>
    /// A segment with an inner dot would span two levels, and a blank segment has no content; both
    /// throw.
    /// </summary>
    [Theory]
    [InlineData("02.01")]
    [InlineData("  ")]
    public void ComposeCodeComplet_refuse_un_segment_vide_ou_a_plusieurs_niveaux(string segment)
        => Assert.Throws<DomainException>(() => NomenclatureRules.ComposeCodeComplet("45", segment));

    [Fact]
    public void CreerEnfant_cree_la_racine_au_ministere_et_decline_jusqu_au_niveau_5()
    {
        var ministere = S(TypeStructure.Ministere, 1);
        // The root element has no parent and is authored by the Ministere. Code and label are
        // trimmed, the level is 1, and StructureAuteurId is the author structure's id.
        var racine = NomenclatureRules.CreerEnfant(null, ministere, " 45 ", " Défense ");
        Assert.Equal((1, "45", "Défense", (Guid?)null, ministere.Id),
            (racine.Niveau, racine.CodeComplet, racine.Libelle, racine.ParentId, racine.StructureAuteurId));

        var niveau4 = new ElementNomenclature { Id = Guid.NewGuid(), CodeComplet = "45.645.001.002", Niveau = 4, StructureAuteurId = Guid.NewGuid() };
        var enfant = NomenclatureRules.CreerEnfant(niveau4, S(TypeStructure.UniteTactique, 5), "003", "Corps");
        Assert.Equal((5, "45.645.001.002.003", (Guid?)niveau4.Id), (enfant.Niveau, enfant.CodeComplet, enfant.ParentId));
    }

    [Theory]
    [InlineData(0, TypeStructure.Cemga, 2, "Racine hors ministère")]
    [InlineData(1, TypeStructure.Bureau, 2, "Auteur organique")]
    [InlineData(1, TypeStructure.EtatMajorArmee, 3, "Niveau sauté")]
    [InlineData(5, TypeStructure.Compagnie, 6, "Sous le niveau 5")]
    [InlineData(1, TypeStructure.Cemga, 2, " ")]
    public void CreerEnfant_refuse_un_auteur_ou_un_libelle_hors_regle(int niveauParent, TypeStructure typeAuteur, int niveauAuteur, string libelle)
    {
        // Each row breaks one rule named by its label: root outside the ministry, organic author,
        // skipped level, or a child below level 5. The label is passed as the libelle and is
        // non-blank except in the last row, where the blank label itself causes the refusal.
        var parent = niveauParent == 0 ? null
            : new ElementNomenclature { Id = Guid.NewGuid(), CodeComplet = "45", Niveau = niveauParent, StructureAuteurId = Guid.NewGuid() };
        Assert.Throws<DomainException>(() => NomenclatureRules.CreerEnfant(parent, S(typeAuteur, niveauAuteur), "01", libelle));
    }

    [Theory]
    [InlineData(" 45.645 ", null, true)]
    [InlineData(null, " Défense ", true)]
    [InlineData("45.646", null, false)]
    [InlineData(null, "défense", false)]
    public void EnsureImmutableParent_ne_laisse_passer_que_les_valeurs_inchangees(string? code, string? libelle, bool admis)
    {
        // The stored element has code '45.645' and label 'Défense'. Inputs are trimmed but case is
        // kept, so ' Défense ' passes and 'défense' fails. A null argument leaves that field
        // unchecked.
        var existant = new ElementNomenclature { CodeComplet = "45.645", Libelle = "Défense", StructureAuteurId = Guid.NewGuid() };
        var erreur = Record.Exception(() => NomenclatureRules.EnsureImmutableParent(existant, code, libelle));
        Assert.Equal(admis, erreur is null);
        if (!admis) Assert.IsType<DomainException>(erreur);
    }
}
