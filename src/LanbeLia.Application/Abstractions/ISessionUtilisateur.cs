using LanbeLia.Domain.Enums;

namespace LanbeLia.Application.Abstractions;

/// <summary>
/// Session locale en mémoire vive, ouverte par la sélection du compte
/// utilisateur. Pas de session distante : la base est locale.
/// </summary>
public interface ISessionUtilisateur
{
    /// <summary>
    /// The post id doubles as the default identifier, which is empty when no post is set.
    /// </summary>
    Guid? PosteId { get; }
    /// <summary>Identifiant du compte — null pour une session ouverte sans
    /// compte.</summary>
    Guid? CompteId { get; }
    /// <summary>
    /// Empty when no post is active, so callers compare with the empty string, not null.
    /// </summary>
    string Identifiant => PosteId?.ToString() ?? string.Empty;
    /// <summary>Niveau du compte : pilote l'accès à l'administration.</summary>
    NiveauAdministration Niveau { get; }
    /// <summary>Accréditations opérationnelles du compte (combinaison de
    /// drapeaux).</summary>
    Accreditations Accreditations { get; }
    /// <summary>
    /// Members other than these read as meaningful only after Ouvrir and before Fermer.
    /// </summary>
    bool EstOuverte { get; }
    /// <summary>
    /// Relies on the enum order: higher levels compare greater, so SuperAdmin is also counted as
    /// administrator.
    /// </summary>
    public bool EstSuperAdmin => Niveau == NiveauAdministration.SuperAdmin;
    /// <summary>
    /// Adding a level between existing values changes who passes this comparison.
    /// </summary>
    public bool EstAdministrateur => Niveau >= NiveauAdministration.AdminComptes;
    /// <summary>Vrai si le compte détient l'accréditation opérationnelle
    /// demandée. N'influence pas les fonctions d'administration, réservées
    /// au niveau d'administration.</summary>
    public bool AAcces(Accreditations module) => (Accreditations & module) == module;
    /// <summary>
    /// Set by DefinirDetails after opening; until then it depends on the implementation.
    /// </summary>
    string NomAffiche { get; }
    string Grade { get; }
    Guid? StructureId { get; }
    bool ModeConnecte { get; }

    /// <summary>Ouvre une session (compte utilisateur, niveau et accréditations
    /// du compte).</summary>
    void Ouvrir(
        Guid posteId,
        Guid? compteId = null,
        string? identifiant = null,
        NiveauAdministration niveau = NiveauAdministration.Aucun,
        Accreditations accreditations = Accreditations.Aucune);

    /// <summary>Complète les détails d'affichage de la session ouverte.</summary>
    void DefinirDetails(string nomAffiche, string grade, Guid? structureId);

    /// <summary>Active ou désactive le mode connecté de la session.</summary>
    void DefinirModeConnecte(bool connecte);

    /// <summary>
    /// Closing ends the in-memory session only; nothing is persisted.
    /// </summary>
    void Fermer();
}
