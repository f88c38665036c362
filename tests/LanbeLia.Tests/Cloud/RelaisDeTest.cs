using System.Text.Json.Nodes;
using LanbeLia.Application.Messagerie;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Models;
using LanbeLia.Infrastructure.Data;
using Microsoft.Extensions.DependencyInjection;

namespace LanbeLia.Tests.Cloud;

/// <summary>
/// Mise en place commune des tests du relais Firebase : des PC reliés au remplaçant local, des
/// comptes sur le poste amorcé par les migrations, et les retouches d'un opérateur dans le fichier
/// du remplaçant (comme dans la console Firebase).
/// </summary>
internal static class RelaisDeTest
{
    public const string MotDePasse = "Ancien-Mot-2024";

    /// <summary>PC relié au remplaçant.</summary>
    public static Task<PosteDeTest> PosteAsync(FirebaseDeTest fb, TimeProvider? horloge = null, string? dossier = null)
        => PosteDeTest.CreerAsync(fb.Options, s =>
        {
            if (horloge is not null) s.AddSingleton(horloge);
        }, dossier: dossier);

    /// <summary>Compte local sur le poste amorcé, connecté comme depuis l'écran de connexion.</summary>
    public static Task<CompteUtilisateur> ConnecterAsync(PosteDeTest pc, string identifiant,
        NiveauAdministration niveau = NiveauAdministration.Aucun)
        => pc.ConnecterCompteAsync(identifiant, MotDePasse, PlanificationSeedIds.PosteChefDivisionOperations, niveau);

    /// <summary>Compte local connecté puis session en ligne ouverte (compte distant créé) ; rend l'uid.</summary>
    public static async Task<string> EnLigneAsync(PosteDeTest pc, string identifiant,
        NiveauAdministration niveau = NiveauAdministration.Aucun)
    {
        var compte = await ConnecterAsync(pc, identifiant, niveau);
        await pc.Get<IConnexionDistante>().ConnecterAsync(compte.Id, identifiant, "secret-distant", creerSiAbsent: true);
        return pc.Get<IIdentiteMessagerie>().UtilisateurIdCourant!;
    }

    /// <summary>Compte local connecté, messagerie activée (compte distant, coffre, fiche inactive) ; rend l'uid.</summary>
    public static async Task<string> ActiverAsync(PosteDeTest pc, string identifiant)
    {
        await ConnecterAsync(pc, identifiant);
        await pc.Get<IActivationMessagerieService>().ActiverAsync(MotDePasse);
        return pc.Get<IIdentiteMessagerie>().UtilisateurIdCourant!;
    }

    /// <summary>Retouche à la main les champs d'un document (créé s'il manque) dans le fichier du remplaçant.</summary>
    public static void ModifierDocument(FirebaseDeTest fb, string chemin, Action<JsonObject> modifier)
    {
        var racine = JsonNode.Parse(File.ReadAllText(fb.Fichier))!.AsObject();
        var documents = (racine["documents"] ??= new JsonObject()).AsObject();
        var document = (documents[chemin] ??= new JsonObject()).AsObject();
        modifier((document["fields"] ??= new JsonObject()).AsObject());
        File.WriteAllText(fb.Fichier, racine.ToJsonString());
    }
}
