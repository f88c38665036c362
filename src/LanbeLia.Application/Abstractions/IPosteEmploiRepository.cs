/*
 * Read-only access to job posts: the whole list, or one post by id, null when absent.
 */
using LanbeLia.Domain.Models;

namespace LanbeLia.Application.Abstractions;

public interface IPosteEmploiRepository
{
    Task<IReadOnlyList<PosteEmploi>> ListAsync(CancellationToken cancellationToken = default);
    Task<PosteEmploi?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
}
