using System.Security.Cryptography;

namespace LanbeLia.Application.Messagerie.Crypto;

/// <summary>
/// Protection des secrets au repos sur le poste.
/// </summary>
public interface IProtectionLocale
{
    /// <summary>Étiquette l'usage pour qu'une graine ne puisse pas être rejouée ailleurs.</summary>
    byte[] Proteger(byte[] clair, string usage);

    /// <summary>
    /// The usage must match the one given to Proteger.
    /// </summary>
    byte[] Deproteger(byte[] protege, string usage);
}
