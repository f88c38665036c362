// Remplaçant local de Firebase Auth + Firestore (REST), utilisé pour les exécutions et les tests ici.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace LanbeLia.Stubs.FirebaseLocal;

/// <summary>
/// Valeurs typées de Firestore telles que ValeursFirestore les écrit et les relit : chaque valeur
/// reçue est vérifiée puis ramenée à une forme unique (entier en texte, horodatage UTC à la
/// microseconde, octets en base64 standard, tableau ou table vides sans clé intérieure), qui est
/// celle stockée et renvoyée ; et comparaison de deux valeurs, pour les filtres et l'ordre.
/// </summary>
internal static partial class ValeursFirestoreLocales
{
    /// <summary>Chemin de champ simple (nom de premier niveau), le seul que l'application emploie.</summary>
    [GeneratedRegex("^[A-Za-z_][A-Za-z_0-9]*$")]
    private static partial Regex CheminSimple();

    [GeneratedRegex(@"^(\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2})(?:\.(\d{1,9}))?(Z|[+-]\d{2}:\d{2})$")]
    private static partial Regex FormatHorodatage();

    /// <summary>Refuse un chemin de champ (masque, transformation, filtre) autre qu'un nom simple.</summary>
    public static string VerifierChemin(JsonNode? chemin, string ou) =>
        chemin is JsonValue v && v.GetValueKind() == JsonValueKind.String && CheminSimple().IsMatch(v.GetValue<string>())
            ? v.GetValue<string>()
            : throw ErreurFirebaseLocale.Invalide($"{ou} : chemin de champ absent ou non pris en charge par le relais local.");

    /// <summary>Vérifie et normalise les champs d'un document.</summary>
    public static JsonObject NormaliserChamps(JsonNode? champs, string ou)
    {
        if (champs is null) return [];
        if (champs is not JsonObject objet) throw ErreurFirebaseLocale.Invalide($"{ou} : « fields » doit être un objet.");
        var resultat = new JsonObject();
        foreach (var (nom, valeur) in objet)
        {
            if (nom.Length == 0) throw ErreurFirebaseLocale.Invalide($"{ou} : nom de champ vide.");
            resultat[nom] = Normaliser(valeur, $"{ou}.{nom}");
        }
        return resultat;
    }

    /// <summary>
    /// Vérifie une valeur (exactement un type) et rend sa forme normalisée. Un champ à JSON
    /// null, sans type de valeur (le client l'envoie pour un champ facultatif absent), vaut
    /// <c>{"nullValue": null}</c>.
    /// </summary>
    public static JsonObject Normaliser(JsonNode? noeud, string ou, bool dansTableau = false)
    {
        if (noeud is null) return new JsonObject { ["nullValue"] = null };
        if (noeud is not JsonObject objet || objet.Count != 1)
            throw ErreurFirebaseLocale.Invalide($"{ou} : valeur Firestore attendue (un objet portant exactement un type de valeur).");
        var (type, brut) = objet.First();
        switch (type)
        {
            case "nullValue" when brut is null || Texte(brut) == "NULL_VALUE":
                return new JsonObject { ["nullValue"] = null };
            case "booleanValue" when brut?.GetValueKind() is JsonValueKind.True or JsonValueKind.False:
                return new JsonObject { ["booleanValue"] = brut.GetValue<bool>() };
            case "integerValue" when LireEntier(brut) is { } entier:
                return new JsonObject { ["integerValue"] = entier.ToString(CultureInfo.InvariantCulture) };
            case "doubleValue" when LireReel(brut) is { } reel:
                return new JsonObject { ["doubleValue"] = double.IsFinite(reel) ? reel : EcrireReelSpecial(reel) };
            case "timestampValue" when Texte(brut) is { } t && LireHorodatage(t) is { } instant:
                return new JsonObject { ["timestampValue"] = EcrireHorodatage(instant) };
            case "stringValue" when Texte(brut) is { } s:
                return new JsonObject { ["stringValue"] = s };
            case "bytesValue" when Texte(brut) is { } b && LireOctets(b) is { } octets:
                return new JsonObject { ["bytesValue"] = Convert.ToBase64String(octets) };
            case "arrayValue" when !dansTableau && brut is JsonObject tableau && tableau.All(p => p.Key == "values"):
                if (tableau["values"] is not (null or JsonArray)) break;
                var valeurs = (tableau["values"] as JsonArray ?? []).Select((v, i) => (JsonNode?)Normaliser(v, $"{ou}[{i}]", dansTableau: true)).ToArray();
                return new JsonObject { ["arrayValue"] = valeurs.Length == 0 ? new JsonObject() : new JsonObject { ["values"] = new JsonArray(valeurs) } };
            case "mapValue" when brut is JsonObject table && table.All(p => p.Key == "fields"):
                var champs = NormaliserChamps(table["fields"], ou);
                return new JsonObject { ["mapValue"] = champs.Count == 0 ? new JsonObject() : new JsonObject { ["fields"] = champs } };
        }
        throw ErreurFirebaseLocale.Invalide($"{ou} : valeur « {type} » invalide ou non prise en charge par le relais local.");
    }

    /// <summary>Horodatage RFC 3339 (avec fuseau) ramené en UTC et tronqué à la microseconde, comme Firestore le conserve.</summary>
    public static DateTimeOffset? LireHorodatage(string texte)
    {
        var m = FormatHorodatage().Match(texte);
        if (!m.Success) return null;
        var fraction = m.Groups[2].Value.PadRight(7, '0')[..7];
        if (!DateTimeOffset.TryParse($"{m.Groups[1].Value}.{fraction}{m.Groups[3].Value}", CultureInfo.InvariantCulture, DateTimeStyles.None, out var instant))
            return null;
        var utc = instant.ToUniversalTime();
        return utc.AddTicks(-(utc.Ticks % 10));
    }

    /// <summary>Horodatage écrit en UTC avec 0, 3 ou 6 décimales selon la précision utile.</summary>
    public static string EcrireHorodatage(DateTimeOffset instant)
    {
        var utc = instant.ToUniversalTime();
        var micro = utc.Ticks % TimeSpan.TicksPerSecond / 10;
        var fraction = micro == 0 ? "" : micro % 1000 == 0 ? "." + (micro / 1000).ToString("D3", CultureInfo.InvariantCulture) : "." + micro.ToString("D6", CultureInfo.InvariantCulture);
        return utc.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) + fraction + "Z";
    }

    /// <summary>Rang des types dans l'ordre de Firestore : nul, booléen, nombre, horodatage, texte, octets, tableau, table.</summary>
    public static int Rang(JsonObject valeur) => valeur.First().Key switch
    {
        "nullValue" => 0,
        "booleanValue" => 1,
        "integerValue" or "doubleValue" => 2,
        "timestampValue" => 3,
        "stringValue" => 4,
        "bytesValue" => 5,
        "arrayValue" => 6,
        _ => 7,
    };

    /// <summary>Compare deux valeurs normalisées (entiers et réels se comparent entre eux par leur valeur).</summary>
    public static int Comparer(JsonObject a, JsonObject b)
    {
        var rang = Rang(a).CompareTo(Rang(b));
        if (rang != 0) return rang;
        var (typeA, x) = a.First();
        var (typeB, y) = b.First();
        switch (Rang(a))
        {
            case 0: return 0;
            case 1: return x!.GetValue<bool>().CompareTo(y!.GetValue<bool>());
            case 2:
                if (typeA == "integerValue" && typeB == "integerValue") return LireEntier(x)!.Value.CompareTo(LireEntier(y)!.Value);
                // NaN passe avant tout autre nombre, comme dans l'ordre de Firestore.
                return LireNombre(typeA, x).CompareTo(LireNombre(typeB, y));
            case 3: return LireHorodatage(Texte(x)!)!.Value.CompareTo(LireHorodatage(Texte(y)!)!.Value);
            case 4: return string.CompareOrdinal(Texte(x), Texte(y));
            case 5: return Convert.FromBase64String(Texte(x)!).AsSpan().SequenceCompareTo(Convert.FromBase64String(Texte(y)!));
            case 6:
                var gauche = x!["values"] as JsonArray ?? [];
                var droite = y!["values"] as JsonArray ?? [];
                for (var i = 0; i < Math.Min(gauche.Count, droite.Count); i++)
                {
                    var c = Comparer(gauche[i]!.AsObject(), droite[i]!.AsObject());
                    if (c != 0) return c;
                }
                return gauche.Count.CompareTo(droite.Count);
            default:
                var champsA = (x!["fields"] as JsonObject ?? []).OrderBy(p => p.Key, StringComparer.Ordinal).ToList();
                var champsB = (y!["fields"] as JsonObject ?? []).OrderBy(p => p.Key, StringComparer.Ordinal).ToList();
                for (var i = 0; i < Math.Min(champsA.Count, champsB.Count); i++)
                {
                    var c = string.CompareOrdinal(champsA[i].Key, champsB[i].Key);
                    if (c == 0) c = Comparer(champsA[i].Value!.AsObject(), champsB[i].Value!.AsObject());
                    if (c != 0) return c;
                }
                return champsA.Count.CompareTo(champsB.Count);
        }
    }

    private static string? Texte(JsonNode? noeud) =>
        noeud?.GetValueKind() == JsonValueKind.String ? noeud.GetValue<string>() : null;

    /// <summary>L'API accepte un entier 64 bits en texte (forme de ValeursFirestore.Entier) ou en nombre.</summary>
    private static long? LireEntier(JsonNode? noeud) => noeud?.GetValueKind() switch
    {
        JsonValueKind.String => long.TryParse(noeud.GetValue<string>(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var n) ? n : null,
        JsonValueKind.Number => noeud.AsValue().TryGetValue<long>(out var n) ? n : null,
        _ => null,
    };

    private static double? LireReel(JsonNode? noeud) => noeud?.GetValueKind() switch
    {
        JsonValueKind.Number => noeud.GetValue<double>(),
        JsonValueKind.String => noeud.GetValue<string>() switch
        {
            "NaN" => double.NaN,
            "Infinity" => double.PositiveInfinity,
            "-Infinity" => double.NegativeInfinity,
            _ => null,
        },
        _ => null,
    };

    private static string EcrireReelSpecial(double reel) =>
        double.IsNaN(reel) ? "NaN" : reel > 0 ? "Infinity" : "-Infinity";

    private static double LireNombre(string type, JsonNode? noeud) =>
        type == "integerValue" ? LireEntier(noeud)!.Value : LireReel(noeud)!.Value;

    /// <summary>Base64 standard ou « url » (avec ou sans remplissage).</summary>
    private static byte[]? LireOctets(string texte)
    {
        var standard = texte.Replace('-', '+').Replace('_', '/');
        standard = standard.PadRight(standard.Length + (4 - standard.Length % 4) % 4, '=');
        var tampon = new byte[standard.Length];
        return Convert.TryFromBase64String(standard, tampon, out var longueur) ? tampon[..longueur] : null;
    }
}
