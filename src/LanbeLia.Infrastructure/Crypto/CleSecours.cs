/*
 * Generates and parses a 128-bit recovery key written as 30 characters from a 32-symbol alphabet,
 * at 5 bits per character. Formater emits 26 key characters and 4 check characters, taken from
 * SHA-256 over a fixed domain plus the key, then groups them by five with hyphens. Lire undoes the
 * grouping and the case and decodes the first 26 characters. It rejects the text unless the
 * recomputed check characters match the last 4.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LanbeLia.Infrastructure.Crypto;

/// <summary>
/// Clé de secours du coffre : 128 bits d’entropie aléatoire cryptographique, à saisir en
/// 30 caractères de l’alphabet sans ambiguïté quelle que soit la casse, dont 4 caractères de
/// contrôle calculés sur la clé brute et un domaine fixe. Jamais dérivée d’un mot de passe.
/// </summary>
internal static class CleSecours
{
    public const int TailleOctets = 16;
    /// <summary>
    /// 26 characters carry 130 bits, so the 16 key bytes fit with 2 spare bits that must stay zero.
    /// </summary>
    private const int CaracteresCle = 26;
    private const int CaracteresControle = 4;
    private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

    public static (byte[] Octets, string Texte) Generer()
    {
        var octets = RandomNumberGenerator.GetBytes(TailleOctets);
        return (octets, Formater(octets));
    }

    public static string Formater(byte[] octets)
    {
        var brut = Encoder(octets, CaracteresCle) + Controle(octets);
        // 30 characters give six 5-character groups joined by hyphens, 35 characters in all.
        return string.Join('-', Enumerable.Range(0, brut.Length / 5).Select(i => brut.Substring(i * 5, 5)));
    }

    public static byte[] Lire(string texte)
    {
        ArgumentNullException.ThrowIfNull(texte);
        var brut = new StringBuilder();
        foreach (var c in texte.ToUpperInvariant())
        {
            if (c is ' ' or '-')
            {
                continue;
            }

            // Caractères ambigus ramenés à leur équivalent de l’alphabet.
            brut.Append(c switch { 'I' or 'L' => '1', 'O' => '0', _ => c });
        }

        if (brut.Length != CaracteresCle + CaracteresControle)
        {
            throw new FormatException(
                $"La clé de secours comporte {CaracteresCle + CaracteresControle} caractères (6 groupes de 5).");
        }

        var texteNormalise = brut.ToString();
        var octets = Decoder(texteNormalise[..CaracteresCle], TailleOctets);
        // The check characters are computed from the decoded bytes, so a mistyped key character
        // very likely changes them and the input is rejected.
        if (!string.Equals(Controle(octets), texteNormalise[CaracteresCle..], StringComparison.Ordinal))
        {
            throw new FormatException("Clé de secours incorrecte : vérifiez la saisie.");
        }

        return octets;
    }

    private static string Controle(byte[] octets)
    {
        ReadOnlySpan<byte> domaine = "PAC-SECOURS-v1"u8;
        var b = new byte[domaine.Length + octets.Length];
        domaine.CopyTo(b);
        octets.CopyTo(b, domaine.Length);
        // Only the first 20 bits of the 32-byte hash are used, as 4 characters of 5 bits each.
        return Encoder(SHA256.HashData(b), CaracteresControle);
    }

    /// <summary>Gabarit de 5 bits par caractère, octets complétés à droite de zéros.</summary>
    private static string Encoder(byte[] octets, int nombreCaracteres)
    {
        var sb = new StringBuilder(nombreCaracteres);
        for (var i = 0; i < nombreCaracteres; i++)
        {
            sb.Append(Alphabet[LireBits(octets, i * 5)]);
        }

        return sb.ToString();
    }

    private static byte[] Decoder(string texte, int tailleOctets)
    {
        var octets = new byte[tailleOctets];
        for (var i = 0; i < texte.Length; i++)
        {
            var valeur = Alphabet.IndexOf(texte[i], StringComparison.Ordinal);
            if (valeur < 0)
            {
                throw new FormatException($"Caractère « {texte[i]} » invalide dans la clé de secours.");
            }

            EcrireBits(octets, i * 5, valeur);
        }

        return octets;
    }

    private static int LireBits(byte[] octets, int position)
    {
        var valeur = 0;
        for (var i = 0; i < 5; i++)
        {
            var p = position + i;
            // Bits past the end of the array read as zero. This pads the 26th key character, whose
            // last 2 bits lie beyond the 128th bit.
            var octet = p / 8 < octets.Length ? octets[p / 8] : 0;
            valeur = (valeur << 1) | ((octet >> (7 - (p % 8))) & 1);
        }

        return valeur;
    }

    private static void EcrireBits(byte[] octets, int position, int valeur)
    {
        for (var i = 0; i < 5; i++)
        {
            var p = position + i;
            var bit = ((valeur >> (4 - i)) & 1) != 0;
            // Bits 128 and 129 fall outside the 16 bytes. A set bit there means the last key
            // character could not come from Encoder, so the key is rejected.
            if (p / 8 >= octets.Length)
            {
                if (bit)
                {
                    throw new FormatException("Clé de secours incorrecte : vérifiez la saisie.");
                }

                continue;
            }

            if (bit)
            {
                octets[p / 8] |= (byte)(1 << (7 - (p % 8)));
            }
        }
    }
}
