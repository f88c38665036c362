/*
 * Checks the messaging rules. The first test derives a message's direction from the sender's and
 * the recipient's positions in the structure tree. The others check which message types each
 * direction allows, the refusal of a type that no recipient's direction allows, the action each
 * type expects, and the default sending quotas. Refusals are expected as a DomainException whose
 * message names the broken rule. ArbreDeTest supplies the structure ids and the tree, and the
 * security tests use them too.
 */
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Messagerie;
using static LanbeLia.Domain.Messagerie.SensHierarchique;
using static LanbeLia.Domain.Messagerie.TypeMessage;

namespace LanbeLia.Tests.Domain;

public sealed class MessagerieReglesTests
{
    /// <summary>
    /// One mebibyte, 1,048,576 bytes. The quota cases show that 5 * Mio is the largest message size
    /// admitted.
    /// </summary>
    private const long Mio = 1024 * 1024;

    /// <summary>
    /// Inside one structure the chef flags decide the direction: chef to member is downward, member
    /// to chef is upward, and chef to chef is transverse. Between structures the tree decides: R to
    /// A1 is expected downward and A1 to R upward, whatever the flags. A to B is expected
    /// transverse even when the sender is chef.
    /// </summary>
    [Theory]
    [InlineData("A", true, "A", false, Descendant)]
    [InlineData("A", false, "A", true, Montant)]
    [InlineData("A", true, "A", true, Transverse)]
    [InlineData("R", false, "A1", true, Descendant)]
    [InlineData("A1", true, "R", false, Montant)]
    [InlineData("A", true, "B", false, Transverse)]
    public void Sens_suit_le_commandement_dans_la_structure_et_l_ascendance_entre_structures(
        string structureExp, bool chefExp, string structureDest, bool chefDest, SensHierarchique attendu)
    {
        var sens = RegleHierarchieMessages.Sens(
            new PositionHierarchique(ArbreDeTest.Id(structureExp), chefExp),
            new PositionHierarchique(ArbreDeTest.Id(structureDest), chefDest),
            ArbreDeTest.Arbre);
        Assert.Equal(attendu, sens);
    }

    [Fact]
    public void TypesAutorises_ordonne_vers_le_bas_rend_compte_vers_le_haut_et_intersecte_les_destinataires()
    {
        // With several recipients the allowed types are the intersection of each direction's set.
        // Downward adds orders and upward adds reports, so mixing both leaves only these three
        // free types. An empty list gives the same three.
        TypeMessage[] libres = [Simple, Information, Reponse];
        // Order() is applied to the two larger sets, so only their contents are asserted. The
        // three-type results are compared in the listed order.
        Assert.Equal([Simple, Information, Ordre, Orientation, TravailAFaire, Reponse], RegleHierarchieMessages.TypesAutorises(Descendant).Order());
        Assert.Equal([Simple, Information, DemandeValidation, CompteRendu, Reponse], RegleHierarchieMessages.TypesAutorises(Montant).Order());
        Assert.Equal(libres, RegleHierarchieMessages.TypesAutorises(Transverse));
        Assert.Equal(libres, RegleHierarchieMessages.TypesAutorises([Descendant, Montant, Montant]));
        Assert.Equal(libres, RegleHierarchieMessages.TypesAutorises([]));
    }

    /// <summary>
    /// Ordre passes when every recipient is downward but fails as soon as one is upward, with
    /// 'supérieur' in the message. Reponse passes for all three directions at once.
    /// </summary>
    [Theory]
    [InlineData(Ordre, null, Descendant, Descendant)]
    [InlineData(Ordre, "supérieur", Descendant, Montant)]
    [InlineData(CompteRendu, "subordonné", Descendant)]
    [InlineData(TravailAFaire, "n'est pas admis", Transverse)]
    [InlineData(Reponse, null, Descendant, Montant, Transverse)]
    public void Verifier_refuse_en_nommant_le_manquement(TypeMessage type, string? raison, params SensHierarchique[] sens)
    {
        // Record.Exception captures the throw, so one theory covers acceptance (a null exception)
        // and refusal (a DomainException carrying the reason text).
        var erreur = Record.Exception(() => RegleHierarchieMessages.Verifier(type, sens));
        if (raison is null)
            Assert.Null(erreur);
        else
            Assert.Contains(raison, Assert.IsType<DomainException>(erreur).Message);
    }

    [Theory]
    [InlineData(Ordre, ActionAttendue.Execution)]
    [InlineData(TravailAFaire, ActionAttendue.Execution)]
    [InlineData(DemandeValidation, ActionAttendue.Validation)]
    [InlineData(Orientation, ActionAttendue.PriseEnCompte)]
    [InlineData(CompteRendu, ActionAttendue.Aucune)]
    public void ActionPour_derive_l_action_attendue_du_type(TypeMessage type, ActionAttendue attendue)
        => Assert.Equal(attendue, RegleHierarchieMessages.ActionPour(type));

    /// <summary>
    /// The first row sits exactly on every ceiling and passes: 5 Mio, 10 attachments and 50
    /// recipients. 199 messages already sent plus this one makes 200, and 45 Mio plus 5 Mio makes
    /// 50 Mio. Each later row breaks exactly one ceiling, and the check must report that one.
    /// </summary>
    [Theory]
    [InlineData(5 * Mio, 10, 50, 199, 45 * Mio, null)]
    [InlineData(1, 0, 0, 0, 0, "au moins un destinataire")]
    [InlineData(1, 0, 51, 0, 0, "50 destinataires")]
    [InlineData(1, 11, 1, 0, 0, "10 pièces jointes")]
    [InlineData(5 * Mio + 1, 0, 1, 0, 0, "dépasse 5 Mo")]
    [InlineData(1, 0, 1, 200, 0, "200 messages")]
    [InlineData(1, 0, 1, 0, 50 * Mio, "Volume d'envoi")]
    public void Verifier_les_quotas_admet_les_plafonds_et_nomme_le_premier_depasse(
        long taille, int piecesJointes, int destinataires, int messagesDuJour, long octetsDuJour, string? motif)
    {
        var erreur = Record.Exception(() => QuotasEnvoi.ParDefaut.Verifier(
            taille, piecesJointes, destinataires, new ConsommationJour(messagesDuJour, octetsDuJour)));
        if (motif is null)
            Assert.Null(erreur);
        else
            Assert.Contains(motif, Assert.IsType<DomainException>(erreur).Message);
    }
}
