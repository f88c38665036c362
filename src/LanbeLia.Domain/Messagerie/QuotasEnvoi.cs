using LanbeLia.Domain.Exceptions;

namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Plafonds d'envoi d'un compte : par message (volume, pièces jointes, destinataires) et par jour
/// (messages, volume). Le relais est gratuit et partagé : un envoi refusé ici ne coûte rien au
/// quota commun.
/// </summary>
public sealed record QuotasEnvoi(
    long OctetsParMessage,
    int PiecesJointesParMessage,
    int DestinatairesParMessage,
    int MessagesParJour,
    long OctetsParJour)
{
    private const long Mio = 1024 * 1024;

    /// <summary>
    /// Valeurs retenues : 5 Mio par message (sous la taille d'une écriture unique du relais une fois
    /// chiffré et encodé), 10 pièces jointes, 50 destinataires, 200 messages et 50 Mio par jour.
    /// </summary>
    public static QuotasEnvoi ParDefaut { get; } = new(5 * Mio, 10, 50, 200, 50 * Mio);

    /// <summary>
    /// Refuse, en le nommant, l'envoi d'un message de <paramref name="taille"/> octets qui dépasse un
    /// plafond par message ou qui, ajouté à la <paramref name="consommation"/> du jour, dépasserait
    /// un plafond journalier.
    /// </summary>
    public void Verifier(long taille, int piecesJointes, int destinataires, ConsommationJour consommation)
    {
        if (destinataires <= 0)
            throw new DomainException("Indiquez au moins un destinataire.");
        if (destinataires > DestinatairesParMessage)
            throw new DomainException(
                $"Un message compte au plus {DestinatairesParMessage} destinataires (copies comprises).");
        if (piecesJointes > PiecesJointesParMessage)
            throw new DomainException(
                $"Un message porte au plus {PiecesJointesParMessage} pièces jointes.");
        if (taille > OctetsParMessage)
            throw new DomainException(
                $"Le message dépasse {EnMio(OctetsParMessage)} Mo, pièces jointes comprises.");
        if (consommation.MessagesEnvoyes >= MessagesParJour)
            throw new DomainException(
                $"Limite de {MessagesParJour} messages par jour atteinte : nouvel envoi possible demain.");
        if (consommation.OctetsEnvoyes + taille > OctetsParJour)
            throw new DomainException(
                $"Volume d'envoi du jour dépassé ({EnMio(OctetsParJour)} Mo) : nouvel envoi possible demain.");
    }

    private static string EnMio(long octets) => (octets / (double)Mio).ToString("0.#");
}
