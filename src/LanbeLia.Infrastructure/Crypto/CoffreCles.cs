/*
 * Turns a password into two unrelated 32-byte secrets and seals a private keyring with them.
 * Deriver runs PBKDF2-SHA-256 over the NFC-normalised password, salted from the context and the
 * normalised account id. It then expands the result with HKDF under two labels into a remote
 * secret and a vault key. Sceller and Ouvrir combine the vault key with the 16-byte recovery key
 * through HKDF-Extract, so both must receive the same pair and the same owner id. The keyring is
 * serialised, encrypted under a fresh nonce and bound to its owner through the associated data.
 */
using System.Buffers.Text;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Domain.Securite;

namespace LanbeLia.Infrastructure.Crypto;

/// <summary>
/// Service cryptographique du coffre : dérivation déterministe depuis le mot de passe
/// (PBKDF2-SHA-256 puis HKDF-SHA-256) en deux secrets <b>différents</b> — un secret distant et une
/// clé de coffre —, combinaison de la clé de coffre avec la clé brute de secours (HKDF-SHA-256),
/// et scellement du trousseau en AES-256-GCM lié à son propriétaire (<c>PAC-COFFRE-v1</c>).
/// </summary>
public sealed class CoffreCles : ICoffreCles
{
    /// <summary>Version portée dans le coffre scellé.</summary>
    public const int VersionCoffre = 1;

    /// <summary>
    /// Different HKDF info labels give independent outputs from the same master key, so the remote
    /// secret does not reveal the vault key.
    /// </summary>
    private static readonly byte[] InfoDistant = "PAC-FIREBASE-v1"u8.ToArray();
    private static readonly byte[] InfoCoffre = "PAC-COFFRE-v1"u8.ToArray();

    /// <summary>600 000 itérations, palier proposé par OWASP pour PBKDF2-SHA-256.</summary>
    public const int IterationsParDefaut = 600_000;

    private readonly int _iterations;

    public CoffreCles() : this(IterationsParDefaut)
    {
    }

    public CoffreCles(int iterations)
    {
        // Zero or negative counts are refused; the parameterless constructor uses the default
        // count.
        ArgumentOutOfRangeException.ThrowIfLessThan(iterations, 1);
        _iterations = iterations;
    }

    public int IterationsCourantes => _iterations;

    public SecretsDerives Deriver(string motDePasse, string identifiant, string contexte,
        int? iterations = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(motDePasse);
        ArgumentException.ThrowIfNullOrWhiteSpace(contexte);
        // A per-call count overrides the instance's count, and it is checked again here because it
        // never passed through the constructor.
        var n = iterations ?? _iterations;
        ArgumentOutOfRangeException.ThrowIfLessThan(n, 1, nameof(iterations));

        var uid = RegleCompte.NormaliserIdentifiant(identifiant);
        // The salt is deterministic: the same trimmed context and account id always give the same
        // 32-byte salt, so the same password re-derives the same secrets.
        var sel = SHA256.HashData(Encoding.UTF8.GetBytes($"PAC-SEL-v1|{contexte.Trim()}|{uid}"));
        // FormC normalisation makes the composed and decomposed forms of the same accented
        // password yield identical bytes.
        var motDePasseNfc = Encoding.UTF8.GetBytes(motDePasse.Normalize(NormalizationForm.FormC));
        var maitre = Rfc2898DeriveBytes.Pbkdf2(
            password: motDePasseNfc,
            salt: sel,
            iterations: n,
            hashAlgorithm: HashAlgorithmName.SHA256,
            outputLength: AesGcmOutils.TailleCle);

        try
        {
            var secretDistant = HKDF.Expand(HashAlgorithmName.SHA256, maitre,
                AesGcmOutils.TailleCle, InfoDistant);
            var cleCoffre = HKDF.Expand(HashAlgorithmName.SHA256, maitre,
                AesGcmOutils.TailleCle, InfoCoffre);
            // Only the base64url text leaves the method, and the raw remote-secret bytes are
            // zeroed right after encoding.
            var secretLisible = Base64Url.EncodeToString(secretDistant);
            CryptographicOperations.ZeroMemory(secretDistant);
            return new SecretsDerives(secretLisible, cleCoffre);
        }
        finally
        {
            // The master key and the password bytes are wiped whether derivation succeeds or
            // throws.
            CryptographicOperations.ZeroMemory(maitre);
            CryptographicOperations.ZeroMemory(motDePasseNfc);
        }
    }

    public CleSecoursGeneree GenererCleSecours()
    {
        var (octets, texte) = CleSecours.Generer();
        return new CleSecoursGeneree(octets, texte);
    }

    public byte[] LireCleSecours(string texte) => CleSecours.Lire(texte);

    public CoffreScelle Sceller(TrousseauPrive trousseau, byte[] cleCoffre, byte[] cleSecours,
        string proprietaireId)
    {
        ArgumentNullException.ThrowIfNull(trousseau);
        ClesEc.VerifierIdentifiant(proprietaireId, nameof(proprietaireId));

        var cle = Combiner(cleCoffre, cleSecours);
        var clair = Serialiser(trousseau);
        try
        {
            var nonce = RandomNumberGenerator.GetBytes(AesGcmOutils.TailleNonce);
            // Each seal draws a new random 12-byte nonce, stored beside the ciphertext.
            // IterationsDerivation records the instance's iteration count.
            return new CoffreScelle(
                Version: VersionCoffre,
                IterationsDerivation: _iterations,
                Nonce: nonce,
                Chiffre: AesGcmOutils.Chiffrer(cle, nonce, clair, DonneesAssociees(proprietaireId)));
        }
        finally
        {
            // The combined key and the serialised keyring are wiped after use, while cleCoffre and
            // cleSecours remain the caller's to clear.
            CryptographicOperations.ZeroMemory(clair);
            CryptographicOperations.ZeroMemory(cle);
        }
    }

    public TrousseauPrive Ouvrir(CoffreScelle coffre, byte[] cleCoffre, byte[] cleSecours,
        string proprietaireId)
    {
        ArgumentNullException.ThrowIfNull(coffre);
        var cle = Combiner(cleCoffre, cleSecours);
        try
        {
            return Ouvrir(coffre, cle, proprietaireId);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(cle);
        }
    }

    /// <summary>Tag d’authentification invalide ou clair corrompu, réponse indiscernable.</summary>
    private static TrousseauPrive Ouvrir(CoffreScelle coffre, byte[] cle, string proprietaireId)
    {
        ClesEc.VerifierIdentifiant(proprietaireId, nameof(proprietaireId));
        // A bad version, a wrong nonce length and a missing ciphertext are all reported with the
        // same CoffreIllisible reason as a bad tag.
        if (coffre.Version != VersionCoffre)
        {
            throw new EchecCryptographiqueException(MotifEchecCrypto.CoffreIllisible);
        }

        if (coffre.Nonce is not { Length: AesGcmOutils.TailleNonce } || coffre.Chiffre is null)
        {
            throw new EchecCryptographiqueException(MotifEchecCrypto.CoffreIllisible);
        }

        byte[] clair;
        try
        {
            clair = AesGcmOutils.Dechiffrer(cle, coffre.Nonce, coffre.Chiffre,
                DonneesAssociees(proprietaireId));
        }
        catch (CryptographicException e)
        {
            // A wrong password, a wrong recovery key, another owner id or altered data all fail
            // the tag check and surface here in the same way.
            throw new EchecCryptographiqueException(MotifEchecCrypto.CoffreIllisible, e);
        }

        try
        {
            return Deserialiser(clair);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(clair);
        }
    }

    private static byte[] Combiner(byte[] cleCoffre, byte[] cleSecours)
    {
        ArgumentNullException.ThrowIfNull(cleCoffre);
        ArgumentNullException.ThrowIfNull(cleSecours);
        // Lengths are checked before HKDF, so a key of the wrong size fails with an
        // ArgumentException instead of silently giving a different key.
        if (cleCoffre.Length != AesGcmOutils.TailleCle)
        {
            throw new ArgumentException("La clé de coffre doit faire 32 octets.", nameof(cleCoffre));
        }

        if (cleSecours.Length != CleSecours.TailleOctets)
        {
            throw new ArgumentException("La clé de secours doit faire 16 octets.", nameof(cleSecours));
        }

        // Extraction HKDF : la clé de coffre sert de matériau, la clé de secours de sel.
        return HKDF.Extract(HashAlgorithmName.SHA256, cleCoffre, cleSecours);
    }

    /// <summary>
    /// Binding the owner id means a vault copied to another account fails to open.
    /// </summary>
    private static byte[] DonneesAssociees(string proprietaireId) =>
        AesGcmOutils.Texte($"PAC-COFFRE-v{VersionCoffre}|{proprietaireId}");

    private static byte[] Serialiser(TrousseauPrive trousseau)
    {
        using var ms = new MemoryStream();
        using (var ecrivain = new BinaryWriter(ms, Encoding.UTF8, leaveOpen: true))
        {
            // The layout is a 4-byte little-endian length followed by the bytes, first for the
            // encryption key and then for the signature key.
            ecrivain.Write(trousseau.ChiffrementPkcs8.Length);
            ecrivain.Write(trousseau.ChiffrementPkcs8);
            ecrivain.Write(trousseau.SignaturePkcs8.Length);
            ecrivain.Write(trousseau.SignaturePkcs8);
        }

        return ms.ToArray();
    }

    private static TrousseauPrive Deserialiser(byte[] clair)
    {
        try
        {
            using var lecteur = new BinaryReader(new MemoryStream(clair, writable: false));
            // A negative length makes ReadBytes throw ArgumentOutOfRangeException, and a missing
            // length prefix throws EndOfStreamException. Both are mapped to CoffreIllisible.
            var chiffrement = lecteur.ReadBytes(lecteur.ReadInt32());
            var signature = lecteur.ReadBytes(lecteur.ReadInt32());
            return new TrousseauPrive(chiffrement, signature);
        }
        catch (Exception e) when (e is EndOfStreamException or ArgumentOutOfRangeException or IOException)
        {
            throw new EchecCryptographiqueException(MotifEchecCrypto.CoffreIllisible, e);
        }
    }
}
