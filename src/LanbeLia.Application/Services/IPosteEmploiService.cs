/*
 * Read-only access to job positions: list them all, or get one by Guid.
 */
using LanbeLia.Contracts.Organization;

namespace LanbeLia.Application.Services;

public interface IPosteEmploiService
{
    Task<IReadOnlyList<PosteEmploiDto>> ListAsync(CancellationToken cancellationToken = default);

    Task<PosteEmploiDto> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
}
