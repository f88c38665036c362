using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Velopack;
using Velopack.Sources;

namespace LanbeLia.Desktop.Modules.MiseAJour;

/// <summary>
/// Surveillance des mises à jour de la suite : GitHub Releases en source primaire, ensemble Cloud Storage (chemin public) en repli. Jamais bloquante : si l'application n'est pas installée (mode développement), le service s'efface proprement.
/// </summary>
public sealed class MiseAJourAutomatique : BackgroundService
{
    /// <summary>Dépôt public des binaires de la publication.</summary>
    public const string DepotPublications =
        "https://github.com/editeur-exemple/LanbeLia-releases";

    /// <summary>Chemin public de l'ensemble Cloud Storage (source de secours).</summary>
    public const string StockagePublications =
        "https://storage.googleapis.com/YOUR_BUCKET.firebasestorage.app/public/lanbelia/releases/";

    private static readonly TimeSpan PremierDelai = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan Intervalle = TimeSpan.FromHours(6);

    private readonly ILogger<MiseAJourAutomatique> _journal;

    public MiseAJourAutomatique(ILogger<MiseAJourAutomatique> journal) => _journal = journal;

    /// <summary>Version installée, renseignée dès que Velopack est sondé.</summary>
    public static string? VersionInstallee { get; private set; }

    /// <summary>Version prête à être appliquée, s'il y en a une.</summary>
    public string? VersionPrete { get; private set; }

    /// <summary>Levé quand une mise à jour est téléchargée et prête à l'installation.</summary>
    public event EventHandler<string>? MiseAJourPrete;

    /// <summary>
    /// Returns at once when the app is not installed through Velopack, and stops looping as soon as
    /// one update is ready.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        UpdateManager[] gestionnaires;
        try
        {
            gestionnaires =
            [
                new UpdateManager(new GithubSource(DepotPublications, null, false)),
                new UpdateManager(new SimpleWebSource(StockagePublications)),
            ];
            // Only the first manager is checked for installation; both read the same local
            // install.
            if (!gestionnaires[0].IsInstalled)
            {
                return; // mode développement : pas d'installation Velopack
            }
            VersionInstallee = gestionnaires[0].CurrentVersion?.ToString();
        }
        catch (Exception erreur)
        {
            _journal.LogWarning(erreur, "Mises à jour automatiques indisponibles.");
            return;
        }

        try
        {
            // The first check is held back 30 s so it does not slow down application startup.
            await Task.Delay(PremierDelai, stoppingToken);
            // Once an update is downloaded, the loop stops: a single pending update is enough
            // until the next close.
            while (VersionPrete is null)
            {
                await VerifierAsync(gestionnaires, stoppingToken);
                if (VersionPrete is null)
                {
                    await AttendreAsync(stoppingToken);
                }
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
        }
    }

    private async Task VerifierAsync(
        IReadOnlyList<UpdateManager> gestionnaires,
        CancellationToken stoppingToken)
    {
        // Sources are tried in order; the fallback is reached only when the one before it throws.
        foreach (var gestionnaire in gestionnaires)
        {
            try
            {
                var disponible = await gestionnaire.CheckForUpdatesAsync();
                // A reachable source reporting no update ends this round without asking the
                // fallback.
                if (disponible is null)
                {
                    return;
                }
                await gestionnaire.DownloadUpdatesAsync(disponible, null, stoppingToken);
                Preparer(gestionnaire, disponible);
                return;
            }
            catch (Exception erreur) when (erreur is not OperationCanceledException)
            {
                _journal.LogInformation(erreur, "Source de mises à jour injoignable pour l'instant.");
            }
        }
    }

    private void Preparer(UpdateManager gestionnaire, UpdateInfo disponible)
    {
        VersionPrete = disponible.TargetFullRelease.Version.ToString();
        // The update is staged to apply silently after the process exits, without restarting the
        // app.
        gestionnaire.WaitExitThenApplyUpdates(disponible.TargetFullRelease, silent: true, restart: false);
        MiseAJourPrete?.Invoke(this, VersionPrete);
        var version = VersionPrete;
        // The notification must be raised on the UI thread; if there is no current Application,
        // nothing is shown.
        System.Windows.Application.Current?.Dispatcher.InvokeAsync(() =>
            Messagerie.NotificationMessagerie.Afficher(
                "Mise à jour disponible",
                $"La version {version} est prête : elle sera installée à la prochaine fermeture de la suite.", () =>
                { }));
    }

    private static async Task<bool> AttendreAsync(CancellationToken stoppingToken)
    {
        await Task.Delay(Intervalle, stoppingToken);
        return true;
    }
}
