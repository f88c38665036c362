using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Règle transverse de hiérarchie des messages : un message se conforme au sens hiérarchique de sa trajectoire —
/// on donne des ordres à un subordonné, on rend compte à un supérieur (ou au chef de
/// la structure de l'expéditeur), deux interlocuteurs non hiérarchiques ne s'écrivent qu'en mode libre. Ce type
/// est autonome : il ne dépend pas de la session, de l'auth ni de l'adaptateur réseau.
/// </summary>
public static class RegleHierarchieMessages
{
    /// <summary>
    /// Types allowed only when the sender is above the recipient; Verifier uses this list to word
    /// the refusal.
    /// </summary>
    private static readonly TypeMessage[] VersLeBas =
    [
        TypeMessage.Ordre, TypeMessage.Orientation, TypeMessage.TravailAFaire
    ];

    /// <summary>
    /// Types allowed only when the sender is below the recipient.
    /// </summary>
    private static readonly TypeMessage[] VersLeHaut =
    [
        TypeMessage.CompteRendu, TypeMessage.DemandeValidation
    ];

    /// <summary>
    /// Types allowed in every direction; TypesAutorises also returns this for the transverse case
    /// and for an empty set of directions.
    /// </summary>
    private static readonly TypeMessage[] TousSens =
    [
        TypeMessage.Simple, TypeMessage.Information, TypeMessage.Reponse
    ];

    /// <summary>
    /// Sens d'un échange selon les positions respectives d'expéditeur et de destinataire : même structure — celui
    /// qui porte le commandement descend vers l'autre, qui rend compte monte vers lui, deux non-chefs sont transverses ;
    /// structures différentes — descendant si l'expéditeur est un ancêtre strict de la structure du destinataire,
    /// montant si c'est l'inverse, transverse sinon (MSG-28).
    /// </summary>
    public static SensHierarchique Sens(
        PositionHierarchique expediteur, PositionHierarchique destinataire, ArbreOrganisation arbre)
    {
        // Only the tree is checked; the two positions are used without a null check.
        ArgumentNullException.ThrowIfNull(arbre);

        // Same structure: the tree cannot tell them apart, so the command flag alone decides the
        // direction.
        if (expediteur.StructureId == destinataire.StructureId)
        {
            // Two chiefs or two non-chiefs of one structure are transverse, restricted to the free
            // types.
            return (expediteur.EstChefStructure, destinataire.EstChefStructure) switch
            {
                (true, false) => SensHierarchique.Descendant,
                (false, true) => SensHierarchique.Montant,
                _ => SensHierarchique.Transverse
            };
        }

        // Strict ancestry is tested first, and when the two structures differ at most one of these
        // tests can hold.
        if (arbre.EstAncetreStrict(expediteur.StructureId, destinataire.StructureId))
        {
            // Applies at any depth, not only to the direct parent.
            return SensHierarchique.Descendant;
        }

        // Neither structure contains the other, for example two sibling units, so the exchange is
        // transverse.
        return arbre.EstAncetreStrict(destinataire.StructureId, expediteur.StructureId)
            ? SensHierarchique.Montant
            : SensHierarchique.Transverse;
    }

    /// <summary>Types de message admis pour un sens (MSG-29).</summary>
    public static IReadOnlyList<TypeMessage> TypesAutorises(SensHierarchique sens) => sens switch
    {
        SensHierarchique.Descendant => [.. TousSens, .. VersLeBas],
        SensHierarchique.Montant => [.. TousSens, .. VersLeHaut],
        _ => TousSens
    };

    /// <summary>Types admis pour un ensemble de sens : chaque destinataire restreint le choix, l'intersection tient.</summary>
    public static IReadOnlyList<TypeMessage> TypesAutorises(IEnumerable<SensHierarchique> sens)
    {
        // Duplicates are removed before intersecting; intersecting one list with itself would give
        // the same result.
        var sensDistincts = sens.Distinct().ToList();
        // No recipient gives no restriction beyond the free types.
        if (sensDistincts.Count == 0)
        {
            // Returns the static array without copying it.
            return TousSens;
        }

        // Intersection: with one recipient below and one above, only Simple, Information and
        // Reponse remain. The result is sorted by enum value.
        return sensDistincts
            .Select<SensHierarchique, IEnumerable<TypeMessage>>(s => TypesAutorises(s))
            .Aggregate((a, b) => a.Intersect(b))
            .OrderBy(t => t)
            .ToList();
    }

    /// <summary>Refus explicite et traçable d'un type non permis — la règle ne « grise » pas : elle nomme le manquement.</summary>
    public static void Verifier(TypeMessage type, IEnumerable<SensHierarchique> sens)
    {
        // The list is materialised once because it is read both for the check and for the refusal
        // message.
        var listeSens = sens.ToList();
        // Duplicates are harmless because TypesAutorises removes them.
        if (TypesAutorises(listeSens).Contains(type))
        {
            return;
        }

        // The reasons are tried in order: an order type sent upward first, then a report sent
        // downward, otherwise a generic reason (for example Ordre to a transverse recipient).
        var raison = listeSens.Contains(SensHierarchique.Montant) && VersLeBas.Contains(type)
            ? "on ne donne pas d'ordre ni d'orientation à un supérieur"
            : listeSens.Contains(SensHierarchique.Descendant) && VersLeHaut.Contains(type)
                ? "on ne rend pas compte à un subordonné"
                : "ce type n'est pas admis pour ces destinataires";
        // The message names the type by its business label, so Libelle must cover every type.
        throw new DomainException($"Type « {Libelle(type)} » refusé : {raison}.");
    }

    /// <summary>Action attendue induite par le type (MSG-30) : Ordre/TravailAFaire porte une Exécution, DemandeValidation porte une Validation, Orientation porte une PriseEnCompte, les autres types n'attendent aucune action.</summary>
    public static ActionAttendue ActionPour(TypeMessage type) => type switch
    {
        TypeMessage.Ordre or TypeMessage.TravailAFaire => ActionAttendue.Execution,
        TypeMessage.DemandeValidation => ActionAttendue.Validation,
        TypeMessage.Orientation => ActionAttendue.PriseEnCompte,
        _ => ActionAttendue.Aucune
    };

    /// <summary>Libellé métier du type (ordre des TPO AB-DT-T02).</summary>
    public static string Libelle(TypeMessage type) => type switch
    {
        TypeMessage.Simple => "Message",
        TypeMessage.Information => "Information",
        TypeMessage.Ordre => "Ordre",
        TypeMessage.Orientation => "Orientation",
        TypeMessage.TravailAFaire => "Travail à faire",
        TypeMessage.DemandeValidation => "Demande de validation",
        TypeMessage.CompteRendu => "Compte rendu",
        TypeMessage.Reponse => "Réponse",
        _ => type.ToString()
    };

    /// <summary>Libellé d'un sens pour les messages d'erreur.</summary>
    public static string Libelle(SensHierarchique sens) => sens switch
    {
        SensHierarchique.Descendant => "de la hiérarchie",
        SensHierarchique.Montant => "d'un subordonné",
        _ => "transverse"
    };
}
