using System.Runtime.CompilerServices;
using Velopack;

namespace LanbeLia.Desktop.Modules.MiseAJour;

/// <summary>
/// Initialisation Velopack précoce. Module initializer pour garantir l'exécution au démarrage réel.
/// </summary>
internal static class DemarrageVelopack
{
    /// <summary>
    /// A module initializer runs before any other code in the assembly, which lets Velopack handle
    /// its install and update hooks before the WPF application starts.
    /// </summary>
    [ModuleInitializer]
    internal static void Initialiser() => VelopackApp.Build().Run();
}
