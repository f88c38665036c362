/*
 * Reads and saves the local settings as one object; GetAsync declares no null result.
 */
using LanbeLia.Domain.Models;

namespace LanbeLia.Application.Abstractions;

public interface IParametresLocauxRepository
{
    Task<ParametresLocaux> GetAsync(CancellationToken cancellationToken = default);
    Task SaveAsync(ParametresLocaux parametres, CancellationToken cancellationToken = default);
}
