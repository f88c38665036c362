/*
 * Signs each local account into its own Firebase email/password identity over the REST API and
 * keeps its tokens in memory, keyed by local account id. A protected copy of the uid and refresh
 * token is written to one file per account. ConnecterAsync, ChangerMotDePasseAsync and
 * OuvrirCompteDistantAsync each end in Enregistrer, which fills the shared session table that
 * JetonAsync then reads and refreshes. Server errors (5xx) are raised as HttpRequestException, so
 * callers can treat them as being offline. Other failed answers become short error codes that
 * Libelle maps to French messages.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Securite;

namespace LanbeLia.Cloud;

/// <summary>
/// Authentification Firebase partagée (une instance par processus). Chaque utilisateur dispose d'UN compte e-mail/mot de passe distinct,
/// sous une <b>adresse e-mail technique privée</b> dérivée de son identifiant ; la connexion normale peut créer le compte.
/// Changement du mot de passe distant via <see cref="ChangerMotDePasseAsync"/>.
/// Jetons rafraîchis à la demande et enregistrés protégés, un fichier par compte. Configuration <see cref="FirebaseOptions"/>.
/// </summary>
public sealed partial class ConnexionFirebase : IConnexionDistante, IIdentiteMessagerie
{
    private const string DomaineTechnique = "comptes.pac-messagerie.invalid";
    /// <summary>
    /// Tokens count as expired two minutes early: with expiresIn "3600", a token obtained at time t
    /// is reused until t + 58 minutes and then refreshed.
    /// </summary>
    private static readonly TimeSpan MargeExpiration = TimeSpan.FromMinutes(2);

    private readonly FirebaseOptions _options;
    private readonly HttpClient _http;
    private readonly ISessionUtilisateur _session;
    private readonly IProtectionLocale _protection;
    private readonly TimeProvider _horloge;
    private readonly string _dossier;
    /// <summary>
    /// Guards the _sessions table, the mutable fields of each EtatSession, and the temporary-file
    /// write in Enregistrer.
    /// </summary>
    private readonly object _verrou = new();
    /// <summary>
    /// Keyed by the local account id, not by the Firebase uid.
    /// </summary>
    private readonly Dictionary<Guid, EtatSession> _sessions = new();

    public ConnexionFirebase(FirebaseOptions options, HttpClient http, ISessionUtilisateur session, IProtectionLocale protection, TimeProvider horloge, string dossierSessions)
    {
        // Options are validated before any field is set, so a bad configuration fails
        // construction.
        options.Valider();
        _options = options;
        _http = http;
        _session = session;
        _protection = protection;
        _horloge = horloge;
        _dossier = dossierSessions;
    }

    /// <summary>
    /// Null when no local account is signed in or no session state is found for it.
    /// </summary>
    public string? UtilisateurIdCourant => _session.CompteId is { } c && Charger(c) is { } s ? s.Uid : null;

    /// <summary>Contexte de dérivation : le projectId, aussi utilisé dans l'adresse e-mail technique privée.</summary>
    public string ContexteDerivation => _options.ProjectId;

    /// <summary>Connecte le compte distant associé à <paramref name="compteId"/>, en le créant s'il est absent et que <paramref name="creerSiAbsent"/> est vrai.</summary>
    public async Task ConnecterAsync(Guid compteId, string identifiant, string motDePasseDistant, bool creerSiAbsent, CancellationToken cancellationToken = default)
    {
        // Sign-in is tried first. Only the three not-found or wrong-credential codes, and only
        // with creerSiAbsent, lead to a sign-up with the same address and password.
        var adresse = AdresseTechnique(identifiant);
        var reponse = await AppelerAuthAsync("accounts:signInWithPassword", adresse, motDePasseDistant, cancellationToken);
        if (reponse.Erreur is "EMAIL_NOT_FOUND" or "INVALID_LOGIN_CREDENTIALS" or "INVALID_PASSWORD" && creerSiAbsent)
        {
            reponse = await AppelerAuthAsync("accounts:signUp", adresse, motDePasseDistant, cancellationToken);
            // EMAIL_EXISTS here means the address is already registered even though sign-in
            // rejected this password, so no account can be created.
            if (reponse.Erreur == "EMAIL_EXISTS")
            {
                throw new DomainException("Un compte en ligne existe déjà pour cet identifiant avec un autre mot de passe : contactez l'administrateur.");
            }
        }
        // Reached both by a failed sign-in without creation and by a sign-up that failed with any
        // code other than EMAIL_EXISTS.
        if (reponse.Erreur is not null)
        {
            throw new DomainException(Libelle(reponse.Erreur));
        }

        var corps = reponse.Corps!;
        // expiresIn arrives as a string of seconds and is parsed with the invariant culture, so
        // the result does not depend on the machine's culture.
        var etat = new EtatSession(corps["localId"]!.GetValue<string>(), corps["refreshToken"]!.GetValue<string>())
        {
            JetonAcces = corps["idToken"]!.GetValue<string>(),
            Expiration = _horloge.GetUtcNow().AddSeconds(double.Parse(corps["expiresIn"]!.GetValue<string>(), CultureInfo.InvariantCulture)),
        };
        // Replaces any previous session of this local account, in memory and on disk.
        Enregistrer(compteId, etat);
    }

    /// <summary>Jeton d'accès valide (rafraîchissement silencieux sur marge d'expiration). Usage interne des fabriques du package.</summary>
    internal async Task<string> JetonAsync(CancellationToken cancellationToken)
    {
        // Needs both a signed-in local account and a stored session; if either is missing, this
        // raises AccesDistantRefuseException rather than a network error.
        if (_session.CompteId is not { } compte) throw new AccesDistantRefuseException("Aucun compte connecté.");
        var etat = Charger(compte) ?? throw new AccesDistantRefuseException("Messagerie en ligne non activée sur ce poste.");
        lock (_verrou)
        {
            // Fast path: a token still valid beyond the margin is returned without any HTTP call.
            if (etat.JetonAcces is not null && etat.Expiration - MargeExpiration > _horloge.GetUtcNow())
            {
                return etat.JetonAcces;
            }
        }
        // The refresh is sent to the token endpoint as form data, and its answer uses snake_case
        // fields (id_token, refresh_token, expires_in), unlike the camelCase sign-in answers.
        using var contenu = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "refresh_token",
            ["refresh_token"] = etat.JetonRafraichissement,
        });
        using var reponse = await _http.PostAsync(_options.UrlJeton + "?key=" + _options.ApiKey, contenu, cancellationToken);
        var corps = await reponse.Content.ReadFromJsonAsync<JsonObject>(cancellationToken);
        if (!reponse.IsSuccessStatusCode || corps?["id_token"] is null)
        {
            // A 5xx status becomes HttpRequestException. Any other failure, including a success
            // status without id_token, means the refresh token no longer works and the user must
            // re-enable messaging with the password.
            if ((int)reponse.StatusCode >= 500)
            {
                throw new HttpRequestException("Service d'authentification indisponible.");
            }
            throw new AccesDistantRefuseException("Session en ligne expirée ou révoquée : réactivez la messagerie avec votre mot de passe.");
        }
        lock (_verrou)
        {
            // The refresh token is replaced as well, so the file written next holds the newest
            // one.
            etat.JetonAcces = corps["id_token"]!.GetValue<string>();
            etat.JetonRafraichissement = corps["refresh_token"]!.GetValue<string>();
            etat.Expiration = _horloge.GetUtcNow().AddSeconds(double.Parse(corps["expires_in"]!.GetValue<string>(), CultureInfo.InvariantCulture));
        }
        Enregistrer(compte, etat);
        return etat.JetonAcces;
    }

    internal void InvaliderJeton()
    {
        // Clears only the cached access token, so the next JetonAsync call refreshes it; the
        // refresh token and the file stay as they are.
        if (_session.CompteId is not { } compte || Charger(compte) is not { } etat) return;
        lock (_verrou)
        {
            etat.JetonAcces = null;
        }
    }

    /// <summary>Changement authentifié du mot de passe distant sur l'identité déjà connectée ; la session locale est renouvelée avec les jetons retournés. Erreurs typées.</summary>
    public async Task ChangerMotDePasseAsync(string nouveauMotDePasseDistant, CancellationToken cancellationToken = default)
    {
        if (_session.CompteId is not { } compte) throw new AccesDistantRefuseException("Aucun compte connecté.");
        // JetonAsync may refresh first, and its refusal exceptions propagate unchanged.
        var jeton = await JetonAsync(cancellationToken);
        // accounts:update identifies the user by idToken instead of email and password, and
        // returnSecureToken asks for fresh tokens, which then replace the stored session.
        using var reponse = await _http.PostAsJsonAsync(_options.UrlAuthentification + "accounts:update?key=" + _options.ApiKey,
            new { idToken = jeton, password = nouveauMotDePasseDistant, returnSecureToken = true }, cancellationToken);
        var corps = await reponse.Content.ReadFromJsonAsync<JsonObject>(cancellationToken);
        if (!reponse.IsSuccessStatusCode || corps?["refreshToken"] is null)
        {
            if ((int)reponse.StatusCode >= 500)
            {
                throw new HttpRequestException("Service d'authentification indisponible.");
            }
            // Codes are trimmed as in AppelerAuthAsync. An unreadable body gives ERREUR_INCONNUE,
            // which Libelle shows inside its generic message.
            throw new DomainException(Libelle(corps?["error"]?["message"]?.GetValue<string>()?.Split(' ', ':')[0] ?? "ERREUR_INCONNUE"));
        }
        var etat = new EtatSession(corps["localId"]!.GetValue<string>(), corps["refreshToken"]!.GetValue<string>())
        {
            JetonAcces = corps["idToken"]!.GetValue<string>(),
            Expiration = _horloge.GetUtcNow().AddSeconds(double.Parse(corps["expiresIn"]!.GetValue<string>(), CultureInfo.InvariantCulture)),
        };
        Enregistrer(compte, etat);
    }

    /// <summary>Ouverture réservée au chemin UI : connexion distante puis lecture de la fiche d'annuaire,
    /// sur un même jeton. Échec d'authentification ou fiche inactive → null (l'identité locale reste utilisable),
    /// panne du service → exception.</summary>
    internal async Task<FicheAnnuaire?> OuvrirCompteDistantAsync(string identifiant, string motDePasseDistant, CancellationToken cancellationToken)
    {
        // Unlike ConnecterAsync, a failed sign-in never creates the account, and it returns null
        // instead of throwing.
        var adresse = AdresseTechnique(identifiant);
        var reponse = await AppelerAuthAsync("accounts:signInWithPassword", adresse, motDePasseDistant, cancellationToken);
        if (reponse.Erreur is not null)
        {
            return null;
        }
        var corps = reponse.Corps!;
        var uid = corps["localId"]!.GetValue<string>();
        JsonObject? champs;
        // The directory entry is read with the idToken just returned by sign-in, not through
        // JetonAsync, because no session is stored yet for this account.
        using (var requete = new HttpRequestMessage(HttpMethod.Get, _options.UrlFirestore + "/annuaire/" + uid))
        {
            requete.Headers.Authorization = new AuthenticationHeaderValue("Bearer", corps["idToken"]!.GetValue<string>());
            using var lecture = await _http.SendAsync(requete, cancellationToken);
            // Only 5xx throws, so the caller sees an outage; other failures such as 404 or 403, or
            // a body without "fields", count as no usable entry.
            if ((int)lecture.StatusCode >= 500)
            {
                throw new HttpRequestException("Service en ligne indisponible.");
            }
            if (!lecture.IsSuccessStatusCode || (await lecture.Content.ReadFromJsonAsync<JsonObject>(cancellationToken))?["fields"]?.AsObject() is not { } lus)
            {
                return null;
            }
            champs = lus;
        }
        var fiche = RelaisFirestore.VersFiche(uid, champs);
        // The entry must be active and carry a local account id. That id, taken from the
        // directory, is the key the session is stored under, and nothing is stored when null is
        // returned.
        if (fiche is not { EstActif: true, CompteId: Guid compte })
        {
            return null;
        }
        Enregistrer(compte, new EtatSession(uid, corps["refreshToken"]!.GetValue<string>())
        {
            JetonAcces = corps["idToken"]!.GetValue<string>(),
            Expiration = _horloge.GetUtcNow().AddSeconds(double.Parse(corps["expiresIn"]!.GetValue<string>(), CultureInfo.InvariantCulture)),
        });
        return fiche;
    }

    internal string AdresseTechnique(string identifiant)
    {
        // Normalises the identifier itself, so callers may pass it raw.
        var normalise = RegleCompte.NormaliserIdentifiant(identifiant);
        // The address is the first 32 lowercase hex characters (128 bits) of a SHA-256 over the
        // prefix, the project id and the normalised identifier, then @ and the fixed domain. The
        // same identifier in another project therefore maps to a different address.
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("PAC-COMPTE-v1|" + _options.ProjectId + "|" + normalise))).Substring(0, 32)
            + "@" + DomaineTechnique;
    }

    /// <summary>
    /// Shared by sign-in and sign-up: success returns the body, 5xx throws HttpRequestException,
    /// and any other status returns only the shortened error code.
    /// </summary>
    private async Task<ReponseAuth> AppelerAuthAsync(string methode, string adresse, string motDePasse, CancellationToken cancellationToken)
    {
        using var reponse = await _http.PostAsJsonAsync(_options.UrlAuthentification + methode + "?key=" + _options.ApiKey,
            new { email = adresse, password = motDePasse, returnSecureToken = true }, cancellationToken);
        var corps = await reponse.Content.ReadFromJsonAsync<JsonObject>(cancellationToken);
        if (reponse.IsSuccessStatusCode)
        {
            return new ReponseAuth(corps, null);
        }
        if ((int)reponse.StatusCode >= 500)
        {
            throw new HttpRequestException("Service d'authentification indisponible.");
        }
        var code = corps?["error"]?["message"]?.GetValue<string>() ?? "ERREUR_INCONNUE";
        // The message is cut at the first space or colon: "WEAK_PASSWORD : Password should be..."
        // becomes "WEAK_PASSWORD", which Libelle can match.
        return new ReponseAuth(null, code.Split(' ', ':')[0]);
    }

    /// <summary>
    /// The three credential codes share one message; unknown codes are shown raw in the fallback
    /// text.
    /// </summary>
    private static string Libelle(string code) => code switch
    {
        "INVALID_LOGIN_CREDENTIALS" or "INVALID_PASSWORD" or "EMAIL_NOT_FOUND" => "Compte en ligne introuvable ou mot de passe différent : activez d'abord la messagerie sur votre premier poste.",
        "USER_DISABLED" => "Votre compte en ligne a été désactivé par l'administrateur.",
        "TOO_MANY_ATTEMPTS_TRY_LATER" => "Trop de tentatives : réessayez dans quelques minutes.",
        "OPERATION_NOT_ALLOWED" => "La connexion par e-mail/mot de passe n'est pas activée dans Firebase (Authentication > Méthode de connexion).",
        "WEAK_PASSWORD" => "Mot de passe refusé par le service en ligne.",
        _ => "Connexion au service en ligne impossible (" + code + ").",
    };

    private void Enregistrer(Guid compteId, EtatSession etat)
    {
        lock (_verrou)
        {
            // Memory is updated before disk, so a failed file write still leaves the session
            // usable in this process. The write stays under the lock, so two saves never share the
            // temporary file.
            _sessions[compteId] = etat;
            Directory.CreateDirectory(_dossier);
            // Only the uid and refresh token are persisted; the access token and its expiry live
            // in memory only.
            var donnee = JsonSerializer.SerializeToUtf8Bytes(new SessionEnregistree(etat.Uid, etat.JetonRafraichissement));
            var chemin = Chemin(compteId);
            var temporaire = chemin + ".tmp";
            // The data is protected with a purpose string tied to the account id. It is written to
            // a .tmp file that File.Move then moves over the real file with overwrite, so a failed
            // write leaves the previous file in place.
            File.WriteAllBytes(temporaire, _protection.Proteger(donnee, Usage(compteId)));
            File.Move(temporaire, chemin, true);
        }
    }

    /// <summary>
    /// File names use the N format of the Guid, 32 hex digits without hyphens, followed by .bin.
    /// </summary>
    private string Chemin(Guid compteId) => Path.Combine(_dossier, $"{compteId:N}.bin");

    /// <summary>
    /// Purpose string for the protection service: "firebase:" followed by the same 32 digits as the
    /// file name.
    /// </summary>
    private static string Usage(Guid compteId) => "firebase:" + compteId.ToString("N");

    private sealed record SessionEnregistree(string Uid, string JetonRafraichissement);

    /// <summary>
    /// Per-account session: Uid is fixed, while the tokens and expiry are replaced on sign-in or
    /// refresh.
    /// </summary>
    private sealed class EtatSession
    {
        public EtatSession(string uid, string jetonRafraichissement) { Uid = uid; JetonRafraichissement = jetonRafraichissement; }
        public string Uid { get; }
        public string JetonRafraichissement { get; set; }
        public string? JetonAcces { get; set; }
        public DateTimeOffset Expiration { get; set; }
    }

    /// <summary>
    /// Erreur is null only on success, when Corps holds the answer body.
    /// </summary>
    private sealed record ReponseAuth(JsonObject? Corps, string? Erreur);
}
