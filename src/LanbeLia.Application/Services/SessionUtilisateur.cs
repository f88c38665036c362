/*
 * Holds the state of the one user signed in on this workstation. Every read and write is taken
 * under a single lock, so a reader never sees a half-opened or half-closed session. Ouvrir sets
 * identity and rights and clears the display details, which DefinirDetails fills in afterwards.
 * DefinirModeConnecte is set separately, and Fermer resets everything.
 */
using LanbeLia.Application.Abstractions;
using LanbeLia.Domain.Enums;

namespace LanbeLia.Application.Services;

/// <summary>
/// Session courante du poste : un seul utilisateur connecté à la fois.
/// </summary>
public sealed class SessionUtilisateur : ISessionUtilisateur
{
    private readonly object _verrou = new();
    private Guid? _posteId;
    private Guid? _compteId;
    private string? _identifiant;
    private NiveauAdministration _niveau;
    private Accreditations _accreditations;
    private string? _nomAffiche;
    private string? _grade;
    private Guid? _structureId;
    private bool _modeConnecte;

    /// <summary>
    /// Renseigne le nom affiché, le grade et la structure de la session courante.
    /// </summary>
    public void DefinirDetails(string? nomAffiche, string? grade, Guid? structureId)
    {
        lock (_verrou)
        {
            // Blank values are stored as null, so callers only need to test for null.
            _nomAffiche = string.IsNullOrWhiteSpace(nomAffiche) ? null : nomAffiche;
            _grade = string.IsNullOrWhiteSpace(grade) ? null : grade;
            _structureId = structureId;
        }
    }

    /// <summary>
    /// Marque la session courante comme étant ouverte en mode connecté.
    /// </summary>
    public void DefinirModeConnecte(bool connecte)
    {
        lock (_verrou) { _modeConnecte = connecte; }
    }

    public Guid? PosteId { get { lock (_verrou) { return _posteId; } } }
    public Guid? CompteId { get { lock (_verrou) { return _compteId; } } }
    public string? Identifiant { get { lock (_verrou) { return _identifiant; } } }
    public NiveauAdministration Niveau { get { lock (_verrou) { return _niveau; } } }
    public Accreditations Accreditations { get { lock (_verrou) { return _accreditations; } } }
    public string? NomAffiche { get { lock (_verrou) { return _nomAffiche; } } }
    public string? Grade { get { lock (_verrou) { return _grade; } } }
    public Guid? StructureId { get { lock (_verrou) { return _structureId; } } }
    public bool ModeConnecte { get { lock (_verrou) { return _modeConnecte; } } }
    /// <summary>
    /// The session counts as open exactly when a workstation id is set.
    /// </summary>
    public bool EstOuverte { get { lock (_verrou) { return _posteId is not null; } } }

    public void Ouvrir(Guid posteId, Guid? compteId = null, string? identifiant = null,
        NiveauAdministration niveau = NiveauAdministration.Aucun,
        Accreditations accreditations = Accreditations.Aucune)
    {
        lock (_verrou)
        {
            _posteId = posteId;
            _compteId = compteId;
            _identifiant = identifiant;
            _niveau = niveau;
            // A super-administrator always receives every accreditation, whatever was passed in.
            _accreditations = niveau == NiveauAdministration.SuperAdmin
                ? Accreditations.Toutes
                : accreditations;
            // Details from a previous user are cleared here; the connected mode is left unchanged,
            // and only Fermer resets it.
            _nomAffiche = null;
            _grade = null;
            _structureId = null;
        }
    }

    public void Fermer()
    {
        lock (_verrou)
        {
            // Restores the initial state, including the connected flag, so EstOuverte becomes
            // false.
            _posteId = null;
            _compteId = null;
            _identifiant = null;
            _niveau = NiveauAdministration.Aucun;
            _accreditations = Accreditations.Aucune;
            _nomAffiche = null;
            _grade = null;
            _structureId = null;
            _modeConnecte = false;
        }
    }
}
