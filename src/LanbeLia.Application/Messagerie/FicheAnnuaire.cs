using LanbeLia.Application.Messagerie.Crypto;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Fiche publiée d'un utilisateur dans l'annuaire distant : identité, poste, clés publiques
/// (null tant que la messagerie n'est pas activée), niveau d'administration (nom du membre
/// <c>NiveauAdministration</c>) et accréditations (valeur des drapeaux).
/// </summary>
public sealed record FicheAnnuaire(
    string UtilisateurId,
    Guid? CompteId,
    string NomAffiche,
    string? Grade,
    Guid PosteId,
    bool EstActif,
    ClesPubliques? Cles,
    DateTimeOffset MajLe,
    string NiveauAdministration,
    int Accreditations);
