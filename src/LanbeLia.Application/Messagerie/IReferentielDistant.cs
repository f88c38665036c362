using System.Threading;
using System.Threading.Tasks;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Organigramme publié sur le service distant.
/// Il est signé par l'administration nationale ; aucun poste n'envoie
/// directement du contenu d'organigramme à un autre.
/// </summary>
public interface IReferentielDistant
{
    /// <summary>
    /// Returns null when no org chart has been published yet.
    /// </summary>
    Task<OrganigrammePublie?> LireOrganigrammeAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Publishing requires a package already signed by the national administration.
    /// </summary>
    Task PublierOrganigrammeAsync(
        OrganigrammePublie organigramme,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Null means the organisation sets no minimum version.
    /// </summary>
    Task<string?> LireVersionMinimaleAsync(
        CancellationToken cancellationToken = default);
}
