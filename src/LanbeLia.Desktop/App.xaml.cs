using System.IO;
using System.Windows;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using LanbeLia.Application.Messagerie;
using LanbeLia.Application.Services;
using LanbeLia.Cloud;
using LanbeLia.Desktop.Modules.MiseAJour;
using LanbeLia.Desktop.Services;
using LanbeLia.Desktop.Services.Printing;
using LanbeLia.Desktop.Suite;
using LanbeLia.Desktop.ViewModels;
using LanbeLia.Desktop.ViewModels.Comptes;
using LanbeLia.Desktop.Views;
using LanbeLia.Desktop.Views.Comptes;
using LanbeLia.Infrastructure;
using LanbeLia.Infrastructure.Crypto;
using LanbeLia.Infrastructure.Data;

namespace LanbeLia.Desktop;

/// <summary>
/// Démarrage de la suite : l'hôte (services, mises à jour automatiques), les réglages lus dans
/// appsettings.json à côté de l'exécutable, les bases locales migrées, l'ouverture de session,
/// puis le lanceur. L'application se termine quand le lanceur se ferme ou que la connexion est
/// abandonnée.
/// </summary>
public partial class App : System.Windows.Application
{
    private IHost? _hote;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        try
        {
            // The settings file is read beside the executable, whatever the current folder.
            var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
            {
                Args = e.Args,
                ContentRootPath = AppContext.BaseDirectory,
            });
            Composer(builder.Services, builder.Configuration);
            _hote = builder.Build();

            await _hote.Services.MigrerBasesLocalesAsync();
            await _hote.StartAsync();

            if (!await _hote.Services.GetRequiredService<DemarrageSuite>().OuvrirSessionAsync())
            {
                Shutdown();
                return;
            }

            var lanceur = _hote.Services.GetRequiredService<LanceurWindow>();
            var vm = _hote.Services.GetRequiredService<LanceurViewModel>();
            await vm.InitializeAsync();
            lanceur.DataContext = vm;
            // Hidden during a sign-out, never closed: only a real close ends the suite.
            lanceur.Closed += (_, _) => Shutdown();
            lanceur.Show();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "LanbeLia : démarrage impossible", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        if (_hote is not null)
        {
            _hote.StopAsync().GetAwaiter().GetResult();
            _hote.Dispose();
        }
        base.OnExit(e);
    }

    /// <summary>
    /// Les parties par leurs extensions Add…, le relais Firebase des réglages, le dossier partagé
    /// s'il est indiqué, puis les éléments propres au poste de travail.
    /// </summary>
    private static void Composer(IServiceCollection services, IConfiguration reglages)
    {
        var dossier = LocalDatabasePath.GetDefaultDirectory();
        services.AddServicesApplication()
            .AddPersistanceLocale(dossier)
            .AddCryptoMessagerie()
            .AddMessagerieApplication()
            .AddMisesAJourAutomatiques();

        // Always registered: the sign-in and the account request rest on the Firebase identity
        // even when the shared folder carries the exchanges; missing settings stop the start
        // with FirebaseOptions.Valider's message.
        var firebase = reglages.GetSection("Firebase");
        services.AddRelaisFirebase(
            new FirebaseOptions(firebase["ApiKey"] ?? string.Empty, firebase["ProjectId"] ?? string.Empty)
            {
                // Empty means the real Google hosts.
                UrlServeur = string.IsNullOrWhiteSpace(firebase["UrlServeur"]) ? null : firebase["UrlServeur"],
            },
            Path.Combine(dossier, "sessions"));
        var dossierPartage = reglages["DossierPartage"];
        if (!string.IsNullOrWhiteSpace(dossierPartage))
            services.AddRelaisDossierPartage(dossierPartage);

        services.AddSingleton<IFenetreService, FenetreService>();
        services.AddSingleton<DemarrageSuite>();
        services.AddSingleton<IMilitaryDocumentPrinter, MilitaryDocumentPrinterService>();

        services.AddSingleton<IModuleSuite, ModulePlanificateur>();
        services.AddSingleton<IModuleSuite, ModuleMesTaches>();
        services.AddSingleton<IModuleSuite, ModuleMessagerieEnPreparation>();
        services.AddSingleton<IModuleSuite, ModuleAnnuaire>();
        services.AddSingleton<IModuleSuite, ModuleAdministration>();
        services.AddSingleton<IModuleSuite, ModuleSupervision>();

        services.AddSingleton<LanceurWindow>();
        services.AddSingleton<LanceurViewModel>();

        // Transient: DemarrageSuite resolves a new dialog and view model on every pass of its
        // loop, and a closed window cannot be shown again.
        services.AddTransient<ConnexionWindow>();
        services.AddTransient<ConnexionViewModel>();
        services.AddTransient<DemandeCompteWindow>();
        services.AddTransient<DemandeCompteViewModel>();
        services.AddTransient<ChangerMotDePasseWindow>();
        services.AddTransient<ChangerMotDePasseViewModel>();

        // Module windows, each resolved with its view model in the scope FenetreService opens.
        services.AddTransient<MainWindow>();
        services.AddTransient<MainViewModel>();
        services.AddTransient<MesTachesWindow>();
        services.AddTransient<MesTachesViewModel>();
        services.AddTransient<OrganigrammeWindow>();
        services.AddTransient<OrganigrammeEditorViewModel>();
        services.AddTransient<ComptesWindow>();
        services.AddTransient<ComptesViewModel>();
    }
}
