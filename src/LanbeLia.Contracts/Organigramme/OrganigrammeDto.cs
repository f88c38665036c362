namespace LanbeLia.Contracts.Organigramme;

/// <summary>
/// Contrat de transfert partagé entre le serveur et le client pour l'organigramme.
/// Le fichier JSON est la source de vérité de la structure.
/// </summary>
public sealed record OrganigrammeFichierDto
{
    /// <summary>Version courante du schéma (permet la migration future).</summary>
    public const int VersionCourante = 1;

    /// <summary>
    /// A file that omits the version reads as the current schema version.
    /// </summary>
    public int Version { get; init; } = VersionCourante;
    public string Titre { get; init; } = "Organigramme";
    /// <summary>
    /// An instance built without this value is stamped with the UTC time of its construction, not
    /// the time of the last edit.
    /// </summary>
    public DateTimeOffset MisAJourLe { get; init; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// Nodes are stored flat, with no nested children, so the hierarchy exists only through each
    /// node's ParentId.
    /// </summary>
    public IReadOnlyList<NoeudFichierDto> Noeuds { get; init; } = [];
}

/// <summary>Structure (direction, service, poste, unité...).</summary>
public sealed record NoeudFichierDto
{
    /// <summary>
    /// Required members make System.Text.Json reject a node whose JSON lacks Id, Sigle, Libelle or
    /// Type.
    /// </summary>
    public required Guid Id { get; init; }
    public required string Sigle { get; init; }
    public required string Libelle { get; init; }
    /// <summary>
    /// Free text here, so no set of allowed types is enforced by the contract itself.
    /// </summary>
    public required string Type { get; init; }
    public Guid? ParentId { get; init; }
    public int Ordre { get; init; }

    /// <summary>Position libre sur le SVG (coordonnées en unités de la viewbox), conservée dans le JSON.</summary>
    public double X { get; init; }
    /// <summary>
    /// Uses the same viewbox units as X.
    /// </summary>
    public double Y { get; init; }

    /// <summary>Désactivée = non supprimée : visible mais inactive.</summary>
    public bool EstActif { get; init; } = true;

    /// <summary>
    /// Niveau hiérarchique saisi par les responsables (0 = le plus haut plan, plus il augmente plus on descend).
    /// Pas un rang calculé : chaque poste peut être positionné manuellement.
    /// </summary>
    public int Niveau { get; init; }

    /// <summary>
    /// Mode de rattachement hiérarchique : "Subordonne" (sous l'arête, donc AVANT
    /// ses enfants si on en ajoute) ou "Rattache" (en délégué : sur le supérieur, donc APRÈS).
    /// Valeurs : "Subordonne" | "Rattache". Par défaut : Subordonné.
    /// </summary>
    public string Rattachement { get; init; } = "Subordonne";

    /// <summary>
    /// Position de la case SUR le haut de l'arête de son parent :
    /// "Gauche" | "Centre" | "Droite". Sans but sur la racine (racine toujours centrée).
    /// </summary>
    public string Cote { get; init; } = "Gauche";

    /// <summary>
    /// Empilement vertical des feuilles : en POSTE, case aplatie et empilement bord
    /// à bord ; en CBT, empilement de cases pleine hauteur. Propriété du SEUL parent. Par défaut activé.
    /// </summary>
    public bool EmpilementVerticalFeuilles { get; init; } = true;

    /// <summary>
    /// Réduction visuelle d'une sous-structure (feuilles non rattachées) : un point
    /// vert indique que des feuilles sont cachées.
    /// </summary>
    public bool EstReplie { get; init; }

    /// <summary>Postes occupés sur ce nœud (alimente les cases-postes du CBT).</summary>
    public IReadOnlyList<PosteFichierDto> Postes { get; init; } = [];
}

/// <summary>Poste de travail (nominatif).</summary>
public sealed record PosteFichierDto
{
    /// <summary>Identifiant technique, sert à tracer les modifications d'affectation.</summary>
    public required Guid Id { get; init; }
    public required string Code { get; init; }
    public required string Intitule { get; init; }
    public bool EstChefStructure { get; init; }
    /// <summary>
    /// A poste whose JSON omits this flag is read as active.
    /// </summary>
    public bool EstActif { get; init; } = true;

    /// <summary>Fonctions rattachées pour le filtrage par Attribution.</summary>
    public IReadOnlyList<string> Attributions { get; init; } = [];

    /// <summary>
    /// Portée de lecture : Guid vers un nœud de la structure qui définit le périmètre
    /// de lecture du responsable.
    /// </summary>
    public Guid? PerimetreLectureNoeudId { get; init; }
}

/// <summary>Erreurs de validation du contrat tel qu'envoyé au navigateur.</summary>
public sealed record ErreurOrganigrammeDto(Guid? NoeudId, string Message);
