using System.Threading.Tasks;
using LanbeLia.Application.Abstractions;

namespace LanbeLia.Desktop.Suite;

/// <summary>
/// Un module de l'application unifiée (PlanAnnuel + Messagerie) exposé dans le
/// lanceur. La visibilité et l'état d'activation varient avec la session ouverte.
/// </summary>
public interface IModuleSuite
{
    /// <summary>Code stable du module.</summary>
    string Code { get; }
    string Titre { get; }
    string Description { get; }
    string Glyphe { get; }
    /// <summary>Ordre d'affichage dans le lanceur.</summary>
    int Ordre { get; }

    /// <summary>
    /// Visible by default; modules override this to hide themselves per session.
    /// </summary>
    bool EstVisible(ISessionUtilisateur session) => true;
    /// <summary>Null si le module est accessible ; sinon le motif exact d'indisponibilité.</summary>
    string? MotifIndisponible(ISessionUtilisateur session);
    /// <summary>Indicateur éventuel sur la tuile.</summary>
    Task<string?> BadgeAsync() => Task.FromResult<string?>(null);
    Task OuvrirAsync();
}
