namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Organigramme partagé tel que publié sur le relais : numéro de version et document compressé.
/// </summary>
public sealed record OrganigrammePublie(long Version, byte[] Contenu);
