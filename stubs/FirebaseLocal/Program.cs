// Remplaçant local de Firebase Auth + Firestore (REST), utilisé pour les exécutions et les tests ici.
namespace LanbeLia.Stubs.FirebaseLocal;

/// <summary>
/// Démarrage en console :
/// <c>dotnet run --project stubs/FirebaseLocal -- --urls http://127.0.0.1:9099 --fichier firebase-local.json</c>
/// (valeurs par défaut ; le fichier est relatif au dossier courant). Ctrl+C arrête le serveur.
/// </summary>
public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        var url = "http://127.0.0.1:9099";
        var fichier = "firebase-local.json";
        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--urls" when i + 1 < args.Length:
                    url = args[++i];
                    break;
                case "--fichier" when i + 1 < args.Length:
                    fichier = args[++i];
                    break;
                default:
                    Console.Error.WriteLine("Usage : FirebaseLocal [--urls http://127.0.0.1:9099] [--fichier firebase-local.json]");
                    return 2;
            }
        }
        try
        {
            await using var serveur = await ServeurFirebaseLocal.DemarrerAsync(fichier, url);
            Console.WriteLine($"Relais Firebase local (Auth + Firestore) à l'écoute sur {serveur.Adresse} ; données : {serveur.Fichier}");
            await serveur.AttendreArretAsync();
            return 0;
        }
        catch (Exception e) when (e is ArgumentException or InvalidDataException or IOException)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }
}
