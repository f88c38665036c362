/*
 * Reads and updates the local settings: active structure, active job post, planning year, place
 * and reference prefix. Stored ids are resolved into entities for the returned DTO. UpdateAsync
 * checks the requested structure and post before loading or saving anything, so a rejected request
 * leaves the settings untouched. The user session is tied to the active post: a minimal
 * directory-level session is opened for an active post. OuvrirSessionPosteActifAsync also closes
 * the session when the post is missing or inactive.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Mapping;
using LanbeLia.Contracts.Organization;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;

namespace LanbeLia.Application.Services;

public sealed class ParametresLocauxService : IParametresLocauxService
{
    private readonly IParametresLocauxRepository _parametres;
    private readonly IStructureOrganisationnelleRepository _structures;
    private readonly IPosteEmploiRepository _postes;
    private readonly ISessionUtilisateur _session;
    public ParametresLocauxService(IParametresLocauxRepository parametres, IStructureOrganisationnelleRepository structures, IPosteEmploiRepository postes, ISessionUtilisateur session)
    { _parametres = parametres; _structures = structures; _postes = postes; _session = session; }
    public async Task<ParametresLocauxDto> GetAsync(CancellationToken cancellationToken = default)
    {
        var p = await _parametres.GetAsync(cancellationToken);
        // A missing active structure is an error, but a missing or null active post just yields a
        // null post in the DTO.
        var structure = await _structures.GetByIdAsync(p.StructureActiveId, cancellationToken) ?? throw new DomainException("Structure active introuvable.");
        PosteEmploi? poste = await ChargerPosteAsync(p.PosteActifId, cancellationToken);
        return OrganizationMapper.ToDto(p, structure, poste);
    }
    public async Task<ParametresLocauxDto> UpdateAsync(UpdateParametresLocauxRequest request, CancellationToken cancellationToken = default)
    {
        var structure = await _structures.GetByIdAsync(request.StructureActiveId, cancellationToken) ?? throw new DomainException("Structure active introuvable.");
        // Only active structures may become the active structure.
        if (!structure.EstActive) throw new DomainException("Impossible d'activer une structure inactive.");
        var nouveauPoste = await ValiderPosteAsync(request.PosteActifId, cancellationToken);
        var p = await _parametres.GetAsync(cancellationToken);
        p.StructureActiveId = structure.Id;
        // Each optional field is written only when supplied; null leaves the stored value as it
        // is. Place and prefix are trimmed.
        if (request.AnneePlanification is { } annee) p.AnneePlanification = annee;
        if (request.Lieu is not null) p.Lieu = request.Lieu.Trim();
        if (request.PrefixeReference is not null) p.PrefixeReference = request.PrefixeReference.Trim();
        // A request without a post id keeps the previous active post, so this method never clears
        // it.
        if (nouveauPoste is not null) p.PosteActifId = nouveauPoste.Id;
        await _parametres.SaveAsync(p, cancellationToken);
        // The post is reloaded after saving, so it is either the new one or the previous one. A
        // previous post that has since become inactive or been deleted opens no session.
        PosteEmploi? poste = await ChargerPosteAsync(p.PosteActifId, cancellationToken);
        // Lors d'un premier choix du poste local, ouvre une session minimale sur un poste actif. Une session déjà ouverte n'est jamais écrasée.
        if (poste is { EstActif: true } && !_session.EstOuverte) _session.Ouvrir(poste.Id, null, null, NiveauAdministration.Aucun, Accreditations.Annuaire);
        return OrganizationMapper.ToDto(p, structure, poste);
    }
    public async Task OuvrirSessionPosteActifAsync(CancellationToken cancellationToken = default)
    {
        var p = await _parametres.GetAsync(cancellationToken);
        var poste = await ChargerPosteAsync(p.PosteActifId, cancellationToken);
        // Unlike UpdateAsync, this opens the session even if one is already open. Any other
        // outcome closes it.
        if (poste is { EstActif: true }) _session.Ouvrir(poste.Id, null, null, NiveauAdministration.Aucun, Accreditations.Annuaire);
        else _session.Fermer();
    }
    private async Task<PosteEmploi?> ValiderPosteAsync(Guid? posteId, CancellationToken cancellationToken)
    {
        // A null id means no change is requested, so null is returned without any lookup.
        if (posteId is not { } id) return null;
        var poste = await ChargerPosteAsync(id, cancellationToken) ?? throw new DomainException("Poste d'emploi introuvable.");
        if (!poste.EstActif) throw new DomainException("Impossible de choisir un poste d'emploi inactif.");
        return poste;
    }
    private async Task<PosteEmploi?> ChargerPosteAsync(Guid? posteId, CancellationToken cancellationToken)
        => posteId is { } id ? await _postes.GetByIdAsync(id, cancellationToken) : null;
}
