using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;

namespace LanbeLia.Domain.Organization;

/// <summary>
/// Règles de composition de l'organisation militaire (référence, Doc MO, p.9) :
/// niveau 1 Ministère, 2 CEMGA, 3 État-Major d'Armée / Commandement de zone
/// interarmées, 4 Grande formation, 5 Unité tactique, 6-9 unités, 10 Service
/// opératif. Au-delà du niveau 3 deux familles coexistent : organique (EMO,
/// Division, Section, Bureau, Atelier rattachés à un EMA…) et tactique
/// (Grande formation, Brigade, Bataillon, Compagnie, Section, Groupe, Peloton,
/// Escadre, Escadron, Escadrille). Aucune profondeur maximale : l'arbre peut
/// descendre indéfiniment, un niveau au plus en dessous du parent. La famille
/// d'un type et son niveau de base sont résolus via un <c>switch</c> sur
/// <c>TypeStructure</c> (aucune lecture de payload par chaîne de caractères).
/// </summary>
public static class HierarchyRules
{
    /// <summary>
    /// Vrai pour la famille organique, pour l'Unité tactique et pour les types des
    /// familles terrestre et aérienne (DivisionTerrestre, Brigade, Bataillon,
    /// Compagnie, SectionOperationnelle, Groupe, Peloton, Escadre, Escadron,
    /// Escadrille), dont le niveau est égal à celui du parent + 1.
    /// </summary>
    public static bool EstNiveauRelatif(TypeStructure type) =>
        EstOrganique(type) || type == TypeStructure.UniteTactique || type is
            TypeStructure.DivisionTerrestre or
            TypeStructure.Brigade or
            TypeStructure.Bataillon or
            TypeStructure.Compagnie or
            TypeStructure.SectionOperationnelle or
            TypeStructure.Groupe or
            TypeStructure.Peloton or
            TypeStructure.Escadre or
            TypeStructure.Escadron or
            TypeStructure.Escadrille;

    /// <summary>
    /// Vrai pour la famille organique (EtatMajorOrganique, Division, Section,
    /// Bureau, Atelier, Secretariat) rattachée à un EMA / Commandement de zone
    /// interarmées plutôt qu'au ministère.
    /// </summary>
    public static bool EstOrganique(TypeStructure type) =>
        type is TypeStructure.EtatMajorOrganique
            or TypeStructure.Division
            or TypeStructure.Section
            or TypeStructure.Bureau
            or TypeStructure.Atelier
            or TypeStructure.Secretariat;

    /// <summary>
    /// Famille de rattachement d'un type : <see cref="FamilleStructure.Terrestre"/>
    /// (tactique), <see cref="FamilleStructure.Aerien"/> ou
    /// <see cref="FamilleStructure.Organique"/> (EMO / Division / Section / Bureau
    /// / ...). Le type tactique <c>Section</c> est organique (Section d'état-major),
    /// pas tactique ; la famille terrestre ne concerne que les types de la filière
    /// combat (grande formation → peloton).
    /// </summary>
    public static FamilleStructure FamilleOf(TypeStructure type) => type switch
    {
        TypeStructure.GrandeFormation
            or TypeStructure.UniteTactique
            or TypeStructure.DivisionTerrestre
            or TypeStructure.Brigade
            or TypeStructure.Bataillon
            or TypeStructure.Compagnie
            or TypeStructure.SectionOperationnelle
            or TypeStructure.Groupe
            or TypeStructure.Peloton => FamilleStructure.Terrestre,
        TypeStructure.Escadre
            or TypeStructure.Escadron
            or TypeStructure.Escadrille => FamilleStructure.Aerien,
        _ => FamilleStructure.Organique,
    };

    /// <summary>
    /// Types admis comme structures d'appui : l'Unité tactique et la famille
    /// organique (EMO, Division, Section, Bureau, Atelier, Secretariat).
    /// </summary>
    public static bool EstTypeAdmisAppui(TypeStructure type) => type is
        TypeStructure.UniteTactique or TypeStructure.EtatMajorOrganique
        or TypeStructure.Division or TypeStructure.Section or TypeStructure.Bureau
        or TypeStructure.Atelier or TypeStructure.Secretariat;

    /// <summary>
    /// Niveau « organique / nominal fixe » d'un type (Doc MO, p.9) : Ministère 1,
    /// CEMGA 2, EMA ou Commandement de zone 3, Grande formation et Service
    /// opératif 4.
    /// </summary>
    public static int NiveauOf(TypeStructure type) => type switch
    {
        TypeStructure.Ministere => 1,
        TypeStructure.Cemga => 2,
        TypeStructure.EtatMajorArmee => 3,
        TypeStructure.CommandementZone => 3,
        TypeStructure.GrandeFormation => 4,
        TypeStructure.ServiceOperatif => 4,
        _ when EstNiveauRelatif(type) => throw new DomainException(
            $"Le niveau d'une structure {type} dépend de son parent."),
        _ => throw new DomainException($"Type de structure inconnu : {type}."),
    };

    /// <summary>
    /// Niveau d'une structure au moment de sa création : niveau fixe pour les
    /// types à niveau absolu (Ministère, Cemga, EMA, Commandement de zone,
    /// Grande formation, Service opératif), parent + 1 pour les types de niveau
    /// relatif (famille organique, Unité tactique, familles terrestre/aérien).
    /// Exige un parent valide pour les seconds.
    /// </summary>
    public static int NiveauPour(TypeStructure type, StructureOrganisationnelle? parent)
    {
        // Absolute-level types take their fixed level and ignore the parent entirely, even when
        // one is supplied.
        if (!EstNiveauRelatif(type))
            return NiveauOf(type);
        if (parent is null)
            throw new DomainException($"Une structure {type} doit avoir un parent.");
        // No upper bound applies, so each generation adds one. For example, a parent at level 9
        // gives 10, which gives 11, and so on.
        return parent.Niveau + 1;
    }

    /// <summary>
    /// Niveau d'affichage d'une structure (Doc MO, p.9). Pour un <c>Rattachement.Appui</c>
    /// dont le parent est connu, un niveau intermédiaire (parent + 0,5). Sinon le
    /// niveau nominal de la structure.
    /// </summary>
    public static double NiveauAffiche(StructureOrganisationnelle structure, StructureOrganisationnelle? parent)
    {
        // A structure is shown at its own level unless it is Appui and its parent is known.
        if (structure.Rattachement != Rattachement.Appui || parent is null)
            return structure.Niveau;
        // The stored level of a support child is still parent + 1, and EnsureValidAppui enforces
        // this. Only the displayed value sits between the two. For example, a parent at level 3
        // gives a stored level of 4 and a displayed level of 3.5.
        return parent.Niveau + 0.5;
    }

    /// <summary>
    /// Rôle de planification d'un niveau : 1 Politique, 2 Stratégique,
    /// 3 Opératif, 4 et au-delà Tactique. Tout niveau inférieur à 1 est invalide.
    /// </summary>
    public static RolePlanification RoleOf(int niveau) => niveau switch
    {
        1 => RolePlanification.Politique,
        2 => RolePlanification.Strategique,
        3 => RolePlanification.Operatif,
        >= 4 => RolePlanification.Tactique,
        _ => throw new DomainException($"Niveau organisationnel invalide : {niveau} (attendu ≥ 1)."),
    };

    /// <summary>
    /// Rôle de planification d'une structure : opératif pour un service opératif
    /// ou une structure de la famille organique, quel que soit son niveau ;
    /// sinon déduit du niveau.
    /// </summary>
    public static RolePlanification RoleOf(StructureOrganisationnelle structure)
    {
        // The type overrides the level here. A service opératif at level 4 would otherwise map to
        // Tactique. An organic structure is Operatif at any depth, for example a Bureau at level
        // 6.
        if (structure.TypeStructure == TypeStructure.ServiceOperatif || EstOrganique(structure.TypeStructure))
            return RolePlanification.Operatif;
        // A level of 0 or below throws a DomainException from the int overload.
        return RoleOf(structure.Niveau);
    }

    /// <summary>
    /// Valide qu'une structure enfant peut être rattachée à un parent donné :
    /// cohérence ParentId, règles Appui ou Hiérarchie, type admis par le parent
    /// par la famille tactique, ou service opératif d'un EMA / Commandement de
    /// zone. Profondeur quelconque tant que l'enfant est immédiatement
    /// subordonné au parent (Doc MO, p.9).
    /// </summary>
    public static void EnsureValidParentChild(StructureOrganisationnelle parent, StructureOrganisationnelle child)
    {
        // This is checked first, so a pair that is not actually linked is rejected before any type
        // or level rule is looked at.
        if (child.ParentId != parent.Id)
            throw new DomainException("Le ParentId de la structure enfant ne correspond pas au parent fourni.");

        // Appui is tested before the type family, so a support child never goes through
        // ParentsAdmis, the service-operatif rule or the ban on organic parents. Only
        // EstTypeAdmisAppui and the parent + 1 level apply to it.
        if (child.Rattachement == Rattachement.Appui)
        {
            EnsureValidAppui(parent, child);
            return;
        }

        // This must come before the service-operatif branch and the fixed-level checks. A relative
        // type returns here, so what follows only ever sees absolute-level types.
        if (EstNiveauRelatif(child.TypeStructure))
        {
            EnsureValidNiveauRelatif(parent, child);
            return;
        }

        // ServiceOperatif is not a relative type, so it reaches this branch. Its parent is
        // restricted by both type and level, and its own level is fixed at 4.
        if (child.TypeStructure == TypeStructure.ServiceOperatif)
        {
            // Un service opératif est rattaché à un État-Major d'Armée ou un
            // Commandement de zone (niveau 3).
            if (parent.Niveau != 3 || parent.TypeStructure is not (TypeStructure.EtatMajorArmee or TypeStructure.CommandementZone))
                throw new DomainException("Un service opératif doit être rattaché à un état-major d'armée ou un commandement de zone (niveau 3).");
            // This rejects a service opératif whose stored level differs from the fixed level
            // NiveauOf gives it.
            if (child.Niveau != 4)
                throw new DomainException("Un service opératif doit être au niveau 4.");
            return;
        }

        // Types à niveau fixe restants : pas de rattachement à une structure
        // organique.
        if (EstOrganique(parent.TypeStructure))
            throw new DomainException(
                $"La structure « {child.Sigle} » ({child.TypeStructure}) ne peut pas être rattachée à une structure organique.");
        // Profondeur quelconque, un niveau au plus en dessous du parent
        // (Doc MO, p.9).
        if (child.Niveau != parent.Niveau + 1)
            throw new DomainException(
                $"La structure « {child.Sigle} » (niveau {child.Niveau}) doit être immédiatement subordonnée au parent niveau {parent.Niveau + 1}.");
    }

    /// <summary>
    /// Liste des types de parent admis pour un type donné (Table 3 + liens
    /// organiques), dérivée via <paramref name="type"/> (pas de payload ni
    /// d'énumération sentinelle).
    /// </summary>
    public static IReadOnlyList<TypeStructure> ParentsAdmis(TypeStructure type) => type switch
    {
        TypeStructure.EtatMajorOrganique => [TypeStructure.EtatMajorArmee, TypeStructure.CommandementZone],
        TypeStructure.Division => [TypeStructure.EtatMajorOrganique, TypeStructure.ServiceOperatif, TypeStructure.Secretariat],
        TypeStructure.Section => [TypeStructure.Division],
        TypeStructure.Bureau => [TypeStructure.Division, TypeStructure.Section, TypeStructure.EtatMajorOrganique, TypeStructure.ServiceOperatif, TypeStructure.Bureau, TypeStructure.Secretariat],
        TypeStructure.Atelier => [TypeStructure.Section],
        TypeStructure.Secretariat => [TypeStructure.EtatMajorArmee, TypeStructure.CommandementZone, TypeStructure.EtatMajorOrganique, TypeStructure.ServiceOperatif, TypeStructure.Cemga, TypeStructure.Division],
        // Famille tactique.
        TypeStructure.DivisionTerrestre => [TypeStructure.EtatMajorArmee, TypeStructure.CommandementZone],
        TypeStructure.Brigade => [TypeStructure.DivisionTerrestre, TypeStructure.CommandementZone, TypeStructure.EtatMajorArmee],
        TypeStructure.Bataillon => [TypeStructure.Brigade, TypeStructure.DivisionTerrestre, TypeStructure.GrandeFormation],
        TypeStructure.Compagnie => [TypeStructure.Bataillon, TypeStructure.UniteTactique],
        TypeStructure.SectionOperationnelle => [TypeStructure.Compagnie],
        TypeStructure.Groupe => [TypeStructure.SectionOperationnelle],
        TypeStructure.Peloton => [TypeStructure.Compagnie, TypeStructure.Escadron],
        TypeStructure.Escadre => [TypeStructure.EtatMajorArmee, TypeStructure.CommandementZone, TypeStructure.ServiceOperatif],
        TypeStructure.Escadron => [TypeStructure.Escadre],
        TypeStructure.Escadrille => [TypeStructure.Escadron],
        // Une Unité tactique est rattachée à la grande formation, à la Division,
        // à la Brigade, au Bataillon ou à un service opératif.
        TypeStructure.UniteTactique => [TypeStructure.GrandeFormation, TypeStructure.Division, TypeStructure.Brigade, TypeStructure.Bataillon, TypeStructure.ServiceOperatif],
        _ => [],
    };

    /// <summary>
    /// Liste des types de parent admis pour un type donné dans la famille organique
    /// (Doc MO, p.9) : identique à <see cref="ParentsAdmis"/>.
    /// </summary>
    public static IReadOnlyList<TypeStructure> ParentsAdmisOrganique(TypeStructure type) => ParentsAdmis(type);

    /// <summary>
    /// Type de structure enfant par défaut proposé pour un parent donné.
    /// </summary>
    public static string TypeEnfantParDefaut(TypeStructure parent) => parent switch
    {
        TypeStructure.Ministere => "Cemga",
        TypeStructure.Cemga => "EtatMajorArmee",
        TypeStructure.EtatMajorArmee or TypeStructure.CommandementZone => "EtatMajorOrganique",
        TypeStructure.EtatMajorOrganique or TypeStructure.ServiceOperatif => "Division",
        TypeStructure.Division => "Section",
        TypeStructure.Section => "Bureau",
        // Famille tactique.
        TypeStructure.GrandeFormation => "UniteTactique",
        TypeStructure.DivisionTerrestre => "Brigade",
        TypeStructure.Brigade => "Bataillon",
        TypeStructure.Bataillon
            or TypeStructure.UniteTactique => "Compagnie",
        TypeStructure.Compagnie => "SectionOperationnelle",
        TypeStructure.SectionOperationnelle => "Groupe",
        TypeStructure.Escadre => "Escadron",
        TypeStructure.Escadron => "Escadrille",
        _ => "Bureau",
    };

    /// <summary>
    /// Valide une structure enfant d'appui : le type doit être admis en Appui
    /// et le niveau de l'enfant doit être le niveau du parent + 1.
    /// </summary>
    private static void EnsureValidAppui(StructureOrganisationnelle parent, StructureOrganisationnelle child)
    {
        // The allowed support types are Unité tactique and the organic family. Fixed-level types
        // and the terrestrial or air combat types other than Unité tactique are refused as
        // support.
        if (!EstTypeAdmisAppui(child.TypeStructure))
            throw new DomainException($"Le type {child.TypeStructure} ne peut pas être une structure d'appui.");
        // This is the same parent + 1 rule that applies to hierarchy children, even though
        // NiveauAffiche shows the child at parent + 0.5.
        if (child.Niveau != parent.Niveau + 1)
            throw new DomainException($"La structure d'appui « {child.Sigle} » doit être au niveau {parent.Niveau + 1} (parent + 1).");
    }

    /// <summary>
    /// Valide une structure enfant de niveau relatif : le type doit être admis par
    /// le parent dans Table 3 ou les liens familiaux dédiés, et le niveau doit être
    /// le niveau du parent + 1.
    /// </summary>
    private static void EnsureValidNiveauRelatif(StructureOrganisationnelle parent, StructureOrganisationnelle child)
    {
        // The child's type alone determines which parent types are allowed. For example, a Groupe
        // is allowed only under a SectionOperationnelle.
        var parentsAdmis = ParentsAdmis(child.TypeStructure);
        // A relative-level type with no entry in ParentsAdmis skips the parent-type check and is
        // held only to the parent + 1 level rule. Every relative type currently has a non-empty
        // list, so a new relative type added to EstNiveauRelatif without a ParentsAdmis entry
        // would accept any parent type.
        if (parentsAdmis.Count > 0 && !parentsAdmis.Contains(parent.TypeStructure))
            throw new DomainException($"Une structure {child.TypeStructure} ne peut pas être rattachée à une structure {parent.TypeStructure}.");
        // The parent's stored level is used as is and is not recomputed. The check therefore holds
        // only as far as the parent's own level is correct.
        if (child.Niveau != parent.Niveau + 1)
            throw new DomainException($"La structure « {child.Sigle} » doit être au niveau {parent.Niveau + 1} (parent + 1).");
    }
}
