/*
 * Lists the reasons a cryptographic operation on mail, vaults, attachments or local protection can
 * fail.
 */
namespace LanbeLia.Application.Messagerie.Crypto;

public enum MotifEchecCrypto
{
    SignatureInvalide,
    NonDestinataire,
    ContenuAltere,
    VersionNonSupportee,
    CoffreIllisible,
    PieceJointeIncomplete,
    ProtectionLocaleIllisible,
}
