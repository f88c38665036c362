using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace LanbeLia.Infrastructure.Crypto;

/// <summary>
/// Décodage des clés publiques et privées : courbe <b>P-256 nommée</b> uniquement, clés ECDH et
/// ECDSA en SubjectPublicKeyInfo et en PKCS#8. Les octets reçus sont non fiables : un format
/// invalide se traduit par une <see cref="CryptographicException"/>.
/// </summary>
internal static partial class ClesEc
{
    private const int TailleCourbe = 256;

    public static ECDiffieHellman EcdhPublique(byte[] spki) =>
        Controler(Importer(ECDiffieHellman.Create(), k => k.ImportSubjectPublicKeyInfo(spki, out _)));

    public static ECDiffieHellman EcdhPrivee(byte[] pkcs8) =>
        Controler(Importer(ECDiffieHellman.Create(), k => k.ImportPkcs8PrivateKey(pkcs8, out _)));

    public static ECDsa EcdsaPublique(byte[] spki) =>
        Controler(Importer(ECDsa.Create(), k => k.ImportSubjectPublicKeyInfo(spki, out _)));

    public static ECDsa EcdsaPrivee(byte[] pkcs8) =>
        Controler(Importer(ECDsa.Create(), k => k.ImportPkcs8PrivateKey(pkcs8, out _)));

    /// <summary>
    /// Identifiant de compte : 1 à 128 caractères du jeu <c>A-Z a-z 0-9 - _</c>.
    /// </summary>
    [GeneratedRegex("^[A-Za-z0-9_-]{1,128}$", RegexOptions.CultureInvariant)]
    private static partial Regex FormatIdentifiant();

    /// <summary>
    /// A null input is rejected before the regex runs, so it returns false rather than throwing.
    /// </summary>
    public static bool IdentifiantValide(string identifiant) =>
        identifiant is not null && FormatIdentifiant().IsMatch(identifiant);

    public static void VerifierIdentifiant(string identifiant, string nomParametre)
    {
        if (!IdentifiantValide(identifiant))
        {
            throw new ArgumentException(
                "Identifiant invalide : 1 à 128 caractères parmi A-Z, a-z, 0-9, « - » et « _ ».",
                nomParametre);
        }
    }

    private static T Importer<T>(T cle, Action<T> import) where T : AsymmetricAlgorithm
    {
        try
        {
            import(cle);
            return cle;
        }
        catch
        {
            // A failed import releases the freshly created key and rethrows the original
            // exception.
            cle.Dispose();
            throw;
        }
    }

    private static T Controler<T>(T cle) where T : AsymmetricAlgorithm
    {
        // Only the public parameters are exported, so the check never reads private key material.
        var courbe = cle switch
        {
            ECDiffieHellman ecdh => ecdh.ExportParameters(false).Curve,
            ECDsa ecdsa => ecdsa.ExportParameters(false).Curve,
            _ => default
        };

        // The size check alone would accept an explicit 256-bit curve, so the named-curve test is
        // needed as well.
        if (cle.KeySize != TailleCourbe || !courbe.IsNamed)
        {
            // The key is disposed before throwing, because the caller never receives it.
            cle.Dispose();
            throw new CryptographicException(
                "Clé EC refusée : seule une courbe nommée de 256 bits (P-256) est admise.");
        }

        return cle;
    }
}
