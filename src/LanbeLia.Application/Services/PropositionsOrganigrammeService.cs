/*
 * Builds organisation-chart proposals and sends them to the remote store. It lets administrators
 * list, validate or reject them, and lets the super-administrator publish the active local
 * structures as a public reference. Every remote read and write goes through _distant. _session
 * supplies the role checks and the display name, while _identite or the session account supplies
 * the author id. Superposer works in memory on a copy of the node list and returns a new document,
 * so the caller fetches validated proposals first and passes them in.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Messagerie;
using LanbeLia.Contracts.Organigramme;
using LanbeLia.Domain.Exceptions;

namespace LanbeLia.Application.Services;

/// <summary>
/// Service des propositions d'organigramme. Soumission côté utilisateur,
/// gestion réservée aux administrateurs (validation ou rejet), et
/// superposition des propositions validées au fichier de structure.
/// </summary>
public sealed class PropositionsOrganigrammeService : IPropositionsOrganigrammeService
{
    private readonly IPropositionsOrganigrammeDistant _distant;
    private readonly ISessionUtilisateur _session;
    private readonly IIdentiteMessagerie _identite;
    private readonly IStructureOrganisationnelleRepository _structures;
    private readonly TimeProvider _horloge;

    public PropositionsOrganigrammeService(
        IPropositionsOrganigrammeDistant distant,
        ISessionUtilisateur session,
        IIdentiteMessagerie identite,
        IStructureOrganisationnelleRepository structures,
        TimeProvider horloge)
    {
        _distant = distant;
        _session = session;
        _identite = identite;
        _structures = structures;
        _horloge = horloge;
    }

    /// <summary>
    /// Evaluated on every access: the messaging user id wins, otherwise the session account id as
    /// 32 hex digits without hyphens, otherwise a DomainException stops the operation.
    /// </summary>
    private string AuteurId =>
        _identite.UtilisateurIdCourant ?? _session.CompteId?.ToString("N")
            ?? throw new DomainException("Connectez-vous en ligne pour soumettre une proposition.");

    // ---- Soumission (tout utilisateur en ligne) -----------------------

    public async Task<PropositionOrganigrammeDto> SoumettreAsync(
        SoumettrePropositionRequest request, CancellationToken cancellationToken = default)
    {
        // The length limit applies to the trimmed text, so "  abc  " passes as "abc"; null, empty
        // or blank titles are refused.
        if (string.IsNullOrWhiteSpace(request.Intitule) || request.Intitule.Trim().Length > 120)
            throw new DomainException("L'intitulé est obligatoire (120 caractères maximum).");
        if (request.Type is not ("Poste" or "SousStructure"))
            throw new DomainException("Type de proposition inconnu (Poste ou SousStructure).");

        string type = request.Type;
        // Immediate validation is honoured only for an administrator session; a non-admin asking
        // for it still gets "EnAttente".
        string statut = request.ValiderImmediatement && _session.EstAdministrateur
            ? "Validee" : "EnAttente";
        // Read once so AuteurId and TraitePar carry the same value for a self-validated proposal.
        string auteur = AuteurId;
        // Only Poste proposals get a PosteId, which Superposer later reuses as the post's id; the
        // sigle is stored upper-cased, or null when blank. The clock is read twice, so
        // DateTraitement can trail DateDemande slightly.
        PropositionOrganigrammeDto proposition = new()
        {
            Id = Guid.NewGuid().ToString("N"),
            Type = type,
            StructureParentId = request.StructureParentId,
            Intitule = request.Intitule.Trim(),
            Sigle = string.IsNullOrWhiteSpace(request.Sigle) ? null : request.Sigle.Trim().ToUpperInvariant(),
            TypeStructure = request.TypeStructure,
            PosteId = type == "Poste" ? Guid.NewGuid() : null,
            AuteurId = auteur,
            AuteurNom = _session.NomAffiche,
            Statut = statut,
            DateDemande = _horloge.GetUtcNow(),
            TraitePar = statut == "Validee" ? auteur : null,
            DateTraitement = statut == "Validee" ? _horloge.GetUtcNow() : null
        };

        // The DTO is returned as built here once the remote call completes without throwing.
        await _distant.SoumettrePropositionAsync(proposition, cancellationToken);
        return proposition;
    }

    // ---- Administration -----------------------------------------------

    public Task<IReadOnlyList<PropositionOrganigrammeDto>> ListerEnAttenteAsync(
        CancellationToken cancellationToken = default)
    {
        ExigerAdmin();
        return _distant.ListerPropositionsAsync("EnAttente", cancellationToken);
    }

    /// <summary>
    /// Unlike the pending list, no administrator check is made here.
    /// </summary>
    public Task<IReadOnlyList<PropositionOrganigrammeDto>> ListerValideesAsync(
        CancellationToken cancellationToken = default) =>
        _distant.ListerPropositionsAsync("Validee", cancellationToken);

    public async Task ValiderAsync(string id, string? intituleAjuste = null,
        CancellationToken cancellationToken = default)
    {
        // The role check runs before AuteurId is read, so a non-admin gets the administrator error
        // rather than the sign-in error.
        ExigerAdmin();
        await _distant.MettreAJourPropositionAsync(id, "Validee", intituleAjuste, AuteurId, cancellationToken);
    }

    public async Task RejeterAsync(string id, CancellationToken cancellationToken = default)
    {
        ExigerAdmin();
        await _distant.MettreAJourPropositionAsync(id, "Rejetee", null, AuteurId, cancellationToken);
    }

    // ---- Référentiel des structures publiques -------------------------

    public Task<IReadOnlyList<StructureReferentielDto>> ListerStructuresPubliquesAsync(
        CancellationToken cancellationToken = default) =>
        _distant.LireStructuresAsync(cancellationToken);

    public async Task PublierReferentielStructuresAsync(CancellationToken cancellationToken = default)
    {
        if (!_session.EstSuperAdmin)
            throw new DomainException("Seul le super-administrateur publie le référentiel des structures.");
        // Only active structures are published, each reduced to id, sigle, label, parent and the
        // type name as text.
        List<StructureReferentielDto> structures = (await _structures.ListAsync(cancellationToken))
            .Where(s => s.EstActive)
            .Select(s => new StructureReferentielDto
            {
                Id = s.Id, Sigle = s.Sigle, Libelle = s.Libelle,
                Type = s.TypeStructure.ToString(), ParentId = s.ParentId
            })
            .ToList();
        await _distant.PublierStructuresAsync(structures, cancellationToken);
    }

    // ---- Superposition ------------------------------------------------

    /// <summary>
    /// Intègre les propositions validées au fichier de structure : les
    /// nouveaux postes rejoignent la liste de leur structure, les nouvelles
    /// sous-structures deviennent des noeuds enfants.
    /// </summary>
    public OrganigrammeFichierDto Superposer(OrganigrammeFichierDto document,
        IReadOnlyList<PropositionOrganigrammeDto> validees)
    {
        // Works on a copy so the input document's list is not modified; the dictionary mirrors the
        // list and throws if two nodes share an Id.
        List<NoeudFichierDto> noeuds = document.Noeuds.ToList();
        Dictionary<Guid, NoeudFichierDto> parId = noeuds.ToDictionary(n => n.Id);

        foreach (PropositionOrganigrammeDto p in validees.Where(v => v.Statut == "Validee"))
        {
            // A parent must exist in the file or have been added by an earlier proposal in this
            // loop, so a post can land in a sub-structure created just before it in the list.
            if (!parId.ContainsKey(p.StructureParentId)) continue;
            if (p.Type == "Poste" && p.PosteId is Guid posteId)
            {
                NoeudFichierDto parent = parId[p.StructureParentId];
                // Skipping a PosteId that is already present means repeated overlays add each post
                // once.
                if (parent.Postes.Any(x => x.Id == posteId)) continue;
                List<PosteFichierDto> postes = parent.Postes.ToList();
                // postes.Count is read before Add, so a parent with sigle DIR and three posts gets
                // code DIR-PROP4.
                postes.Add(new PosteFichierDto
                {
                    Id = posteId, Code = $"{parent.Sigle}-PROP{postes.Count + 1}",
                    Intitule = p.Intitule, EstChefStructure = false, EstActif = true
                });
                // Nodes are replaced by with copies, so the list entry and the dictionary entry
                // must both be updated to stay in step.
                NoeudFichierDto modifie = parent with { Postes = postes };
                int index = noeuds.FindIndex(n => n.Id == parent.Id);
                noeuds[index] = modifie;
                parId[parent.Id] = modifie;
            }
            else if (p.Type == "SousStructure" && !string.IsNullOrWhiteSpace(p.Sigle))
            {
                // Derived from the proposal Id, so the same proposal always maps to the same node
                // Id and a second overlay skips it.
                Guid idNouveau = CreateGuidFromString(p.Id);
                if (parId.ContainsKey(idNouveau)) continue;
                // A sigle already used by any node, compared without regard to case, also blocks
                // the new node.
                if (noeuds.Any(n => n.Sigle.Equals(p.Sigle, StringComparison.OrdinalIgnoreCase))) continue;
                // Each new sub-structure gets Ordre 99 and defaults its type to Bureau. It starts
                // with one chief post coded from its sigle, so sigle CSI gives CSI-CHEF.
                NoeudFichierDto nouveau = new()
                {
                    Id = idNouveau,
                    Sigle = p.Sigle!, Libelle = p.Intitule, Type = p.TypeStructure ?? "Bureau",
                    ParentId = p.StructureParentId, Ordre = 99, EstActif = true,
                    Postes =
                    [
                        new PosteFichierDto
                        {
                            Id = Guid.NewGuid(), Code = p.Sigle + "-CHEF",
                            Intitule = "Chef de " + p.Intitule, EstChefStructure = true
                        }
                    ]
                };
                noeuds.Add(nouveau);
                parId[idNouveau] = nouveau;
            }
        }

        return document with { Noeuds = noeuds };
    }

    private void ExigerAdmin()
    {
        if (!_session.EstAdministrateur)
            throw new DomainException("Réservé aux administrateurs.");
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of the text to 16 bytes, exactly the Guid byte length, so equal
    /// inputs yield equal Guids.
    /// </summary>
    private static Guid CreateGuidFromString(string value)
    {
        // Utilisation de l'algorithme MD5 pour garantir la constance des IDs
        // générés à partir de l'identifiant de la proposition.
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value);
        byte[] hash = System.Security.Cryptography.MD5.HashData(bytes);
        return new Guid(hash);
    }
}
