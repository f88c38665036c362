using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Domain.Securite;

/// <summary>
/// Politique de gestion des comptes.
///
/// Modèle : des rôles, pas des rangs. Le titulaire d'un poste de chef de structure est au moins
/// Admin Comptes de sa structure et de son sous-arbre ; le compte super-administrateur est une
/// identité réservée.
/// </summary>
public static class PolitiqueComptes
{
    /// <summary>
    /// Identifiant (courriel) réservé au <see cref="NiveauAdministration.SuperAdmin"/>.
    /// </summary>
    public const string IdentifiantSuperAdministrateur = "super.administrateur@plan-annuel.example";

    /// <summary>
    /// Le niveau RETENU : l'attribution, relevée à Admin Comptes pour le titulaire d'un poste
    /// de chef de structure.
    /// </summary>
    public static NiveauAdministration NiveauEffectif(
        NiveauAdministration niveauAttribue,
        bool posteEstChefStructure)
    {
        // Only raises the level, never lowers it. A unit-head post lifts a plain user to
        // AdminComptes, while a level already at or above AdminComptes, or any level without that
        // post, passes through unchanged.
        return !posteEstChefStructure || niveauAttribue >= NiveauAdministration.AdminComptes
            ? niveauAttribue
            : NiveauAdministration.AdminComptes;
    }

    /// <summary>
    /// Les accréditations effectivement détenues.
    /// L'Admin Comptes détient <c>Accreditations.Administration</c> par contrat de niveau ;
    /// le super-administrateur les détient toutes.
    /// </summary>
    public static Accreditations AccreditationsEffectives(
        NiveauAdministration niveauEffectif,
        Accreditations attribuees)
    {
        // AdminComptes keeps its assigned flags and always gains Administration on top. SuperAdmin
        // ignores the assigned flags and gets all of them.
        return niveauEffectif switch
        {
            NiveauAdministration.AdminComptes => attribuees | Accreditations.Administration,
            NiveauAdministration.SuperAdmin => Accreditations.Toutes,
            _ => attribuees,
        };
    }

    /// <summary>
    /// L'acteur peut-il gérer le compte cible ?
    /// Le super-administrateur gère tout et chacun gère son propre compte. Un Admin Comptes gère les
    /// comptes de son sous-arbre, hors super-administrateur ; un compte d'administration seulement
    /// s'il relève d'une structure strictement descendante de la sienne.
    /// </summary>
    public static bool PeutGerer(ActeurComptes acteur, CibleCompte cible, ArbreOrganisation arbre)
    {
        // A SuperAdmin actor or the account itself is accepted before any tree check, so an
        // account whose actor has no structure can still manage itself.
        if (acteur.Niveau == NiveauAdministration.SuperAdmin || acteur.CompteId == cible.CompteId)
        {
            return true;
        }

        // An actor without a structure never passes this branch. A target that is not a plain user
        // must sit strictly below the actor's structure, so peers and the actor's own structure
        // are refused.
        return acteur.Niveau >= NiveauAdministration.AdminComptes
            && cible.Niveau != NiveauAdministration.SuperAdmin
            && acteur.StructureId is { } sa
            && arbre.EstDansSousArbre(sa, cible.StructureId)
            // le bord : un chef de structure ne gère pas sa propre tête, et ne gère un
            // chef de structure que s'il est SUPÉRIEUR à lui et non pair
            && (cible.Niveau == NiveauAdministration.Aucun
                || arbre.EstAncetreStrict(sa, cible.StructureId));
    }

    /// <summary>
    /// L'acteur peut-il attribuer un poste dans cette structure ?
    /// Le super-admin peut tout affecter ; un Admin Comptes attribue les postes de sa structure
    /// et de son sous-arbre, mais pas au-dessus de lui.
    /// </summary>
    public static bool PeutAffecterPoste(
        ActeurComptes acteur,
        Guid structureDuPoste,
        ArbreOrganisation arbre)
    {
        // SuperAdmin needs no structure here, unlike every other level.
        if (acteur.Niveau == NiveauAdministration.SuperAdmin)
        {
            return true;
        }

        // This is an equality test, not >=, so only AdminComptes qualifies among non-super levels.
        // The post may be in the actor's own structure, because the subtree test is not strict.
        return acteur.Niveau == NiveauAdministration.AdminComptes
            && acteur.StructureId is { } sa
            && arbre.EstDansSousArbre(sa, structureDuPoste);
    }

    /// <summary>
    /// Encadre les changements de niveau d'administration :
    /// - attribuer le super-administrateur ne se fait pas depuis l'application ;
    /// - abaisser un niveau (attribué OU effectif) est réservé au super-administrateur.
    /// </summary>
    public static void EnsureChangementNiveau(
        ActeurComptes acteur,
        NiveauAdministration ancienAttribue,
        NiveauAdministration nouveauAttribue,
        NiveauAdministration ancienEffectif,
        NiveauAdministration nouveauEffectif)
    {
        // Keeping SuperAdmin when it was already assigned is allowed. Only a move into SuperAdmin
        // is refused, whoever the actor is.
        if (nouveauAttribue == NiveauAdministration.SuperAdmin && ancienAttribue != NiveauAdministration.SuperAdmin)
        {
            throw new Exceptions.DomainException(
                "Le rôle de super-administrateur ne s'attribue pas depuis l'application.");
        }

        // Both the assigned and the effective levels are compared, so losing a unit-head post that
        // lowers the effective level also needs a SuperAdmin, even when the assigned level does
        // not change.
        if ((nouveauAttribue < ancienAttribue || nouveauEffectif < ancienEffectif)
            && acteur.Niveau != NiveauAdministration.SuperAdmin)
        {
            throw new Exceptions.DomainException(
                "Seul le super-administrateur retire des droits d'administration.");
        }
    }
}
