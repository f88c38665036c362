using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace LanbeLia.Cloud;

/// <summary>
/// Protocole REST de Cloud Firestore : les documents voyagent au format « valeurs typées »
/// de l'API, construit et lu par `JsonObject`, sans client Firestore ni dépendance. Tout le
/// bas niveau est ici ; le jeton Bearer est cherché et renouvelé au besoin auprès de
/// <see cref="ConnexionFirebase"/>, avec un unique nouvel essai si le serveur répond
/// « non autorisé ».
/// </summary>
internal sealed class ClientFirestore
{
    private readonly FirebaseOptions _options;
    private readonly HttpClient _http;
    private readonly ConnexionFirebase _connexion;

    /// <summary>
    /// Le seul message que verra l'utilisateur quand l'offre gratuite est épuisée :
    /// il ne sait pas ce qu'est un quota, mais il sait que sa messagerie reprendra
    /// d'elle-même.
    /// </summary>
    public const string MessageQuota =
        "Quota gratuit Firebase du jour atteint : la messagerie reprendra automatiquement vers 9 h " +
        "(heure de Brazzaville). Vos envois attendent dans la boîte d'envoi ; rien n'est perdu.";

    public ClientFirestore(FirebaseOptions options, HttpClient http, ConnexionFirebase connexion)
    {
        _options = options;
        _http = http;
        _connexion = connexion;
    }

    /// <summary>Chemin d'un document, vu par l'API : la véritable racine Firestore.</summary>
    public string NomComplet(string chemin) => $"{_options.RacineDocuments}/{chemin}";

    /// <summary>
    /// Lit un document : ses champs, ou rien s'il n'existe pas — l'API le dit par un `404`.
    /// Un document rendu sans champs donne des champs vides. Tout le reste — base absente,
    /// accès refusé, quota — remonte.
    /// </summary>
    public async Task<JsonObject?> LireAsync(string chemin, CancellationToken cancellationToken, bool anonyme = false)
    {
        using var reponse = await EnvoyerAsync(() => new HttpRequestMessage(HttpMethod.Get, _options.UrlFirestore + "/" + chemin), cancellationToken, anonyme);
        // Only a 404 without this marker means a missing document. The same status with "does not
        // exist for project" means the database itself is absent, so it falls through to
        // VerifierAsync and is thrown.
        if (reponse.StatusCode == HttpStatusCode.NotFound && !(await reponse.Content.ReadAsStringAsync(cancellationToken)).Contains("does not exist for project", StringComparison.Ordinal))
        {
            return null;
        }
        await VerifierAsync(reponse, cancellationToken);
        var document = await reponse.Content.ReadFromJsonAsync<JsonObject>(cancellationToken);
        // A document with no fields comes back without a "fields" key, so this returns an empty
        // object rather than null. Null always means the document does not exist.
        return document?["fields"]?.AsObject() ?? [];
    }

    /// <summary>
    /// Valide des écritures atomiques (`:commit`) : soit toutes passent, soit aucune.
    /// Sans rien à valider, rien n'est envoyé.
    /// </summary>
    public async Task ValiderAsync(IReadOnlyList<JsonObject> ecritures, CancellationToken cancellationToken)
    {
        // With an empty list no request is sent at all, so there is no round trip and no token
        // fetch.
        if (ecritures.Count == 0)
        {
            return;
        }
        // Each write is cloned because a JsonNode can belong to only one parent. Adding the
        // caller's objects directly would attach them to this body.
        var corps = new JsonObject { ["writes"] = new JsonArray([.. ecritures.Select(e => (JsonNode?)e.DeepClone())]) };
        using var reponse = await EnvoyerAsync(
            () => new HttpRequestMessage(HttpMethod.Post, _options.UrlFirestore + ":commit") { Content = JsonContent.Create(corps) },
            cancellationToken);
        await VerifierAsync(reponse, cancellationToken);
    }

    /// <summary>
    /// Exécute une requête structurée (`:runQuery`) et rend, pour chaque résultat, le
    /// nom du document et ses champs ; `cheminParent` est le chemin du parent quand la
    /// collection interrogée est une sous-collection, sinon la requête porte sur la
    /// racine. Les lignes sans document sont écartées.
    /// </summary>
    public async Task<IReadOnlyList<(string Nom, JsonObject Champs)>> RequeteAsync(string? cheminParent, JsonObject requete, CancellationToken cancellationToken)
    {
        // With a null parent the query runs from the document root. Otherwise it is scoped to the
        // given parent's subcollection.
        var url = cheminParent is null ? _options.UrlFirestore + ":runQuery" : _options.UrlFirestore + "/" + cheminParent + ":runQuery";
        var corps = new JsonObject { ["structuredQuery"] = requete.DeepClone() };
        using var reponse = await EnvoyerAsync(
            () => new HttpRequestMessage(HttpMethod.Post, url) { Content = JsonContent.Create(corps) },
            cancellationToken);
        await VerifierAsync(reponse, cancellationToken);
        var lignes = await reponse.Content.ReadFromJsonAsync<JsonArray>(cancellationToken) ?? [];
        // Only rows that carry a "document" are kept. The Nom is the last path segment of the full
        // name, so ".../documents/messages/abc" gives "abc".
        return lignes
            .Select(l => l?["document"]?.AsObject())
            .OfType<JsonObject>()
            .Select(d => (d["name"]!.GetValue<string>().Split('/')[^1], d["fields"]?.AsObject() ?? []))
            .ToList();
    }

    /// <summary>Écriture qui crée un document, à condition qu'il n'existe pas encore.</summary>
    public JsonObject Creer(string chemin, JsonObject champs, params string[] horodatagesServeur) =>
        Ecriture(chemin, champs, existe: false, masque: null, horodatages: horodatagesServeur);

    /// <summary>Écriture qui remplace un document, qu'il existe ou non.</summary>
    public JsonObject Remplacer(string chemin, JsonObject champs, params string[] horodatagesServeur) =>
        Ecriture(chemin, champs, existe: null, masque: null, horodatages: horodatagesServeur);

    /// <summary>Écriture qui met à jour les seuls champs donnés d'un document existant.</summary>
    public JsonObject MettreAJour(string chemin, JsonObject champs, params string[] horodatagesServeur) =>
        Ecriture(chemin, champs, existe: true, masque: [.. champs.Select(c => c.Key)], horodatages: horodatagesServeur);

    /// <summary>Écriture qui efface un document.</summary>
    public JsonObject Supprimer(string chemin) => new() { ["delete"] = NomComplet(chemin) };

    /// <summary>
    /// The existe argument sets the precondition: false means create-only, true means the document
    /// must exist, and null means none. A create on an existing document is refused with a 409.
    /// </summary>
    private JsonObject Ecriture(string chemin, JsonObject champs, bool? existe, string[]? masque, string[] horodatages)
    {
        var ecriture = new JsonObject
        {
            ["update"] = new JsonObject { ["name"] = NomComplet(chemin), ["fields"] = champs.DeepClone() },
        };
        if (existe is { } exige) ecriture["currentDocument"] = new JsonObject { ["exists"] = exige };
        // The mask holds only the top-level keys given. Fields missing from it stay as they are
        // instead of being erased by the update.
        if (masque is not null) ecriture["updateMask"] = new JsonObject { ["fieldPaths"] = new JsonArray(masque.Select(m => (JsonNode?)m).ToArray()) };
        if (horodatages.Length > 0)
        {
            // L'instant est fixé par le SERVEUR (REQUEST_TIME), pas par l'horloge d'un
            // poste : l'ordre des messages ne dépend donc pas d'un réveil en retard ou
            // d'un fuseau mal réglé.
            ecriture["updateTransforms"] = new JsonArray(horodatages
                .Select(h => (JsonNode?)new JsonObject { ["fieldPath"] = h, ["setToServerValue"] = "REQUEST_TIME" })
                .ToArray());
        }
        return ecriture;
    }

    /// <summary>Filtre « champ = valeur ».</summary>
    public static JsonObject Egal(string champ, JsonObject valeur) => Filtre(champ, "EQUAL", valeur);

    /// <summary>Filtre « la liste contient cette valeur ».</summary>
    public static JsonObject Contient(string champ, JsonObject valeur) => Filtre(champ, "ARRAY_CONTAINS", valeur);

    /// <summary>Filtre « l'horodatage est à partir de <paramref name="date"/> ».</summary>
    public static JsonObject APartirDe(string champ, DateTimeOffset date) =>
        Filtre(champ, "GREATER_THAN_OR_EQUAL", new JsonObject { ["timestampValue"] = date.UtcDateTime.ToString("O") });

    /// <summary>Filtre « l'horodatage est avant <paramref name="date"/> ».</summary>
    public static JsonObject Avant(string champ, DateTimeOffset date) =>
        Filtre(champ, "LESS_THAN", new JsonObject { ["timestampValue"] = date.UtcDateTime.ToString("O") });

    /// <summary>Combinaison ET de filtres.</summary>
    public static JsonObject Et(params JsonObject[] filtres) => new()
    {
        ["compositeFilter"] = new JsonObject
        {
            ["op"] = "AND",
            ["filters"] = new JsonArray(filtres.Select(f => (JsonNode?)f).ToArray()),
        },
    };

    /// <summary>Requête structurée sur une collection, avec filtre optionnel et limite.</summary>
    public static JsonObject Requete(string collection, JsonObject? filtre = null, int limite = 1000)
    {
        var requete = new JsonObject
        {
            ["from"] = new JsonArray((JsonNode?)new JsonObject { ["collectionId"] = collection }),
            ["limit"] = limite,
        };
        // The "where" key is added only when a filter is given. An absent filter returns the whole
        // collection up to the limit.
        if (filtre is not null) requete["where"] = filtre;
        return requete;
    }

    // ------------------------------------------------------------------ outils

    private static JsonObject Filtre(string champ, string operateur, JsonObject valeur) => new()
    {
        ["fieldFilter"] = new JsonObject
        {
            ["field"] = new JsonObject { ["fieldPath"] = champ },
            ["op"] = operateur,
            ["value"] = valeur,
        },
    };

    /// <summary>
    /// Envoie une requête construite depuis une fabrique (un nouvel essai relit le jeton,
    /// qui a pu être renouvelé entre-temps) ; si le serveur refuse au motif d'un jeton
    /// expiré, le nouveau jeton n'est demandé qu'une fois de plus, jamais en boucle.
    /// </summary>
    private async Task<HttpResponseMessage> EnvoyerAsync(Func<HttpRequestMessage> fabrique, CancellationToken cancellationToken, bool anonyme = false)
    {
        // Any status other than 401 is returned unchecked. The caller decides through
        // VerifierAsync.
        var reponse = await EnvoyerUneFoisAsync(fabrique, cancellationToken, anonyme);
        if (anonyme || reponse.StatusCode != HttpStatusCode.Unauthorized)
        {
            return reponse;
        }
        // The refused response is disposed before retrying, and the token is invalidated so the
        // factory's second request gets a renewed one.
        reponse.Dispose();
        _connexion.InvaliderJeton();
        // The second answer is returned as is. A second 401 reaches VerifierAsync and becomes an
        // access-refused error, so there is never a loop.
        return await EnvoyerUneFoisAsync(fabrique, cancellationToken);
    }

    private async Task<HttpResponseMessage> EnvoyerUneFoisAsync(Func<HttpRequestMessage> fabrique, CancellationToken cancellationToken, bool anonyme = false)
    {
        // The request is disposed once sent. The caller owns and must dispose the response.
        using var requete = fabrique();
        // Une lecture publique part sans jeton : elle doit aboutir avant toute connexion.
        if (!anonyme) requete.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await _connexion.JetonAsync(cancellationToken));
        return await _http.SendAsync(requete, cancellationToken);
    }

    /// <summary>
    /// Convertit les refus en exceptions au vocabulaire sûr (rien d'interne ne remonte en
    /// clair). Une base Firestore pas encore créée se reconnaît au contenu d'une réponse
    /// `404`, un document déjà présent au code `409`.
    /// </summary>
    private static async Task VerifierAsync(HttpResponseMessage reponse, CancellationToken cancellationToken)
    {
        if (reponse.IsSuccessStatusCode) return;
        // The body is read only on failure, both to recognise the missing-database 404 and to
        // choose the message.
        var corps = await reponse.Content.ReadAsStringAsync(cancellationToken);
        switch (reponse.StatusCode)
        {
            // 401 and 403 are checked first. After the one retry, a refusal here means the account
            // itself is not allowed.
            case HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden:
                throw new Application.Messagerie.AccesDistantRefuseException(
                    "Accès refusé par le service en ligne : votre inscription attend la validation de l'administrateur, ou votre compte est désactivé.");
            case HttpStatusCode.TooManyRequests:
                // The status code is kept on the exception so callers can recognise the quota case
                // without parsing the message.
                throw new HttpRequestException(MessageQuota, null, HttpStatusCode.TooManyRequests);
            case HttpStatusCode.NotFound when corps.Contains("does not exist for project", StringComparison.Ordinal):
                throw new InvalidOperationException("La base Firestore n'est pas encore créée dans la console Firebase.");
            case HttpStatusCode.Conflict:
                throw new InvalidOperationException("Ce message existe déjà sur le relais.");
            // An unmarked 404 lands here as a refusal. Only 5xx statuses become
            // HttpRequestException, which marks them as temporary.
            default:
                if ((int)reponse.StatusCode >= 500)
                {
                    throw new HttpRequestException($"Service en ligne momentanément indisponible ({(int)reponse.StatusCode}).");
                }
                throw new InvalidOperationException($"Requête refusée par Firestore ({(int)reponse.StatusCode}).");
        }
    }
}
