/*
 * Maps a job post to its contract DTO.
 */
using LanbeLia.Contracts.Organization;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Application.Mapping;

public static class PosteMapper
{
    /// <summary>
    /// The structure's sigle comes from the caller because the post holds only StructureId; stored
    /// attributions pass through AttributionsCodec.Lire before they reach the DTO.
    /// </summary>
    public static PosteEmploiDto ToDto(PosteEmploi p, string structureSigle) => new()
    {
        Id = p.Id,
        Code = p.Code,
        Intitule = p.Intitule,
        StructureId = p.StructureId,
        StructureSigle = structureSigle,
        PerimetreLectureStructureId = p.PerimetreLectureStructureId,
        EstChefStructure = p.EstChefStructure,
        Attributions = AttributionsCodec.Lire(p.Attributions),
        EstActif = p.EstActif
    };
}
