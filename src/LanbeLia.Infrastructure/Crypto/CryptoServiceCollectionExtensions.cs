/*
 * Registers the messaging cryptography services as singletons, each only when its interface has no
 * registration yet, so an earlier registration by the caller takes precedence.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using LanbeLia.Application.Messagerie.Crypto;

namespace LanbeLia.Infrastructure.Crypto;

public static class CryptoServiceCollectionExtensions
{
    /// <summary>
    /// Enregistre les services cryptographiques de la messagerie.
    /// </summary>
    public static IServiceCollection AddCryptoMessagerie(this IServiceCollection services)
    {
        services.TryAddSingleton<ICryptoMessagerie, CryptoMessagerie>();
        services.TryAddSingleton<IChiffrementPiecesJointes, ChiffrementPiecesJointes>();
        services.TryAddSingleton<ICoffreCles>(_ => new CoffreCles());
        // Registered on every platform, but Proteger and Deproteger throw
        // PlatformNotSupportedException outside Windows.
        services.TryAddSingleton<IProtectionLocale, ProtectionLocaleDpapi>();
        return services;
    }
}
