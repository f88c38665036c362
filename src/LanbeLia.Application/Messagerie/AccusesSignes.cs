using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Domain.Messagerie;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Accusés signés : création côté lecteur, vérification côté auteur du message.
/// </summary>
internal static class AccusesSignes
{
    /// <summary>
    /// Un accusé contient l'identifiant du message (MessageId) et le type. Forger une
    /// fausse «lu» revient à prétendre qu'un autre poste a lu notre message.
    /// </summary>
    public static async Task<AccuseDistant> CreerAsync(
        ContexteMessagerie contexte,
        ICryptoMessagerie crypto,
        string messageId,
        string expediteurId,
        TypeAccuse type,
        DateTimeOffset le,
        CancellationToken cancellationToken)
    {
        // The time is truncated to whole milliseconds so the signed bytes stay reproducible after
        // a millisecond-precision round trip. The signature starts empty and is filled in below.
        var accuse = new AccuseDistant(
            messageId, expediteurId, contexte.UtilisateurId, type,
            DateTimeOffset.FromUnixTimeMilliseconds(le.ToUnixTimeMilliseconds()),
            Signature: []);
        var trousseau = await contexte.TrousseauAsync(cancellationToken);
        // The data is signed while Signature is still empty. `with` then replaces only Signature,
        // leaving the signed fields unchanged.
        return accuse with { Signature = crypto.Signer(trousseau, accuse.DonneesASigner()) };
    }

    /// <summary>
    /// Rejected when there is no pinned key, when the pinned key is in conflict, or when the
    /// signature is null. Verification uses only the recipient's pinned public keys.
    /// </summary>
    public static bool EstAuthentique(ICryptoMessagerie crypto, AccuseDistant accuse, CleEpinglee? cleDestinataire)
        => cleDestinataire is not null
           && !cleDestinataire.EstEnConflit
           && accuse.Signature is not null
           && crypto.Verifier(
               new ClesPubliques(cleDestinataire.ChiffrementSpki, cleDestinataire.SignatureSpki),
               accuse.DonneesASigner(), accuse.Signature);
}
