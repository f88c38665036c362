// Remplaçant local de Firebase Auth + Firestore (REST), utilisé pour les exécutions et les tests ici.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace LanbeLia.Stubs.FirebaseLocal;

/// <summary>
/// Authentification e-mail/mot de passe telle que ConnexionFirebase l'appelle : inscription
/// (accounts:signUp), connexion (accounts:signInWithPassword), changement de mot de passe
/// (accounts:update) et rafraîchissement (v1/token). Mots de passe conservés en empreinte PBKDF2 ;
/// jetons aléatoires : le jeton d'accès (idToken, 3600 s) ne vit qu'en mémoire, le jeton de
/// rafraîchissement est gardé en SHA-256 dans le fichier et survit donc à un redémarrage.
/// </summary>
internal sealed class AuthentificationLocale(StockageFirebaseLocal stockage, TimeProvider horloge)
{
    private const int DureeJetonSecondes = 3600;
    private const int IterationsPbkdf2 = 100_000;
    private const string Alphanumerique = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>Jetons d'accès émis : uid et fin de validité.</summary>
    private readonly Dictionary<string, (string Uid, DateTimeOffset Expiration)> _jetonsAcces = new(StringComparer.Ordinal);

    /// <summary>accounts:signUp — EMAIL_EXISTS si l'adresse a déjà un compte.</summary>
    public JsonObject Inscrire(JsonObject corps)
    {
        var (email, motDePasse) = Identifiants(corps);
        if (motDePasse.Length < 6) throw ErreurFirebaseLocale.Auth("WEAK_PASSWORD : Password should be at least 6 characters");
        var empreinteMotDePasse = Hacher(motDePasse);
        lock (stockage.Verrou)
        {
            stockage.Actualiser();
            if (Trouver(email) is not null) throw ErreurFirebaseLocale.Auth("EMAIL_EXISTS");
            var uid = RandomNumberGenerator.GetString(Alphanumerique, 28);
            var compte = new CompteLocal
            {
                Email = email,
                MotDePasse = empreinteMotDePasse,
                CreeLe = ValeursFirestoreLocales.EcrireHorodatage(horloge.GetUtcNow()),
            };
            stockage.Comptes[uid] = compte;
            var reponse = OuvrirSession(uid, compte);
            stockage.Enregistrer();
            return reponse;
        }
    }

    /// <summary>
    /// accounts:signInWithPassword — adresse inconnue et mot de passe faux donnent tous deux
    /// INVALID_LOGIN_CREDENTIALS (ConnexionFirebase enchaîne alors sur signUp s'il doit créer).
    /// </summary>
    public JsonObject Connecter(JsonObject corps)
    {
        var (email, motDePasse) = Identifiants(corps);
        lock (stockage.Verrou)
        {
            stockage.Actualiser();
            if (Trouver(email) is not { } trouve || !Verifier(motDePasse, trouve.Compte.MotDePasse))
                throw ErreurFirebaseLocale.Auth("INVALID_LOGIN_CREDENTIALS");
            if (trouve.Compte.Desactive) throw ErreurFirebaseLocale.Auth("USER_DISABLED");
            var reponse = OuvrirSession(trouve.Uid, trouve.Compte);
            reponse["registered"] = true;
            stockage.Enregistrer();
            return reponse;
        }
    }

    /// <summary>
    /// accounts:update (changement de mot de passe avec l'idToken) : toutes les sessions du compte
    /// sont révoquées et une nouvelle est rendue, que ConnexionFirebase enregistre.
    /// </summary>
    public JsonObject ChangerMotDePasse(JsonObject corps)
    {
        var jeton = Texte(corps, "idToken") ?? throw ErreurFirebaseLocale.Auth("INVALID_ID_TOKEN");
        var motDePasse = Texte(corps, "password") ?? throw ErreurFirebaseLocale.Auth("MISSING_PASSWORD");
        if (motDePasse.Length < 6) throw ErreurFirebaseLocale.Auth("WEAK_PASSWORD : Password should be at least 6 characters");
        var empreinteMotDePasse = Hacher(motDePasse);
        lock (stockage.Verrou)
        {
            stockage.Actualiser();
            if (!_jetonsAcces.TryGetValue(jeton, out var acces)) throw ErreurFirebaseLocale.Auth("INVALID_ID_TOKEN");
            if (acces.Expiration <= horloge.GetUtcNow()) throw ErreurFirebaseLocale.Auth("TOKEN_EXPIRED");
            if (!stockage.Comptes.TryGetValue(acces.Uid, out var compte)) throw ErreurFirebaseLocale.Auth("USER_NOT_FOUND");
            if (compte.Desactive) throw ErreurFirebaseLocale.Auth("USER_DISABLED");
            compte.MotDePasse = empreinteMotDePasse;
            compte.JetonsRafraichissement.Clear();
            foreach (var ancien in _jetonsAcces.Where(j => j.Value.Uid == acces.Uid).Select(j => j.Key).ToList())
            {
                _jetonsAcces.Remove(ancien);
            }
            var reponse = OuvrirSession(acces.Uid, compte);
            stockage.Enregistrer();
            return reponse;
        }
    }

    /// <summary>
    /// v1/token (grant_type=refresh_token, corps de formulaire) : nouveau jeton d'accès ; le jeton
    /// de rafraîchissement reste le même, si bien que deux rafraîchissements simultanés réussissent.
    /// </summary>
    public JsonObject Rafraichir(IFormCollection formulaire)
    {
        if (formulaire["grant_type"] != "refresh_token") throw ErreurFirebaseLocale.Auth("INVALID_GRANT_TYPE");
        var jeton = formulaire["refresh_token"].ToString();
        if (jeton.Length == 0) throw ErreurFirebaseLocale.Auth("MISSING_REFRESH_TOKEN");
        var empreinte = Empreinte(jeton);
        lock (stockage.Verrou)
        {
            stockage.Actualiser();
            var (uid, compte) = stockage.Comptes.FirstOrDefault(c => c.Value.JetonsRafraichissement.Contains(empreinte));
            if (compte is null) throw ErreurFirebaseLocale.Auth("INVALID_REFRESH_TOKEN");
            if (compte.Desactive) throw ErreurFirebaseLocale.Auth("USER_DISABLED");
            var acces = EmettreJetonAcces(uid);
            return new JsonObject
            {
                ["access_token"] = acces,
                ["expires_in"] = DureeJetonSecondes.ToString(CultureInfo.InvariantCulture),
                ["token_type"] = "Bearer",
                ["refresh_token"] = jeton,
                ["id_token"] = acces,
                ["user_id"] = uid,
            };
        }
    }

    /// <summary>
    /// Contrôle du « Bearer » d'un appel Firestore : sans en-tête, refus des règles (403) ; jeton
    /// inconnu, révoqué ou expiré, 401 (ClientFirestore rafraîchit alors et réessaie une fois).
    /// </summary>
    public string VerifierPorteur(HttpRequest requete)
    {
        var entete = requete.Headers.Authorization.ToString();
        if (entete.Length == 0) throw new ErreurFirebaseLocale(403, "Missing or insufficient permissions.", "PERMISSION_DENIED");
        lock (stockage.Verrou)
        {
            if (!entete.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                || !_jetonsAcces.TryGetValue(entete["Bearer ".Length..].Trim(), out var acces)
                || acces.Expiration <= horloge.GetUtcNow())
            {
                throw new ErreurFirebaseLocale(401, "Request had invalid authentication credentials.", "UNAUTHENTICATED");
            }
            return acces.Uid;
        }
    }

    /// <summary>Nouvelle session (jeton d'accès + jeton de rafraîchissement), sous le verrou ; l'appelant enregistre.</summary>
    private JsonObject OuvrirSession(string uid, CompteLocal compte)
    {
        var rafraichissement = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
        compte.JetonsRafraichissement.Add(Empreinte(rafraichissement));
        return new JsonObject
        {
            ["localId"] = uid,
            ["email"] = compte.Email,
            ["idToken"] = EmettreJetonAcces(uid),
            ["refreshToken"] = rafraichissement,
            ["expiresIn"] = DureeJetonSecondes.ToString(CultureInfo.InvariantCulture),
        };
    }

    private string EmettreJetonAcces(string uid)
    {
        var maintenant = horloge.GetUtcNow();
        foreach (var expire in _jetonsAcces.Where(j => j.Value.Expiration <= maintenant).Select(j => j.Key).ToList())
        {
            _jetonsAcces.Remove(expire);
        }
        var jeton = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
        _jetonsAcces[jeton] = (uid, maintenant.AddSeconds(DureeJetonSecondes));
        return jeton;
    }

    private (string Uid, CompteLocal Compte)? Trouver(string email) =>
        stockage.Comptes.Where(c => c.Value.Email == email).Select(c => ((string, CompteLocal)?)(c.Key, c.Value)).FirstOrDefault();

    /// <summary>E-mail (mis en minuscules, comme Firebase) et mot de passe du corps JSON.</summary>
    private static (string Email, string MotDePasse) Identifiants(JsonObject corps)
    {
        var email = Texte(corps, "email")?.Trim().ToLowerInvariant();
        if (email is null || email.Split('@') is not [{ Length: > 0 }, { Length: > 0 }]) throw ErreurFirebaseLocale.Auth("INVALID_EMAIL");
        var motDePasse = Texte(corps, "password");
        if (string.IsNullOrEmpty(motDePasse)) throw ErreurFirebaseLocale.Auth("MISSING_PASSWORD");
        return (email, motDePasse);
    }

    private static string? Texte(JsonObject corps, string nom) =>
        corps[nom] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    /// <summary>Empreinte « pbkdf2-sha256$itérations$sel$hachage » (base64).</summary>
    private static string Hacher(string motDePasse)
    {
        var sel = RandomNumberGenerator.GetBytes(16);
        var hachage = Rfc2898DeriveBytes.Pbkdf2(motDePasse, sel, IterationsPbkdf2, HashAlgorithmName.SHA256, 32);
        return $"pbkdf2-sha256${IterationsPbkdf2}${Convert.ToBase64String(sel)}${Convert.ToBase64String(hachage)}";
    }

    private static bool Verifier(string motDePasse, string empreinte)
    {
        if (empreinte.Split('$') is not ["pbkdf2-sha256", var texteIterations, var texteSel, var texteHachage]
            || !int.TryParse(texteIterations, NumberStyles.None, CultureInfo.InvariantCulture, out var iterations) || iterations < 1)
        {
            return false;
        }
        try
        {
            var attendu = Convert.FromBase64String(texteHachage);
            var calcule = Rfc2898DeriveBytes.Pbkdf2(motDePasse, Convert.FromBase64String(texteSel), iterations, HashAlgorithmName.SHA256, attendu.Length);
            return CryptographicOperations.FixedTimeEquals(calcule, attendu);
        }
        catch (FormatException)
        {
            return false;
        }
    }

    private static string Empreinte(string jeton) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(jeton)));
}
