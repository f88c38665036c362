namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Le service distant refuse l'accès : aucun compte connecté, session en ligne absente,
/// expirée ou révoquée.
/// </summary>
public sealed class AccesDistantRefuseException(string message) : Exception(message);
