/*
 * Defines the exception raised on a cryptographic failure in messaging. It stores the failure
 * reason in Motif and builds the user-facing French message from that reason, keeping any
 * underlying exception as the inner cause.
 */
namespace LanbeLia.Application.Messagerie.Crypto;

public sealed class EchecCryptographiqueException : Exception
{
    public EchecCryptographiqueException(MotifEchecCrypto motif, Exception? cause = null)
        : base(Libelle(motif), cause) => Motif = motif;

    public MotifEchecCrypto Motif { get; }

    /// <summary>
    /// Maps each reason to a fixed message. Any value not listed here, including an integer cast to
    /// the enum, gets the generic message.
    /// </summary>
    private static string Libelle(MotifEchecCrypto motif) => motif switch
    {
        MotifEchecCrypto.SignatureInvalide => "La signature de l'expéditeur est invalide : message mis en quarantaine.",
        MotifEchecCrypto.NonDestinataire => "Ce message ne vous est pas destiné.",
        MotifEchecCrypto.ContenuAltere => "Le contenu du message a été altéré.",
        MotifEchecCrypto.VersionNonSupportee => "Ce message utilise un format plus récent : mettez l'application à jour.",
        MotifEchecCrypto.CoffreIllisible => "Impossible d'ouvrir le coffre de clés (mot de passe incorrect ou coffre altéré).",
        MotifEchecCrypto.PieceJointeIncomplete => "La pièce jointe est incomplète ou altérée.",
        MotifEchecCrypto.ProtectionLocaleIllisible => "Les clés locales ne peuvent pas être ouvertes par cette session Windows : reconnectez-vous avec votre mot de passe.",
        _ => "Échec cryptographique."
    };
}
