using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace LanbeLia.Domain.Securite;

/// <summary>
/// Hachage des mots de passe par PBKDF2-SHA-256 avec sel aléatoire.
/// Le hash est auto-descriptif : <c>PBKDF2-SHA256$itérations$sel$empreinte</c> (sel et empreinte
/// en Base64), soit moins de 100 caractères pour une colonne de 256.
/// </summary>
public static class MotDePasseHasher
{
    /// <summary>Préfixe de l'algorithme dans le hash enregistré.</summary>
    private const string Algorithme = "PBKDF2-SHA256";

    private const char Separateur = '$';

    /// <summary>Taille du sel aléatoire, en octets.</summary>
    private const int TailleSel = 16;

    /// <summary>Taille de l'empreinte dérivée, en octets.</summary>
    private const int TailleEmpreinte = 32;

    /// <summary>
    /// Calcule le hash enregistrable d'un mot de passe avec <paramref name="iterations"/> itérations.
    /// </summary>
    public static string Hacher(string motDePasse, int iterations)
    {
        ArgumentNullException.ThrowIfNull(motDePasse);
        ArgumentOutOfRangeException.ThrowIfLessThan(iterations, 1);

        // A fresh salt per hash, so two accounts with the same password never share a hash.
        var sel = RandomNumberGenerator.GetBytes(TailleSel);
        var empreinte = Deriver(motDePasse, sel, iterations, TailleEmpreinte);

        return string.Join(
            Separateur,
            Algorithme,
            iterations.ToString(CultureInfo.InvariantCulture),
            Convert.ToBase64String(sel),
            Convert.ToBase64String(empreinte));
    }

    /// <summary>
    /// Vrai si le mot de passe correspond au hash enregistré. Un hash illisible donne faux, jamais
    /// d'exception ; la comparaison des empreintes se fait en temps constant.
    /// </summary>
    public static bool Verifier(string motDePasse, string hashEnregistre)
    {
        if (motDePasse is null || !TryLire(hashEnregistre, out var iterations, out var sel, out var attendue))
        {
            return false;
        }

        // The stored length is used, so a hash written with another output size still verifies.
        var calculee = Deriver(motDePasse, sel, iterations, attendue.Length);
        return CryptographicOperations.FixedTimeEquals(calculee, attendue);
    }

    /// <summary>
    /// Vrai si le hash enregistré n'a pas été calculé avec les paramètres courants (algorithme,
    /// tailles, nombre d'itérations) ou s'il est illisible : il faut alors le recalculer dès que le
    /// mot de passe en clair est connu.
    /// </summary>
    public static bool DoitEtreRecalcule(string hashEnregistre, int iterations)
    {
        // Any difference counts, a higher stored count included: the configured value is the
        // reference.
        return !TryLire(hashEnregistre, out var iterationsEnregistrees, out var sel, out var empreinte)
            || iterationsEnregistrees != iterations
            || sel.Length != TailleSel
            || empreinte.Length != TailleEmpreinte;
    }

    private static byte[] Deriver(string motDePasse, byte[] sel, int iterations, int taille)
        => Rfc2898DeriveBytes.Pbkdf2(
            Encoding.UTF8.GetBytes(motDePasse), sel, iterations, HashAlgorithmName.SHA256, taille);

    /// <summary>Découpe un hash enregistré ; faux s'il n'est pas au format attendu.</summary>
    private static bool TryLire(string? hash, out int iterations, out byte[] sel, out byte[] empreinte)
    {
        iterations = 0;
        sel = [];
        empreinte = [];

        var parties = hash?.Split(Separateur);
        if (parties is not { Length: 4 }
            || parties[0] != Algorithme
            || !int.TryParse(parties[1], NumberStyles.None, CultureInfo.InvariantCulture, out iterations)
            || iterations < 1)
        {
            return false;
        }

        try
        {
            sel = Convert.FromBase64String(parties[2]);
            empreinte = Convert.FromBase64String(parties[3]);
        }
        catch (FormatException)
        {
            return false;
        }

        return sel.Length > 0 && empreinte.Length > 0;
    }
}
