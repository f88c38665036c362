using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Domain.Securite;

/// <summary>
/// Politique d'accès aux tâches personnelles, toujours rapportée aux POSTES (jamais aux individus).
/// Une tâche appartient à un poste : lui seul la modifie ; ses supérieurs hiérarchiques la voient
/// en lecture seule.
/// </summary>
public static class PolitiqueAcces
{
    /// <summary>
    /// Seul le poste propriétaire modifie une tâche ; tout autre lecteur la voit en lecture seule.
    /// </summary>
    public static bool PeutModifierTache(PosteEmploi lecteur, TachePersonnelle tache)
        => tache.PosteProprietaireId == lecteur.Id;

    /// <summary>
    /// Le lecteur peut-il lire les tâches du poste <paramref name="proprietaire"/> ?
    /// Le super-administrateur lit tout et chacun lit ses propres tâches. Un chef de structure lit
    /// celles des postes de sa structure et de son sous-arbre ; tout lecteur lit aussi celles des
    /// sous-arbres de <paramref name="structuresDeleguees"/> (structures confiées en plus de la sienne).
    /// Jamais celles d'un supérieur ni d'un pair d'une autre branche.
    /// </summary>
    public static bool PeutLireTaches(
        PosteEmploi lecteur,
        PosteEmploi proprietaire,
        ArbreOrganisation arbre,
        IReadOnlyCollection<Guid> structuresDeleguees,
        bool estSuperAdmin)
    {
        if (estSuperAdmin || proprietaire.Id == lecteur.Id)
        {
            return true;
        }

        // A unit head reads the whole subtree of his structure, his own structure included, so the
        // other posts of that structure are his subordinates. Any other post reads no one else
        // through the hierarchy: its peers are not its subordinates.
        if (lecteur.EstChefStructure && arbre.EstDansSousArbre(lecteur.StructureId, proprietaire.StructureId))
        {
            return true;
        }

        return structuresDeleguees.Any(s => arbre.EstDansSousArbre(s, proprietaire.StructureId));
    }
}
