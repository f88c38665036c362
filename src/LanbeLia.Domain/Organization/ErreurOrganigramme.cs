namespace LanbeLia.Domain.Organization;

/// <summary>
/// Erreur relevée sur un organigramme (conversion, validation, collision ou protection).
/// </summary>
/// <param name="NoeudId">Structure en cause ; nul quand l'erreur ne vise aucune structure précise.</param>
/// <param name="Message">Message destiné à l'utilisateur, nommant le sigle ou le code en cause.</param>
public sealed record ErreurOrganigramme(Guid? NoeudId, string Message);
