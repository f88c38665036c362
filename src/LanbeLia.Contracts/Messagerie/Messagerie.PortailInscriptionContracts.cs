namespace LanbeLia.Contracts.Messagerie;

/// <summary>
/// Résultat de l'activation de la messagerie : l'empreinte du compte et, le cas échéant,
/// la clé de secours à imprimer.
/// </summary>
public sealed class ActivationMessagerieDto
{
    public required string Empreinte { get; init; }
    /// <summary>
    /// Null when there is no backup key to print.
    /// </summary>
    public string? CleSecoursAImprimer { get; init; }
}

public sealed class InscriptionDto
{
    public required string UtilisateurId { get; init; }
    public required string NomAffiche { get; init; }

    /// <summary>Grade de l'intéressé, affiché avant son nom.</summary>
    public string? Grade { get; init; }
    public required string PosteCode { get; init; }
    /// <summary>
    /// This is the only property with a setter, so it can be changed after the object is built.
    /// </summary>
    public required string PosteIntitule { get; set; }
    public required string StructureSigle { get; init; }
    /// <summary>
    /// StructureId, PropositionId and PosteId are nullable, so an enrolment may refer to neither an
    /// approved structure nor a proposal.
    /// </summary>
    public Guid? StructureId { get; init; }
    public string? PropositionId { get; init; }
    public Guid? PosteId { get; init; }
    public required DateTime DateDemande { get; init; }
    public required bool EstActive { get; init; }
    public string? Empreinte { get; init; }

    /// <summary>
    /// Vrai quand le poste a déjà été approuvé dans le référentiel.
    /// La console masque l'action de création pour ces inscriptions : le poste existe,
    /// il ne reste à approuver que le compte.
    /// </summary>
    public required bool PosteConnu { get; init; }

    /// <summary>Vrai quand l'intéressé occupe un poste de chef de structure.</summary>
    public bool EstChefDeStructure { get; init; }

    /// <summary>
    /// Niveau d'administration actuellement visé, ou sollicité pour cette inscription.
    /// La garde d'autorité reste toujours appliquée côté serveur.
    /// </summary>
    public string NiveauAdministration { get; init; } = "Aucun";

    /// <summary>
    /// Only these two exact values count, compared case-sensitively. The default "Aucun", and any
    /// other string, gives false.
    /// </summary>
    public bool EstAdministrateur => NiveauAdministration is "AdminComptes" or "SuperAdmin";
}
