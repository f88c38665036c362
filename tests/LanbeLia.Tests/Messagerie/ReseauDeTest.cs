using System.Text.Json.Nodes;
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Messagerie;
using LanbeLia.Contracts.Organigramme;
using LanbeLia.Domain.Enums;
using LanbeLia.Infrastructure.Data;
using LanbeLia.Stubs.FirebaseLocal;
using Microsoft.Extensions.DependencyInjection;

namespace LanbeLia.Tests.Messagerie;

/// <summary>
/// Des PC reliés par un relais : le remplaçant de Firebase porte toujours l'identité ; avec
/// <see cref="DossierPartage"/>, le relais par dossier partagé prend la place du relais Firebase.
/// Chaque PC importe le même organigramme de test (celui de la base, plus un poste d'adjoint sous
/// le chef de la division opérations et un poste à la DPMAA), a un compte et une session ouverte
/// par la connexion.
/// </summary>
public sealed class ReseauDeTest : IAsyncDisposable
{
    public const string Firebase = "firebase";
    public const string Dossier = "dossier";
    public const string MotDePasse = "Lanbelia-2026!";

    /// <summary>Poste d'adjoint, subordonné du chef de la division opérations (même structure).</summary>
    public static readonly Guid PosteAdjoint = Guid.Parse("d1000002-0002-4002-8002-000000000002");

    /// <summary>Poste d'officier de la DPMAA, hors du sous-arbre de la division opérations.</summary>
    public static readonly Guid PosteDpmaa = Guid.Parse("d1000003-0003-4003-8003-000000000003");

    private readonly List<PosteDeTest> _postes = [];
    private ServeurFirebaseLocal? _relance;

    private ReseauDeTest(HorlogeDeTest horloge, FirebaseDeTest serveur, string? dossierPartage)
    {
        Horloge = horloge;
        Serveur = serveur;
        DossierPartage = dossierPartage;
    }

    public HorlogeDeTest Horloge { get; }
    public FirebaseDeTest Serveur { get; }
    public string? DossierPartage { get; }

    /// <summary>Clé de secours de A, rendue par son activation dans <see cref="DeuxPostesActivesAsync"/>.</summary>
    public string? CleSecoursA { get; private set; }

    public static async Task<ReseauDeTest> DemarrerAsync(string relais = Firebase)
    {
        var horloge = new HorlogeDeTest();
        return new ReseauDeTest(horloge, await FirebaseDeTest.DemarrerAsync(horloge), relais == Dossier
            ? Path.Combine(Path.GetTempPath(), "lanbelia-tests", Guid.NewGuid().ToString("N"))
            : null);
    }

    /// <summary>Un PC avec l'organigramme de test, le compte <paramref name="identifiant"/> et sa session.</summary>
    public async Task<PosteDeTest> PosteAsync(string identifiant, Guid posteId,
        NiveauAdministration niveau = NiveauAdministration.Aucun, Guid? compteId = null, string motDePasse = MotDePasse)
    {
        var pc = await PosteDeTest.CreerAsync(Serveur.Options,
            services => services.AddSingleton<TimeProvider>(Horloge), DossierPartage);
        _postes.Add(pc);

        var document = await pc.Get<IOrganigrammeService>().ExporterDepuisBaseAsync();
        document = document with
        {
            Noeuds = document.Noeuds.Select(n =>
                n.Id == PlanificationSeedIds.EmaaDivisionOperations
                    ? n with { Postes = [.. n.Postes, new PosteFichierDto { Id = PosteAdjoint, Code = "EMAA-DOPS-ADJ", Intitule = "Adjoint opérations" }] }
                : n.Id == PlanificationSeedIds.Dpmaa
                    ? n with { Postes = [.. n.Postes, new PosteFichierDto { Id = PosteDpmaa, Code = "DPMAA-OFF", Intitule = "Officier personnel" }] }
                : n).ToList()
        };
        Assert.True((await pc.Get<IOrganigrammeImportService>().ImporterAsync(document)).EstApplique);

        await pc.ConnecterCompteAsync(identifiant, motDePasse, posteId, niveau, compteId);
        return pc;
    }

    /// <summary>
    /// A, super-administrateur sur le poste de chef, et B sur le poste d'adjoint, messagerie activée ;
    /// avec <paramref name="valider"/>, l'inscription de B validée par A et l'annuaire synchronisé
    /// des deux côtés.
    /// </summary>
    public async Task<(PosteDeTest A, PosteDeTest B)> DeuxPostesActivesAsync(bool valider = true)
    {
        var a = await PosteAsync("alpha", PlanificationSeedIds.PosteChefDivisionOperations, NiveauAdministration.SuperAdmin);
        var b = await PosteAsync("bravo", PosteAdjoint);
        CleSecoursA = (await a.Get<IActivationMessagerieService>().ActiverAsync(MotDePasse)).CleSecoursAImprimer;
        await b.Get<IActivationMessagerieService>().ActiverAsync(MotDePasse);
        if (!valider) return (a, b);
        await a.Get<IValidationInscriptionsService>().ValiderAsync(Id(b));
        await b.Get<IAnnuaireMessagerieService>().SynchroniserAsync();
        return (a, b);
    }

    /// <summary>Identifiant de messagerie (uid distant) du compte connecté sur le PC.</summary>
    public static string Id(PosteDeTest pc) => pc.Get<IIdentiteMessagerie>().UtilisateurIdCourant!;

    /// <summary>Un message simple vers <paramref name="destinataire"/>, avec au besoin une pièce jointe.</summary>
    public static NouveauMessageRequest Message(PosteDeTest destinataire, string objet = "Point de situation",
        string type = "Simple", byte[]? piece = null) => new()
    {
        Destinataires = [Id(destinataire)],
        Objet = objet,
        Corps = "Rien à signaler.",
        Type = type,
        PiecesJointes = piece is null ? [] : [new PieceJointeAEnvoyer("piece.bin", piece)],
    };

    /// <summary>État de distribution, chez l'expéditeur, de l'unique destinataire d'un message.</summary>
    public static async Task<string> EtatDestinataireAsync(PosteDeTest pc, Guid message)
        => Assert.Single((await pc.Get<IMessagerieService>().OuvrirAsync(message))!.Destinataires).Etat;

    /// <summary>Rend le relais injoignable : serveur arrêté, ou dossier partagé remplacé par un fichier.</summary>
    public async Task CouperRelaisAsync()
    {
        if (DossierPartage is null)
        {
            await (_relance ?? Serveur.Serveur).ArreterAsync();
            return;
        }
        Directory.Move(DossierPartage, DossierPartage + ".coupe");
        await File.WriteAllTextAsync(DossierPartage, "");
    }

    /// <summary>Rend le relais de nouveau joignable, avec ses données, à la même adresse.</summary>
    public async Task RetablirRelaisAsync()
    {
        if (DossierPartage is null)
        {
            _relance = await ServeurFirebaseLocal.DemarrerAsync(Serveur.Fichier, Serveur.Serveur.Adresse, Horloge);
            return;
        }
        File.Delete(DossierPartage);
        Directory.Move(DossierPartage + ".coupe", DossierPartage);
    }

    /// <summary>
    /// Fixe la version minimale de l'organisation comme l'opérateur le ferait dans la console
    /// Firebase : en éditant le fichier du remplaçant.
    /// </summary>
    public void FixerVersionMinimale(string version)
    {
        var contenu = JsonNode.Parse(File.ReadAllText(Serveur.Fichier))!;
        contenu["documents"]!["config/app"] = new JsonObject
        {
            ["fields"] = new JsonObject { ["versionMinimale"] = new JsonObject { ["stringValue"] = version } },
        };
        File.WriteAllText(Serveur.Fichier, contenu.ToJsonString());
    }

    public async ValueTask DisposeAsync()
    {
        foreach (var pc in _postes) await pc.DisposeAsync();
        if (_relance is not null) await _relance.DisposeAsync();
        await Serveur.DisposeAsync();
        if (DossierPartage is not null && Directory.Exists(DossierPartage)) Directory.Delete(DossierPartage, true);
    }
}
