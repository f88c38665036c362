using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Interroge le poste d'administration sur l'état des inscriptions qu'il a traitées.
/// </summary>
public interface IAdministrationAnnuaireDistant
{
    /// <summary>Liste toutes les inscriptions connues, attente, validées, refusées ou désactivées.</summary>
    Task<IReadOnlyList<FicheAnnuaire>> ListerInscriptionsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Switches a registration between active and inactive on the administration side; the
    /// registration stays listed whatever its state.
    /// </summary>
    Task DefinirActifAsync(string utilisateurId, bool actif, CancellationToken cancellationToken = default);

    /// <summary>
    /// The level is passed as free text, so the caller and the remote service must agree on its
    /// spelling.
    /// </summary>
    Task DefinirRoleAsync(string utilisateurId, string niveauAdministration, CancellationToken cancellationToken = default);
}
