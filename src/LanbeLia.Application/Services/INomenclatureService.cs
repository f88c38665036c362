/*
 * Reads nomenclature elements by parent or by level, and adds child elements.
 */
using LanbeLia.Contracts.Organization;

namespace LanbeLia.Application.Services;

public interface INomenclatureService
{
    /// <summary>
    /// parentId is nullable, while ListByNiveauAsync selects a whole level by its integer number.
    /// </summary>
    Task<IReadOnlyList<ElementNomenclatureDto>> ListAsync(
        Guid? parentId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ElementNomenclatureDto>> ListByNiveauAsync(
        int niveau,
        CancellationToken cancellationToken = default);

    Task<ElementNomenclatureDto> CreateEnfantAsync(
        CreateElementNomenclatureRequest request,
        CancellationToken cancellationToken = default);
}
