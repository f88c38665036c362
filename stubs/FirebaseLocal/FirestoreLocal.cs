// Remplaçant local de Firebase Auth + Firestore (REST), utilisé pour les exécutions et les tests ici.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LanbeLia.Stubs.FirebaseLocal;

/// <summary>
/// Documents Firestore tels que ClientFirestore les appelle : lecture d'un document (GET, 404 s'il
/// manque), validation atomique d'écritures (:commit) et requête structurée (:runQuery) sur une
/// collection de la racine ou une sous-collection d'un document. Seul ce que l'application envoie
/// est servi ; le reste est refusé en 400 plutôt qu'ignoré.
/// </summary>
internal sealed class FirestoreLocal(StockageFirebaseLocal stockage, TimeProvider horloge)
{
    private static readonly Comparer<JsonObject> OrdreValeurs = Comparer<JsonObject>.Create(ValeursFirestoreLocales.Comparer);

    /// <summary>GET d'un document : nom, champs (absents si vides), createTime, updateTime.</summary>
    public JsonObject Lire(string racine, string chemin)
    {
        VerifierCheminDocument(chemin, "Chemin");
        lock (stockage.Verrou)
        {
            stockage.Actualiser();
            return stockage.Documents.TryGetValue(chemin, out var document)
                ? Ressource(racine, chemin, document)
                : throw new ErreurFirebaseLocale(404, $"Document \"{racine}/{chemin}\" not found.", "NOT_FOUND");
        }
    }

    /// <summary>
    /// :commit — les écritures s'appliquent dans l'ordre sur une copie, qui ne remplace l'état
    /// (et le fichier) que si toutes passent : une précondition refusée (409 ALREADY_EXISTS pour
    /// exists:false, 404 NOT_FOUND pour exists:true) n'écrit rien. REQUEST_TIME vaut l'instant
    /// unique de la validation.
    /// </summary>
    public JsonObject Valider(string racine, JsonObject corps)
    {
        // In this stub, writes is the only accepted key; Firestore's commit request also takes a
        // transaction field, which is refused here with 400.
        VerifierCles(corps, "Corps de :commit", "writes");
        if (corps["writes"] is not (null or JsonArray)) throw ErreurFirebaseLocale.Invalide("« writes » doit être un tableau.");
        var ecritures = (corps["writes"] as JsonArray ?? []).Select((e, i) => Preparer(racine, e, $"writes[{i}]")).ToList();
        lock (stockage.Verrou)
        {
            stockage.Actualiser();
            var instant = ValeursFirestoreLocales.EcrireHorodatage(horloge.GetUtcNow());
            var copie = new Dictionary<string, DocumentLocal>(stockage.Documents, StringComparer.Ordinal);
            var resultats = new JsonArray();
            foreach (var ecriture in ecritures)
            {
                copie.TryGetValue(ecriture.Chemin, out var existant);
                if (ecriture.Existe == false && existant is not null)
                    throw new ErreurFirebaseLocale(409, $"Document already exists: {racine}/{ecriture.Chemin}", "ALREADY_EXISTS");
                if (ecriture.Existe == true && existant is null)
                    throw new ErreurFirebaseLocale(404, $"No document to update: {racine}/{ecriture.Chemin}", "NOT_FOUND");
                if (ecriture.Champs is null)
                {
                    // Suppression non récursive : les sous-collections restent, comme sur Firestore.
                    copie.Remove(ecriture.Chemin);
                    resultats.Add(new JsonObject { ["updateTime"] = instant });
                    continue;
                }
                JsonObject champs;
                if (ecriture.Masque is null)
                {
                    champs = (JsonObject)ecriture.Champs.DeepClone();
                }
                else
                {
                    // Champ du masque présent dans l'écriture : posé ; absent : effacé ; hors masque : gardé.
                    champs = existant is null ? [] : (JsonObject)existant.Fields.DeepClone();
                    foreach (var nom in ecriture.Masque)
                    {
                        if (ecriture.Champs[nom] is { } valeur) champs[nom] = valeur.DeepClone();
                        else champs.Remove(nom);
                    }
                }
                var transformations = new JsonArray();
                foreach (var nom in ecriture.Horodatages)
                {
                    champs[nom] = new JsonObject { ["timestampValue"] = instant };
                    transformations.Add(new JsonObject { ["timestampValue"] = instant });
                }
                copie[ecriture.Chemin] = new DocumentLocal { Fields = champs, CreateTime = existant?.CreateTime ?? instant, UpdateTime = instant };
                var resultat = new JsonObject { ["updateTime"] = instant };
                if (transformations.Count > 0) resultat["transformResults"] = transformations;
                resultats.Add(resultat);
            }
            var precedents = stockage.Documents;
            stockage.Documents = copie;
            try
            {
                stockage.Enregistrer();
            }
            catch
            {
                stockage.Documents = precedents;
                throw;
            }
            return new JsonObject { ["writeResults"] = resultats, ["commitTime"] = instant };
        }
    }

    /// <summary>
    /// :runQuery — from (une collection, directement sous <paramref name="parent"/>), where
    /// (fieldFilter EQUAL, ARRAY_CONTAINS, GREATER_THAN_OR_EQUAL, LESS_THAN ; compositeFilter AND),
    /// limit. Ordre de Firestore sans orderBy : champs des inégalités, puis nom du document. Rend une
    /// ligne par document, ou une seule ligne sans document (readTime) quand rien ne correspond.
    /// </summary>
    public JsonArray Interroger(string racine, string parent, JsonObject corps)
    {
        if (parent.Length > 0) VerifierCheminDocument(parent, "Parent");
        VerifierCles(corps, "Corps de :runQuery", "structuredQuery");
        if (corps["structuredQuery"] is not JsonObject requete) throw ErreurFirebaseLocale.Invalide("« structuredQuery » attendu.");
        // Firestore also accepts orderBy, select, offset, startAt and endAt in a structured query;
        // this stub refuses them with 400.
        VerifierCles(requete, "structuredQuery", "from", "where", "limit");
        // Firestore also accepts allDescendants for collection-group queries; this stub takes one
        // plain collectionId only.
        if (requete["from"] is not JsonArray { Count: 1 } sources || sources[0] is not JsonObject source || source.Any(p => p.Key != "collectionId")
            || source["collectionId"]?.GetValueKind() != JsonValueKind.String || source["collectionId"]!.GetValue<string>() is not { Length: > 0 } collection
            || collection.Contains('/'))
        {
            throw ErreurFirebaseLocale.Invalide("structuredQuery.from : une seule collection { collectionId } est prise en charge par le relais local.");
        }
        var inegalites = new SortedSet<string>(StringComparer.Ordinal);
        Func<JsonObject, bool> filtre = requete["where"] is { } clause ? Compiler(clause, "structuredQuery.where", inegalites) : _ => true;
        int? limite = null;
        if (requete["limit"] is { } l)
        {
            if (l.GetValueKind() != JsonValueKind.Number || !l.AsValue().TryGetValue<int>(out var n) || n < 0)
                throw ErreurFirebaseLocale.Invalide("structuredQuery.limit : entier positif attendu.");
            limite = n;
        }
        var prefixe = (parent.Length == 0 ? "" : parent + "/") + collection + "/";
        lock (stockage.Verrou)
        {
            stockage.Actualiser();
            var instant = ValeursFirestoreLocales.EcrireHorodatage(horloge.GetUtcNow());
            var trouves = stockage.Documents
                .Where(d => d.Key.StartsWith(prefixe, StringComparison.Ordinal) && d.Key.IndexOf('/', prefixe.Length) < 0 && filtre(d.Value.Fields))
                .OrderBy(_ => 0);
            foreach (var champ in inegalites)
            {
                trouves = trouves.ThenBy(d => d.Value.Fields[champ]!.AsObject(), OrdreValeurs);
            }
            var lignes = trouves.ThenBy(d => d.Key, StringComparer.Ordinal)
                .Take(limite ?? int.MaxValue)
                .Select(d => (JsonNode?)new JsonObject { ["document"] = Ressource(racine, d.Key, d.Value), ["readTime"] = instant })
                .ToArray();
            return lignes.Length > 0 ? new JsonArray(lignes) : new JsonArray(new JsonObject { ["readTime"] = instant });
        }
    }

    /// <summary>Filtre compilé en prédicat sur les champs ; relève les champs soumis à une inégalité (ordre implicite).</summary>
    private static Func<JsonObject, bool> Compiler(JsonNode filtre, string ou, SortedSet<string> inegalites)
    {
        if (filtre is not JsonObject objet || objet.Count != 1) throw ErreurFirebaseLocale.Invalide($"{ou} : un filtre attendu.");
        var (type, contenu) = objet.First();
        if (type == "fieldFilter" && contenu is JsonObject champFiltre)
        {
            VerifierCles(champFiltre, ou, "field", "op", "value");
            if (champFiltre["field"] is not JsonObject champ) throw ErreurFirebaseLocale.Invalide($"{ou}.field attendu.");
            VerifierCles(champ, ou + ".field", "fieldPath");
            var nom = ValeursFirestoreLocales.VerifierChemin(champ["fieldPath"], ou + ".field");
            var valeur = ValeursFirestoreLocales.Normaliser(champFiltre["value"], ou + ".value");
            var rang = ValeursFirestoreLocales.Rang(valeur);
            var op = champFiltre["op"]?.GetValueKind() == JsonValueKind.String ? champFiltre["op"]!.GetValue<string>() : null;
            switch (op)
            {
                case "EQUAL":
                    return c => c[nom] is JsonObject v && ValeursFirestoreLocales.Comparer(v, valeur) == 0;
                case "ARRAY_CONTAINS":
                    return c => c[nom]?["arrayValue"]?["values"] is JsonArray t && t.Any(e => ValeursFirestoreLocales.Comparer(e!.AsObject(), valeur) == 0);
                case "GREATER_THAN_OR_EQUAL":
                    inegalites.Add(nom);
                    return c => c[nom] is JsonObject v && ValeursFirestoreLocales.Rang(v) == rang && ValeursFirestoreLocales.Comparer(v, valeur) >= 0;
                case "LESS_THAN":
                    inegalites.Add(nom);
                    return c => c[nom] is JsonObject v && ValeursFirestoreLocales.Rang(v) == rang && ValeursFirestoreLocales.Comparer(v, valeur) < 0;
                // Firestore also has GREATER_THAN, LESS_THAN_OR_EQUAL, NOT_EQUAL, IN, NOT_IN and
                // ARRAY_CONTAINS_ANY; this stub refuses them with 400.
                default:
                    throw ErreurFirebaseLocale.Invalide($"{ou}.op : opérateur « {op} » non pris en charge par le relais local.");
            }
        }
        if (type == "compositeFilter" && contenu is JsonObject composite)
        {
            VerifierCles(composite, ou, "op", "filters");
            // Firestore also accepts OR composite filters; only AND passes here.
            if (composite["op"]?.GetValueKind() != JsonValueKind.String || composite["op"]!.GetValue<string>() != "AND")
                throw ErreurFirebaseLocale.Invalide($"{ou}.op : seul AND est pris en charge par le relais local.");
            if (composite["filters"] is not JsonArray { Count: > 0 } filtres) throw ErreurFirebaseLocale.Invalide($"{ou}.filters : au moins un filtre attendu.");
            var parties = filtres.Select((f, i) => Compiler(f ?? throw ErreurFirebaseLocale.Invalide($"{ou}.filters[{i}] vide."), $"{ou}.filters[{i}]", inegalites)).ToList();
            return c => parties.All(p => p(c));
        }
        throw ErreurFirebaseLocale.Invalide($"{ou} : filtre « {type} » non pris en charge par le relais local.");
    }

    /// <summary>Vérifie une écriture (update ou delete, précondition exists, updateMask, updateTransforms REQUEST_TIME) avant le verrou.</summary>
    private static Ecriture Preparer(string racine, JsonNode? noeud, string ou)
    {
        if (noeud is not JsonObject ecriture) throw ErreurFirebaseLocale.Invalide($"{ou} : écriture attendue.");
        VerifierCles(ecriture, ou, "update", "delete", "currentDocument", "updateMask", "updateTransforms");
        bool? existe = null;
        if (ecriture["currentDocument"] is { } precondition)
        {
            // Firestore also allows an updateTime precondition; this stub accepts exists alone.
            if (precondition is not JsonObject { Count: 1 } exige || exige["exists"]?.GetValueKind() is not (JsonValueKind.True or JsonValueKind.False))
                throw ErreurFirebaseLocale.Invalide($"{ou}.currentDocument : seule la précondition « exists » est prise en charge par le relais local.");
            existe = exige["exists"]!.GetValue<bool>();
        }
        if (ecriture.ContainsKey("delete") == ecriture.ContainsKey("update"))
            throw ErreurFirebaseLocale.Invalide($"{ou} : exactement une opération « update » ou « delete » attendue.");
        if (ecriture.ContainsKey("delete"))
        {
            if (ecriture.ContainsKey("updateMask") || ecriture.ContainsKey("updateTransforms"))
                throw ErreurFirebaseLocale.Invalide($"{ou} : « delete » ne prend ni masque ni transformation.");
            return new Ecriture(Chemin(racine, ecriture["delete"], ou + ".delete"), null, existe, null, []);
        }
        if (ecriture["update"] is not JsonObject document) throw ErreurFirebaseLocale.Invalide($"{ou}.update : document attendu.");
        VerifierCles(document, ou + ".update", "name", "fields");
        var chemin = Chemin(racine, document["name"], ou + ".update.name");
        var champs = ValeursFirestoreLocales.NormaliserChamps(document["fields"], ou + ".update.fields");
        List<string>? masque = null;
        if (ecriture["updateMask"] is { } m)
        {
            if (m is not JsonObject objetMasque || objetMasque.Any(p => p.Key != "fieldPaths") || objetMasque["fieldPaths"] is not (null or JsonArray))
                throw ErreurFirebaseLocale.Invalide($"{ou}.updateMask : {{ fieldPaths: [...] }} attendu.");
            masque = (objetMasque["fieldPaths"] as JsonArray ?? []).Select((p, i) => ValeursFirestoreLocales.VerifierChemin(p, $"{ou}.updateMask.fieldPaths[{i}]")).ToList();
        }
        var horodatages = new List<string>();
        if (ecriture["updateTransforms"] is { } t)
        {
            if (t is not JsonArray transformations) throw ErreurFirebaseLocale.Invalide($"{ou}.updateTransforms : tableau attendu.");
            for (var i = 0; i < transformations.Count; i++)
            {
                var ouT = $"{ou}.updateTransforms[{i}]";
                // Firestore also supports transforms such as increment, maximum, minimum,
                // appendMissingElements and removeAllFromArray; only setToServerValue REQUEST_TIME
                // is applied here.
                if (transformations[i] is not JsonObject transformation || transformation.Count != 2
                    || transformation["setToServerValue"]?.GetValueKind() != JsonValueKind.String
                    || transformation["setToServerValue"]!.GetValue<string>() != "REQUEST_TIME")
                {
                    throw ErreurFirebaseLocale.Invalide($"{ouT} : seul setToServerValue REQUEST_TIME est pris en charge par le relais local.");
                }
                horodatages.Add(ValeursFirestoreLocales.VerifierChemin(transformation["fieldPath"], ouT));
            }
        }
        return new Ecriture(chemin, champs, existe, masque, horodatages);
    }

    /// <summary>Chemin relatif tiré d'un nom complet « projects/…/documents/collection/id ».</summary>
    private static string Chemin(string racine, JsonNode? nom, string ou)
    {
        if (nom?.GetValueKind() != JsonValueKind.String || !nom.GetValue<string>().StartsWith(racine + "/", StringComparison.Ordinal))
            throw ErreurFirebaseLocale.Invalide($"{ou} : nom de document attendu sous {racine}/.");
        var chemin = nom.GetValue<string>()[(racine.Length + 1)..];
        VerifierCheminDocument(chemin, ou);
        return chemin;
    }

    private static void VerifierCheminDocument(string chemin, string ou)
    {
        var segments = chemin.Split('/');
        if (segments.Length % 2 != 0 || segments.Any(s => s.Length == 0))
            throw ErreurFirebaseLocale.Invalide($"{ou} : « {chemin} » n'est pas un chemin de document (collection/id[/collection/id…]).");
    }

    private static void VerifierCles(JsonObject objet, string ou, params string[] permises)
    {
        if (objet.Select(p => p.Key).FirstOrDefault(c => !permises.Contains(c)) is { } inconnue)
            throw ErreurFirebaseLocale.Invalide($"{ou} : « {inconnue} » non pris en charge par le relais local.");
    }

    private static JsonObject Ressource(string racine, string chemin, DocumentLocal document)
    {
        var ressource = new JsonObject { ["name"] = $"{racine}/{chemin}" };
        if (document.Fields.Count > 0) ressource["fields"] = document.Fields.DeepClone();
        ressource["createTime"] = document.CreateTime;
        ressource["updateTime"] = document.UpdateTime;
        return ressource;
    }

    /// <summary>Écriture vérifiée : <see cref="Champs"/> nul pour une suppression.</summary>
    private sealed record Ecriture(string Chemin, JsonObject? Champs, bool? Existe, List<string>? Masque, List<string> Horodatages);
}
