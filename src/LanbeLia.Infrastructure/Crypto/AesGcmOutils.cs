/*
 * Wraps AES-256-GCM with a 16-byte tag so that one byte array carries the ciphertext followed by
 * its tag. Chiffrer writes that layout, and Dechiffrer splits it back apart.
 */
using System.Security.Cryptography;
using System.Text;

namespace LanbeLia.Infrastructure.Crypto;

/// <summary>Primitifs AES-256-GCM partagés par le chiffrement des pièces jointes et le scellement du coffre.</summary>
internal static class AesGcmOutils
{
    public const int TailleCle = 32;
    public const int TailleNonce = 12;
    public const int TailleTag = 16;

    /// <summary>Chiffre, tag inclus en fin de tableau.</summary>
    public static byte[] Chiffrer(byte[] cle, ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> clair,
        ReadOnlySpan<byte> donneesAssociees)
    {
        using var aes = new AesGcm(cle, TailleTag);
        // The ciphertext is as long as the plaintext, so a 100-byte input gives a 116-byte result:
        // ciphertext in bytes 0..99 and the tag in bytes 100..115.
        var sortie = new byte[clair.Length + TailleTag];
        aes.Encrypt(nonce, clair, sortie.AsSpan(0, clair.Length), sortie.AsSpan(clair.Length),
            donneesAssociees);
        return sortie;
    }

    /// <summary>Une <see cref="CryptographicException"/> signale un tag invalide.</summary>
    public static byte[] Dechiffrer(byte[] cle, ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> chiffreEtTag,
        ReadOnlySpan<byte> donneesAssociees)
    {
        // Anything shorter than a tag cannot hold one, and even an empty plaintext yields exactly
        // 16 bytes.
        if (chiffreEtTag.Length < TailleTag)
        {
            throw new CryptographicException("Chiffré trop court.");
        }

        using var aes = new AesGcm(cle, TailleTag);
        var longueur = chiffreEtTag.Length - TailleTag;
        var clair = new byte[longueur];
        // Decrypt throws CryptographicException when the key, nonce, tag or associated data do not
        // match what was encrypted.
        aes.Decrypt(nonce, chiffreEtTag[..longueur], chiffreEtTag[longueur..], clair, donneesAssociees);
        return clair;
    }

    public static byte[] Texte(string valeur) => Encoding.UTF8.GetBytes(valeur);
}
