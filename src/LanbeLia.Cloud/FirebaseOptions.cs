using System;

namespace LanbeLia.Cloud;

/// <summary>
/// Configuration Firebase pour Firestore REST.
/// </summary>
public sealed record FirebaseOptions(string ApiKey, string ProjectId)
{
    /// <summary>
    /// Serveur unique remplaçant les trois services Google (par exemple le serveur local de
    /// stubs/, « http://127.0.0.1:9099 ») ; null : les hôtes réels.
    /// </summary>
    public string? UrlServeur { get; init; }

    public string UrlFirestore =>
        $"{UrlServeur ?? "https://firestore.googleapis.com"}/v1/projects/{ProjectId}/databases/(default)/documents";

    /// <summary>Racine des méthodes d'authentification (accounts:signUp, …).</summary>
    public string UrlAuthentification => $"{UrlServeur ?? "https://identitytoolkit.googleapis.com"}/v1/";

    /// <summary>Rafraîchissement des jetons.</summary>
    public string UrlJeton => $"{UrlServeur ?? "https://securetoken.googleapis.com"}/v1/token";

    /// <summary>
    /// Same path without the host, matching the prefix of Firestore document "name" fields.
    /// </summary>
    public string RacineDocuments =>
        $"projects/{ProjectId}/databases/(default)/documents";

    public void Valider()
    {
        // Whitespace-only values count as missing.
        if (string.IsNullOrWhiteSpace(ApiKey) || string.IsNullOrWhiteSpace(ProjectId))
            throw new InvalidOperationException("Configuration Firebase incomplète (apiKey et projectId requis).");
    }
}
