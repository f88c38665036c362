/*
 * Exposes the current mail user id, which may be null, and the derivation context string.
 */
namespace LanbeLia.Application.Messagerie;

public interface IIdentiteMessagerie
{
    string? UtilisateurIdCourant { get; }

    string ContexteDerivation { get; }
}
