/*
 * Holds a user account tied to one PosteEmploi: login identifier, display name, grade, password
 * hash, administration level, accreditations, active flag and sign-in failure state.
 */
using LanbeLia.Domain.Enums;

namespace LanbeLia.Domain.Models;

public sealed class CompteUtilisateur
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid PosteEmploiId { get; set; }
    public string Identifiant { get; set; } = string.Empty;
    public string NomAffiche { get; set; } = string.Empty;
    public string Grade { get; set; } = string.Empty;
    public string HashMotDePasse { get; set; } = string.Empty;
    public NiveauAdministration NiveauAdministration { get; set; }
    /// <summary>
    /// A new account starts with the Planification accreditation unless another value is assigned.
    /// </summary>
    public Accreditations Accreditations { get; set; } = Accreditations.Planification;
    public bool EstActif { get; set; } = true;
    public int EchecsConsecutifs { get; set; }
    public DateTime? VerrouilleJusqua { get; set; }
    public bool DoitChangerMotDePasse { get; set; }
    public DateTime? DerniereConnexion { get; set; }
    /// <summary>
    /// Stamped with the UTC clock when the instance is constructed.
    /// </summary>
    public DateTime DateCreation { get; set; } = DateTime.UtcNow;

    public PosteEmploi? PosteEmploi { get; set; }
}
