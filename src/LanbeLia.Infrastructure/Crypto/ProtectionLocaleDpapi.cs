using System.Security.Cryptography;
using LanbeLia.Application.Messagerie.Crypto;

namespace LanbeLia.Infrastructure.Crypto;

/// <summary>
/// Protection locale par DPAPI, liée au compte utilisateur courant.
/// </summary>
public sealed class ProtectionLocaleDpapi : IProtectionLocale
{
    /// <inheritdoc />
    public byte[] Proteger(byte[] clair, string usage)
    {
        ArgumentNullException.ThrowIfNull(clair);
        if (!OperatingSystem.IsWindows()) throw PlateformeNonSupportee();
        // CurrentUser scope: another Windows account on the same machine cannot unprotect these
        // blobs.
        return ProtectedData.Protect(clair, Entropie(usage), DataProtectionScope.CurrentUser);
    }

    /// <inheritdoc />
    public byte[] Deproteger(byte[] protege, string usage)
    {
        ArgumentNullException.ThrowIfNull(protege);
        if (!OperatingSystem.IsWindows()) throw PlateformeNonSupportee();

        try
        {
            return ProtectedData.Unprotect(protege, Entropie(usage), DataProtectionScope.CurrentUser);
        }
        catch (CryptographicException e)
        {
            // A blob from another account, another usage or altered bytes all end up as
            // ProtectionLocaleIllisible.
            throw new EchecCryptographiqueException(MotifEchecCrypto.ProtectionLocaleIllisible, e);
        }
    }

    /// <summary>
    /// Chaque usage a son entropie : une blob protégée pour un usage ne se laisse pas
    /// rejouer pour un autre même sur la même machine.
    /// </summary>
    private static byte[] Entropie(string usage)
    {
        // A blank usage is refused so that every blob is bound to a named purpose.
        ArgumentException.ThrowIfNullOrWhiteSpace(usage);
        return AesGcmOutils.Texte("PAC-LOCAL-v1|" + usage);
    }

    private static PlatformNotSupportedException PlateformeNonSupportee()
        => new("La protection locale des clés requiert Windows (DPAPI).");
}
