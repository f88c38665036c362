namespace LanbeLia.Contracts.Organigramme;

/// <summary>
/// Une proposition d'évolution de l'organigramme. Type créer / modifier / supprimer,
/// une structure ou un poste, jamais une structure et ses postes à la fois — le point
/// d'attention n°1 du référentiel.
/// </summary>
public sealed class PropositionOrganigrammeDto
{
    /// <summary>
    /// The identifier is a string, while the structure and post it refers to use Guid identifiers.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>"Creer", "Modifier", "Supprimer".</summary>
    public required string Type { get; init; }

    /// <summary>La structure visée, ou, pour une création de poste, la structure d'accueil.</summary>
    public required Guid StructureParentId { get; init; }

    /// <summary>Sigle de la structure visée, tel qu'il ressort de l'organigramme approuvé. Nul quand la proposition crée la structure elle-même.</summary>
    public string? StructureParentSigle { get; init; }

    /// <summary>
    /// Intitulé porté par la proposition (nouvelle structure, nouveau poste ou rectification).
    /// Pour une structure proposée avant approbation, c'est cet intitulé qui identifie la
    /// proposition.
    /// </summary>
    public required string Intitule { get; init; }

    /// <summary>Sigle de la structure proposée à la création.</summary>
    public string? Sigle { get; init; }

    /// <summary>Type de la structure à créer (Commission, Ministère, Banque ou Service secret).</summary>
    public string? TypeStructure { get; init; }

    /// <summary>Renseigné quand la proposition vise un poste ; nul quand elle vise une structure.</summary>
    public Guid? PosteId { get; init; }

    /// <summary>Qui a fait la proposition — porté par la proposition elle-même.</summary>
    public required string AuteurId { get; init; }

    /// <summary>Nom affiché de l'auteur pour le tableau des propositions à arbitrer.</summary>
    public string? AuteurNom { get; init; }

    /// <summary>En attente, Approuvee ou Rejetee.</summary>
    public required string Statut { get; init; }

    /// <summary>
    /// TraitePar and DateTraitement are nullable because a proposal still awaiting a decision has
    /// not been handled yet.
    /// </summary>
    public string? TraitePar { get; init; }
    /// <summary>
    /// DateDemande is not nullable, so if it is never set it reads as the DateTimeOffset default
    /// rather than null.
    /// </summary>
    public DateTimeOffset DateDemande { get; init; }
    public DateTimeOffset? DateTraitement { get; init; }
}

/// <summary>
/// The request has no author, status or post field. Those appear only on
/// PropositionOrganigrammeDto, once the proposal has been recorded.
/// </summary>
public sealed class SoumettrePropositionRequest
{
    /// <summary>Creer / Modifier / Supprimer.</summary>
    public required string Type { get; init; }
    /// <summary>Unité administrative devant recevoir la structure proposée.</summary>
    public required Guid StructureParentId { get; init; }
    /// <summary>
    /// Intitule is required for every type of proposal. Sigle and TypeStructure are optional, since
    /// the DTO describes them only for a structure being created.
    /// </summary>
    public required string Intitule { get; init; }
    public string? Sigle { get; init; }
    public string? TypeStructure { get; init; }

    /// <summary>
    /// Demande que la proposition soit validée dès sa soumission.
    /// </summary>
    public bool ValiderImmediatement { get; init; }
}


/// <summary>
/// Une structure telle qu'elle figure au référentiel approuvé — l'arbre des unités
/// sur lequel porte une proposition.
/// </summary>
public sealed class StructureReferentielDto
{
    /// <summary>
    /// Id is a Guid, like StructureParentId on a proposal, so a proposal can point to this node.
    /// </summary>
    public required Guid Id { get; init; }
    public required string Sigle { get; init; }
    public required string Libelle { get; init; }

    /// <summary>Commission, Ministere, Banque ou ServiceSecret.</summary>
    public required string Type { get; init; }

    /// <summary>Structure parente ; nul pour une racine.</summary>
    public Guid? ParentId { get; init; }
}

/// <summary>
/// PosteSuperieurId is the only optional field, so a request may be sent without a superior.
/// </summary>
public sealed class DemandeCompteRequest
{
    public required string Identifiant { get; init; }
    public required string MotDePasse { get; init; }
    public required string NomAffiche { get; init; }
    public required string Grade { get; init; }

    /// <summary>Unité administrative du poste demandé.</summary>
    public required Guid StructureId { get; init; }

    /// <summary>Intitulé du poste occupé ou à créer dans cette structure.</summary>
    public required string IntitulePoste { get; init; }

    /// <summary>
    /// Supérieur hiérarchique visé par la demande.
    /// </summary>
    public Guid? PosteSuperieurId { get; init; }
}
