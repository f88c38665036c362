/*
 * Produces the organigram document in four ways: exporting it from the stored structures and job
 * posts, loading it from the file store, validating it and saving it. It can also recompute node
 * positions from the document alone. Export and layout both turn nodes into NoeudDisposition
 * values for OrganigrammeLayout.Calculer and copy the resulting X/Y back. Saving and validation
 * both go through OrganigrammeMapper.VersDomaine and OrganigrammeValidation.Valider. The injected
 * TimeProvider stamps MisAJourLe on export and on save.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Mapping;
using LanbeLia.Contracts.Organigramme;
using LanbeLia.Domain.Organization;

namespace LanbeLia.Application.Services;

public sealed class OrganigrammeService : IOrganigrammeService
{
    private readonly IOrganigrammeFichierStore _fichier;
    private readonly IStructureOrganisationnelleRepository _structures;
    private readonly IPosteEmploiRepository _postes;
    private readonly TimeProvider _horloge;
    public OrganigrammeService(IOrganigrammeFichierStore fichier, IStructureOrganisationnelleRepository structures, IPosteEmploiRepository postes, TimeProvider horloge)
    {
        _fichier = fichier; _structures = structures; _postes = postes; _horloge = horloge;
    }
    public string CheminParDefaut => _fichier.CheminParDefaut;
    public async Task<OrganigrammeFichierDto> ExporterDepuisBaseAsync(CancellationToken cancellationToken = default)
    {
        var structures = await _structures.ListAsync(cancellationToken);
        var postes = await _postes.ListAsync(cancellationToken);
        // Export passes no folded-node set and 0 as the last value. CalculerDisposition instead
        // derives that value from each node's poste count.
        var positions = OrganigrammeLayout.Calculer(structures.Select(s => new NoeudDisposition(s.Id, s.ParentId, s.OrdreAffichage, s.Sigle, s.Rattachement == Domain.Enums.Rattachement.Appui, s.Cote == Domain.Enums.CoteAppui.Gauche, s.EmpilementVerticalFeuilles, 0d)).ToList(), null, null);
        return OrganigrammeMapper.DepuisBase(structures, postes, positions) with { MisAJourLe = _horloge.GetUtcNow() };
    }
    public async Task<OrganigrammeFichierDto> ChargerAsync(string? chemin, CancellationToken cancellationToken = default) => OrganigrammeMapper.Normaliser(await _fichier.ChargerAsync(chemin, cancellationToken));
    public Task EnregistrerAsync(string? chemin, OrganigrammeFichierDto document, CancellationToken cancellationToken = default)
    {
        // Mapping errors are discarded here. Only the domain nodes are used, so their levels can
        // be recomputed before writing.
        var (noeuds, _) = OrganigrammeMapper.VersDomaine(document);
        var niveaux = OrganigrammeValidation.Valider(noeuds).Niveaux;
        var aEnregistrer = document with
        {
            Version = OrganigrammeFichierDto.VersionCourante,
            MisAJourLe = _horloge.GetUtcNow(),
            Noeuds = document.Noeuds.Select(n => n with { Niveau = niveaux.GetValueOrDefault(n.Id, n.Niveau) }).ToList()
        };
        return _fichier.EnregistrerAsync(chemin, aEnregistrer, cancellationToken);
    }
    public IReadOnlyList<ErreurOrganigrammeDto> Valider(OrganigrammeFichierDto document)
    {
        var (noeuds, erreurs) = OrganigrammeMapper.VersDomaine(document);
        var validation = OrganigrammeValidation.Valider(noeuds);
        // Mapping errors come first in the result, followed by validation errors. Both are
        // converted to DTOs.
        return erreurs.Concat(validation.Erreurs).Select(OrganigrammeMapper.ToDto).ToList();
    }
    public OrganigrammeFichierDto CalculerDisposition(OrganigrammeFichierDto document)
    {
        var replies = document.Noeuds.Where(n => n.EstReplie).Select(n => n.Id).ToHashSet();
        // A Rattachement equal to "Appui" in any letter case counts as support. Any Cote other
        // than "Droite", null included, counts as left. The last value is 84 plus 14 per poste, so
        // a node with 3 postes gives 84 + 42 = 126.
        var nodes = document.Noeuds.Select(n => new NoeudDisposition(n.Id, n.ParentId, n.Ordre, n.Sigle, string.Equals(n.Rattachement, "Appui", StringComparison.OrdinalIgnoreCase), !string.Equals(n.Cote, "Droite", StringComparison.OrdinalIgnoreCase), n.EmpilementVerticalFeuilles, 84 + Math.Max(0, n.Postes.Count) * 14)).ToList();
        var positions = OrganigrammeLayout.Calculer(nodes, replies, null);
        // Nodes that received no position keep their current X and Y unchanged.
        return document with { Noeuds = document.Noeuds.Select(n => positions.TryGetValue(n.Id, out var p) ? n with { X = p.X, Y = p.Y } : n).ToList() };
    }
}
