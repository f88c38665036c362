using LanbeLia.Domain;

namespace LanbeLia.Application.Services;

/// <summary>
/// Parametres de l'etape de securite (chiffrement) : nombre d'iterations PBKDF2
/// utilise pour deriver la cle a partir du mot de passe.
/// </summary>
public sealed record OptionsSecurite(int IterationsPbkdf2 = 600_000);
