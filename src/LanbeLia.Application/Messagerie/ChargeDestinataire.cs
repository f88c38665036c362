namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Destinataire de charge (utilisateur + poste + copie).
/// </summary>
public sealed record ChargeDestinataire(string UtilisateurId, string Nom, string PosteCode, bool EstCopie);
