/*
 * Returns job posts as DTOs, each labelled with the sigle of its structure. "?" is used when that
 * structure cannot be found.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Mapping;
using LanbeLia.Contracts.Organization;

namespace LanbeLia.Application.Services;

public sealed class PosteEmploiService : IPosteEmploiService
{
    private readonly IPosteEmploiRepository _postes; private readonly IStructureOrganisationnelleRepository _structures;
    public PosteEmploiService(IPosteEmploiRepository postes, IStructureOrganisationnelleRepository structures) { _postes = postes; _structures = structures; }
    public async Task<IReadOnlyList<PosteEmploiDto>> ListAsync(CancellationToken cancellationToken = default)
    {
        var postes = await _postes.ListAsync(cancellationToken);
        // All structures are loaded once and indexed by id, so each post's sigle is a dictionary
        // lookup. ToDictionary throws if two structures share an id.
        var sigles = (await _structures.ListAsync(cancellationToken)).ToDictionary(x => x.Id, x => x.Sigle);
        return postes.Select(p => PosteMapper.ToDto(p, sigles.GetValueOrDefault(p.StructureId, "?"))).ToList();
    }
    public async Task<PosteEmploiDto?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var poste = await _postes.GetByIdAsync(id, cancellationToken);
        // An unknown post id gives null rather than an error.
        if (poste is null) return null;
        var structure = await _structures.GetByIdAsync(poste.StructureId, cancellationToken);
        return PosteMapper.ToDto(poste, structure?.Sigle ?? "?");
    }
}
