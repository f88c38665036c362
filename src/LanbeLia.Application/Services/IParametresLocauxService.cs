using LanbeLia.Contracts.Organization;

namespace LanbeLia.Application.Services;

/// <summary>
/// Settings specific to this station.
/// </summary>
public interface IParametresLocauxService
{
    /// <summary>
    /// Reads the current settings of the station.
    /// </summary>
    Task<ParametresLocauxDto> GetAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Saves the settings given in the request.
    /// </summary>
    Task<ParametresLocauxDto> UpdateAsync(
        UpdateParametresLocauxRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Ouvre la session ponctuelle d'une installation neuve : enregistre le poste et son
    /// utilisateur comme structure et poste actifs.
    /// </summary>
    Task OuvrirSessionPosteActifAsync(CancellationToken cancellationToken = default);
}
