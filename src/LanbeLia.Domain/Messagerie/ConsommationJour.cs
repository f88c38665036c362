namespace LanbeLia.Domain.Messagerie;

/// <summary>
/// Envois déjà comptés pour le jour en cours : nombre de messages et volume en octets (corps et
/// pièces jointes en clair).
/// </summary>
public readonly record struct ConsommationJour(int MessagesEnvoyes, long OctetsEnvoyes);
