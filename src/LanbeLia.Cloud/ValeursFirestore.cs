using System.Globalization;
using System.Text.Json.Nodes;

namespace LanbeLia.Cloud;

/// <summary>
/// Encodage et decodage des valeurs au format JSON de l'API REST Firestore, qui type chaque champ
/// d'un document : stringValue pour le texte, integerValue pour les entiers, et ainsi de suite.
/// Chaque valeur produite est un nouveau JsonNode, ce qui evite l'erreur "ce nœud est deja parent"
/// quand on met une valeur calculee dans le document avant de l'envoyer.
/// </summary>
internal static class ValeursFirestore
{
  public static JsonObject Texte(string? valeur) =>
    valeur is null ? Nul() : new JsonObject { ["stringValue"] = valeur };

  /// <summary>
  /// The integer goes out as an invariant-culture string, matching what LireEntier parses back.
  /// </summary>
  public static JsonObject Entier(long valeur) =>
    new() { ["integerValue"] = valeur.ToString(CultureInfo.InvariantCulture) };

  public static JsonObject Booleen(bool valeur) => new() { ["booleanValue"] = valeur };

  public static JsonObject Octets(byte[]? valeur) =>
    valeur is null ? Nul() : new JsonObject { ["bytesValue"] = Convert.ToBase64String(valeur) };

  /// <summary>
  /// A null element becomes a nullValue entry through Texte.
  /// </summary>
  public static JsonObject Textes(IEnumerable<string> valeurs) =>
    new() { ["arrayValue"] = new JsonObject { ["values"] = new JsonArray(valeurs.Select(v => (JsonNode?)Texte(v)).ToArray()) } };

  public static JsonObject Nul() => new() { ["nullValue"] = null };

  public static string? LireTexte(JsonObject? champs, string nom) =>
    champs?[nom]?["stringValue"]?.GetValue<string>();

  public static long? LireEntier(JsonObject? champs, string nom)
  {
    var brute = champs?[nom]?["integerValue"]?.GetValue<string>();
    // Firestore sends 64-bit integers as JSON strings, so the value is parsed here; a non-numeric
    // or out-of-range string throws instead of returning null.
    return brute is null ? null : long.Parse(brute, CultureInfo.InvariantCulture);
  }

  public static bool? LireBooleen(JsonObject? champs, string nom) =>
    champs?[nom]?["booleanValue"]?.GetValue<bool>();

  public static byte[]? LireOctets(JsonObject? champs, string nom)
  {
    var brute = champs?[nom]?["bytesValue"]?.GetValue<string>();
    return brute is null ? null : Convert.FromBase64String(brute);
  }

  public static DateTimeOffset? LireDate(JsonObject? champs, string nom)
  {
    var brute = champs?[nom]?["timestampValue"]?.GetValue<string>();
    return brute is null
      ? null
      : DateTimeOffset.Parse(brute, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
  }

  public static IReadOnlyList<string> LireTextes(JsonObject? champs, string nom)
  {
    // A missing field, or an empty array stored without "values", yields an empty list, never
    // null.
    if (champs?[nom]?["arrayValue"]?["values"] is not JsonArray valeurs)
    {
      return new List<string>();
    }

    // Elements that are not text, such as nullValue entries, are dropped, so the result can be
    // shorter than the stored array.
    return valeurs.Select(v => v?["stringValue"]?.GetValue<string>()).OfType<string>().ToList();
  }
}
