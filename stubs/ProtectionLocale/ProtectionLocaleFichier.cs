// Remplaçant de ProtectionLocaleDpapi (DPAPI, Windows seulement) pour les exécutions et les
// tests sous Linux : une clé AES-256 par utilisateur, gardée dans un fichier, tient lieu du
// secret de session Windows. À enregistrer avant AddCryptoMessagerie.
using System.Security.Cryptography;
using System.Text;
using LanbeLia.Application.Messagerie.Crypto;

namespace LanbeLia.Stubs;

/// <summary>
/// Protège les secrets au repos par AES-GCM, l'usage servant de données associées : un blob
/// protégé pour un usage ne s'ouvre pas sous un autre.
/// </summary>
public sealed class ProtectionLocaleFichier : IProtectionLocale
{
    private const int TailleNonce = 12;
    private const int TailleTag = 16;
    private readonly byte[] _cle;

    /// <summary>Lit la clé du fichier, ou la crée au premier usage.</summary>
    public ProtectionLocaleFichier(string fichierCle)
    {
        if (!File.Exists(fichierCle))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fichierCle))!);
            File.WriteAllBytes(fichierCle, RandomNumberGenerator.GetBytes(32));
        }
        _cle = File.ReadAllBytes(fichierCle);
    }

    public byte[] Proteger(byte[] clair, string usage)
    {
        var sortie = new byte[TailleNonce + clair.Length + TailleTag];
        RandomNumberGenerator.Fill(sortie.AsSpan(0, TailleNonce));
        using var aes = new AesGcm(_cle, TailleTag);
        aes.Encrypt(sortie.AsSpan(0, TailleNonce), clair, sortie.AsSpan(TailleNonce, clair.Length),
            sortie.AsSpan(TailleNonce + clair.Length), Encoding.UTF8.GetBytes(usage));
        return sortie;
    }

    public byte[] Deproteger(byte[] protege, string usage)
    {
        try
        {
            if (protege.Length < TailleNonce + TailleTag) throw new CryptographicException("Blob trop court.");
            var longueur = protege.Length - TailleNonce - TailleTag;
            var clair = new byte[longueur];
            using var aes = new AesGcm(_cle, TailleTag);
            aes.Decrypt(protege.AsSpan(0, TailleNonce), protege.AsSpan(TailleNonce, longueur),
                protege.AsSpan(TailleNonce + longueur), clair, Encoding.UTF8.GetBytes(usage));
            return clair;
        }
        catch (CryptographicException e)
        {
            throw new EchecCryptographiqueException(MotifEchecCrypto.ProtectionLocaleIllisible, e);
        }
    }
}
