using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Messagerie.Crypto;
using LanbeLia.Application.Services;
using LanbeLia.Cloud;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Securite;
using LanbeLia.Infrastructure;
using LanbeLia.Infrastructure.Crypto;
using LanbeLia.Stubs;
using LanbeLia.Stubs.FirebaseLocal;
using Microsoft.Extensions.DependencyInjection;

namespace LanbeLia.Tests;

/// <summary>
/// Un PC de test : son dossier temporaire, la composition du programme (mêmes extensions Add…
/// que le démarrage) et ses bases SQLite migrées. Avec <c>firebase</c>, le relais Firebase
/// pointé sur le serveur local ; avec <c>dossierPartage</c>, le relais par dossier partagé à sa
/// place ; <c>avant</c> enregistre des remplaçants (horloge…) en premier, <c>apres</c> en dernier.
/// </summary>
public sealed class PosteDeTest : IAsyncDisposable
{
    /// <summary>Itérations PBKDF2 des tests.</summary>
    public const int Iterations = 1_000;

    private readonly IServiceScope _portee;

    private PosteDeTest(string dossier, ServiceProvider services)
    {
        Dossier = dossier;
        Services = services;
        _portee = services.CreateScope();
    }

    public string Dossier { get; }
    public ServiceProvider Services { get; }

    /// <summary>Service de la portée du poste (comme une fenêtre du programme).</summary>
    public T Get<T>() where T : notnull => _portee.ServiceProvider.GetRequiredService<T>();

    public static async Task<PosteDeTest> CreerAsync(FirebaseOptions? firebase = null, Action<IServiceCollection>? avant = null, string? dossierPartage = null, string? dossier = null, Action<IServiceCollection>? apres = null)
    {
        // Un dossier donné rouvre un PC existant, comme un redémarrage du programme.
        dossier ??= Path.Combine(Path.GetTempPath(), "lanbelia-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dossier);
        var services = new ServiceCollection();
        avant?.Invoke(services);
        services.AddSingleton(new OptionsSecurite(Iterations));
        services.AddSingleton<ICoffreCles>(new CoffreCles(Iterations));
        services.AddSingleton<IProtectionLocale>(new ProtectionLocaleFichier(Path.Combine(dossier, "cle-locale.bin")));
        services.AddServicesApplication().AddPersistanceLocale(dossier).AddCryptoMessagerie().AddMessagerieApplication();
        if (firebase is not null) services.AddRelaisFirebase(firebase, Path.Combine(dossier, "sessions"));
        if (dossierPartage is not null) services.AddRelaisDossierPartage(dossierPartage);
        apres?.Invoke(services);
        var fournisseur = services.BuildServiceProvider();
        await fournisseur.MigrerBasesLocalesAsync();
        return new PosteDeTest(dossier, fournisseur);
    }

    /// <summary>
    /// Ajoute un compte local sur <paramref name="posteId"/> et le connecte comme l'écran de
    /// connexion ; la connexion doit réussir.
    /// </summary>
    public async Task<CompteUtilisateur> ConnecterCompteAsync(string identifiant, string motDePasse, Guid posteId,
        NiveauAdministration niveau = NiveauAdministration.Aucun, Guid? compteId = null)
    {
        var compte = new CompteUtilisateur
        {
            Id = compteId ?? Guid.NewGuid(),
            Identifiant = identifiant,
            NomAffiche = identifiant.ToUpperInvariant(),
            Grade = "Capitaine",
            HashMotDePasse = MotDePasseHasher.Hacher(motDePasse, Iterations),
            PosteEmploiId = posteId,
            NiveauAdministration = niveau,
        };
        await Get<ICompteUtilisateurRepository>().AddAsync(compte);
        var resultat = await Get<IAuthentificationService>().ConnecterAsync(identifiant, motDePasse);
        Assert.True(resultat.Succes, resultat.Message);
        return compte;
    }

    public async ValueTask DisposeAsync()
    {
        _portee.Dispose();
        await Services.DisposeAsync();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(Dossier, true); } catch (IOException) { }
    }
}

/// <summary>Le remplaçant local de Firebase, démarré sur un port libre de la boucle locale.</summary>
public sealed class FirebaseDeTest : IAsyncDisposable
{
    private FirebaseDeTest(ServeurFirebaseLocal serveur, string fichier)
    {
        Serveur = serveur;
        Fichier = fichier;
        Options = new FirebaseOptions("cle-de-test", "lanbelia-test") { UrlServeur = serveur.Adresse };
    }

    public ServeurFirebaseLocal Serveur { get; }
    public string Fichier { get; }
    public FirebaseOptions Options { get; }

    public static async Task<FirebaseDeTest> DemarrerAsync(TimeProvider? horloge = null)
    {
        var fichier = Path.Combine(Path.GetTempPath(), "lanbelia-tests", Guid.NewGuid().ToString("N") + ".json");
        Directory.CreateDirectory(Path.GetDirectoryName(fichier)!);
        return new FirebaseDeTest(await ServeurFirebaseLocal.DemarrerAsync(fichier, horloge: horloge), fichier);
    }

    public async ValueTask DisposeAsync()
    {
        await Serveur.DisposeAsync();
        File.Delete(Fichier);
    }
}

/// <summary>Horloge de test, partagée par les PC et le remplaçant de Firebase : n'avance que sur demande.</summary>
public sealed class HorlogeDeTest : TimeProvider
{
    private DateTimeOffset _maintenant = DateTimeOffset.UtcNow;

    public override DateTimeOffset GetUtcNow() => _maintenant;

    public void Avancer(TimeSpan duree) => _maintenant += duree;
}
