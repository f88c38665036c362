using Microsoft.Extensions.DependencyInjection;
using LanbeLia.Application.Abstractions;
using LanbeLia.Desktop.Services;
using LanbeLia.Desktop.ViewModels;
using LanbeLia.Desktop.ViewModels.Comptes;
using LanbeLia.Desktop.Views;
using LanbeLia.Desktop.Views.Comptes;
using LanbeLia.Domain.Enums;

namespace LanbeLia.Desktop.Suite;

/// <summary>
/// Adaptateurs des modules intégrés de la suite. Chacun garde sa fenêtre existante et sa logique :
/// le module ne fait qu'ouvrir la fenêtre déjà en place, sans engager de travail de fond avant
/// son accréditation (un refus ne doit rien démarrer).
/// </summary>
public abstract class ModuleIntegre(IFenetreService fenetres) : IModuleSuite
{
    protected const string SansAccreditation = "Accréditation requise : contactez votre administrateur.";

    protected IFenetreService Fenetres { get; } = fenetres;

    /// <summary>Indique si le module est visible pour la session ; visible par tous par défaut.</summary>
    public virtual bool EstVisible(ISessionUtilisateur session) => true;

    public abstract string Code { get; }
    public abstract string Titre { get; }
    public abstract string Description { get; }
    public abstract string Glyphe { get; }
    public abstract int Ordre { get; }

    /// <summary>
    /// Null means the module may open; any text is the reason shown instead, and opening should not
    /// start any work when it is non-null.
    /// </summary>
    public abstract string? MotifIndisponible(ISessionUtilisateur session);

    public abstract Task OuvrirAsync();

    /// <summary>
    /// By default a module shows no badge; only modules that override this query anything.
    /// </summary>
    public virtual Task<string?> BadgeAsync() => Task.FromResult<string?>(null);

    /// <summary>
    /// Returns null when the session holds the accreditation, otherwise the shared refusal text;
    /// null is what marks a module as available.
    /// </summary>
    protected static string? Exiger(ISessionUtilisateur session, Accreditations accreditation)
        => session.AAcces(accreditation) ? null : SansAccreditation;
}

/// <summary>Planification annuelle : le Planificateur lui-même, présenté comme module de la suite tout en gardant sa propre fenêtre.</summary>
public sealed class ModulePlanificateur(IFenetreService fenetres) : ModuleIntegre(fenetres)
{
    public override string Code => "Planificateur";
    public override string Titre => "Planificateur";
    public override string Description => "Planification annuelle : activités, évaluation, impression.";
    public override string Glyphe => "📅";
    public override int Ordre => 10;

    public override string? MotifIndisponible(ISessionUtilisateur session)
        => Exiger(session, Accreditations.Planification);

    public override Task OuvrirAsync()
        => Fenetres.OuvrirNonModaleAsync<MainWindow, MainViewModel>(vm => vm.InitializeAsync());
}

/// <summary>Mes tâches : tâches confiées au poste et leurs sous-tâches, avec le nombre de tâches en retard en badge.</summary>
public sealed class ModuleMesTaches(IFenetreService fenetres, IServiceScopeFactory scopes, ISessionUtilisateur session) : ModuleIntegre(fenetres)
{
    public override string Code => "MesTaches";
    public override string Titre => "Mes tâches";
    public override string Description => "Tâches confiées à votre poste et leurs sous-tâches.";
    public override string Glyphe => "✔";
    public override int Ordre => 20;

    public override string? MotifIndisponible(ISessionUtilisateur s)
        => Exiger(s, Accreditations.Planification);

    public override Task OuvrirAsync()
        => Fenetres.OuvrirNonModaleAsync<MesTachesWindow, MesTachesViewModel>(vm => vm.InitializeAsync());

    public override async Task<string?> BadgeAsync()
    {
        // The badge is computed outside any window, so it checks the session itself; a closed
        // session or missing Planification right yields no badge and never touches the database.
        if (!session.EstOuverte || !session.AAcces(Accreditations.Planification))
        {
            return null;
        }

        // A dedicated scope per call keeps the task service and its context from outliving this
        // query; the scope is disposed when the method returns.
        using var scope = scopes.CreateScope();
        var taches = scope.ServiceProvider.GetRequiredService<Application.Services.ITachePersonnelleService>();
        var enRetard = await taches.CompterEnRetardAsync();
        // Zero late tasks gives null rather than "0 en retard", so no badge is shown.
        return enRetard > 0 ? $"{enRetard} en retard" : null;
    }
}

/// <summary>Messagerie : module en préparation, pas encore disponible.</summary>
public sealed class ModuleMessagerieEnPreparation(IFenetreService fenetres) : ModuleIntegre(fenetres)
{
    /// <summary>
    /// Public so other code can recognise this module by its code without hard-coding the string.
    /// </summary>
    public const string CodeMessagerie = "Messagerie";
    public override string Code => CodeMessagerie;
    public override string Titre => CodeMessagerie;
    public override string Description => "Messages chiffrés de bout en bout, ordres et comptes rendus.";
    public override string Glyphe => "✉";
    public override int Ordre => 30;

    /// <summary>
    /// Always unavailable whatever the session, so OuvrirAsync is a no-op that completes at once.
    /// </summary>
    public override string? MotifIndisponible(ISessionUtilisateur session)
        => "Bientôt disponible.";

    public override Task OuvrirAsync() => Task.CompletedTask;
}

/// <summary>Annuaire & Organigramme : éditeur de l'organigramme.</summary>
public sealed class ModuleAnnuaire(IFenetreService fenetres) : ModuleIntegre(fenetres)
{
    public override string Code => "Annuaire";
    public override string Titre => "Annuaire & Organigramme";
    public override string Description => "Cartographie de l'organigramme, postes et attributions.";
    public override string Glyphe => "🗂";
    public override int Ordre => 40;

    public override string? MotifIndisponible(ISessionUtilisateur session)
        => Exiger(session, Accreditations.Annuaire);

    public override Task OuvrirAsync()
        => Fenetres.OuvrirNonModaleAsync<OrganigrammeWindow, OrganigrammeEditorViewModel>(vm => vm.InitializeAsync());
}

/// <summary>Utilisateurs & accréditations. Réservé aux administrateurs.</summary>
public sealed class ModuleAdministration(IFenetreService fenetres) : ModuleIntegre(fenetres)
{
    public override string Code => "Administration";
    public override string Titre => "Administration";
    public override string Description => "Comptes, postes attribués, droits et réinitialisations.";
    public override string Glyphe => "⚙";
    public override int Ordre => 50;

    /// <summary>
    /// Both the administrator flag and the Administration accreditation are required; either one alone
    /// is refused.
    /// </summary>
    public override string? MotifIndisponible(ISessionUtilisateur session)
        => session.EstAdministrateur && session.AAcces(Accreditations.Administration)
            ? null
            : "Réservé aux administrateurs.";

    public override Task OuvrirAsync()
        => Fenetres.OuvrirNonModaleAsync<ComptesWindow, ComptesViewModel>(vm => vm.InitializeAsync());
}

/// <summary>Supervision de la santé applicative, visible du seul Super Admin ; encore en cours de réalisation.</summary>
public sealed class ModuleSupervision(IFenetreService fenetres) : ModuleIntegre(fenetres)
{
    public override string Code => "Supervision";
    public override string Titre => "Supervision";
    public override string Description => "Santé de l'application sur l'organigramme en action : tester, corriger, arbitrer.";
    public override string Glyphe => "🛰";
    public override int Ordre => 60;

    /// <summary>
    /// Only the Super Admin sees this entry; for everyone else it is hidden, not just disabled.
    /// </summary>
    public override bool EstVisible(ISessionUtilisateur session) => session.EstSuperAdmin;

    public override string? MotifIndisponible(ISessionUtilisateur session)
        => "En cours de réalisation.";

    public override Task OuvrirAsync() => Task.CompletedTask;
}
