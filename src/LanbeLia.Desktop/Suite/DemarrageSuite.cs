using Microsoft.Extensions.DependencyInjection;
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Services;
using LanbeLia.Desktop.Services;
using LanbeLia.Desktop.ViewModels;
using LanbeLia.Desktop.ViewModels.Comptes;
using LanbeLia.Desktop.Views.Comptes;

namespace LanbeLia.Desktop.Suite;

/// <summary>
/// Orchestration des entrées dans la suite : création du premier compte (indépendant
/// du PC), ouverture de session ou demande de compte, changement obligatoire au premier accès.
/// </summary>
public sealed class DemarrageSuite(
    IServiceScopeFactory scopes,
    ISessionUtilisateur session,
    IFenetreService fenetres)
{
    /// <returns>true si une session est ouverte, false si l'utilisateur abandonne.</returns>
    public async Task<bool> OuvrirSessionAsync()
    {
        using var scope = scopes.CreateScope();
        var services = scope.ServiceProvider;
        var auth = services.GetRequiredService<IAuthentificationService>();

        // Loops so that after a request or an aborted password change the sign-in window comes
        // back.
        while (true)
        {
            // Resolved on every pass so each sign-in window gets the lifetime the container gives
            // it, within this one scope.
            var connexion = services.GetRequiredService<ConnexionViewModel>();
            // Recomputed each pass because a request made meanwhile may have created the first
            // account.
            connexion.PremiereConnexionSurCePc = !await auth.ExisteCompteAsync();

            var connecte = Afficher<ConnexionWindow>(services, connexion) == true;
            if (!connecte)
            {
                // L'utilisateur veut demander un compte.
                if (connexion.DemandeCompteDemandee)
                {
                    var demande = services.GetRequiredService<DemandeCompteViewModel>();
                    await demande.InitializeAsync();
                    Afficher<DemandeCompteWindow>(services, demande);
                    // The request outcome is ignored; the user must still sign in afterwards.
                    continue;
                }
                return false;
            }

            if (connexion.Resultat?.DoitChangerMotDePasse == true)
            {
                var chg = services.GetRequiredService<ChangerMotDePasseViewModel>();
                chg.EstObligatoire = true;
                if (Afficher<ChangerMotDePasseWindow>(services, chg) != true)
                {
                    // Refusing the mandatory change undoes the sign-in, so the session is never
                    // left open with an expired password.
                    auth.Deconnecter();
                    continue;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Déconnexion (CU-029) : refusée s'il reste un formulaire ou une fiche ouverts.
    /// Ferme la session, masque le lanceur le temps de la réauthentification, puis
    /// rouvre l'entrée. Si l'utilisateur abandonne, l'application se termine.
    /// </summary>
    public async Task SeDeconnecterAsync(System.Windows.Window lanceur)
    {
        // Windows that refuse to close stay open and block logout, hence the check right after.
        fenetres.FermerToutes();
        if (fenetres.AFenetresOuvertes)
            return;

        session.Fermer();
        // Hidden, not closed, so the launcher and its view model survive reauthentication.
        lanceur.Hide();

        if (await OuvrirSessionAsync())
        {
            if (lanceur.DataContext is LanceurViewModel vm)
                await vm.InitializeAsync();
            lanceur.Show();
        }
        else System.Windows.Application.Current.Shutdown();
    }

    private static bool? Afficher<TWindow>(IServiceProvider services, object viewModel)
        where TWindow : System.Windows.Window
    {
        var window = services.GetRequiredService<TWindow>();
        window.DataContext = viewModel;
        return window.ShowDialog();
    }
}
