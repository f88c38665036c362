using System;

namespace LanbeLia.Cloud;

/// <summary>
/// Configuration Firebase pour Firestore REST.
/// </summary>
public sealed record FirebaseOptions(string ApiKey, string ProjectId)
{
    public string UrlFirestore =>
        $"https://firestore.googleapis.com/v1/projects/{ProjectId}/databases/(default)/documents";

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
