namespace LanbeLia.Infrastructure.Data;

/// <summary>
/// Résolution de l'emplacement du fichier SQLite de la station.
/// </summary>
public static class LocalDatabasePath
{
    /// <summary>Dossier applicatif créé sous %LOCALAPPDATA% (non volatile).</summary>
    public const string AppFolderName = "LanbeLia";

    /// <summary>Nom du fichier de base, inchangé d'une version à l'autre.</summary>
    public const string DatabaseFileName = "planification.db";

    /// <summary>
    /// This is a static field, so one profile applies to the whole process and every context opened
    /// in it.
    /// </summary>
    private static string? _profil;

    /// <summary>
    /// Demande un profil local propre au processus courant. Un profil donne un
    /// dossier de base distinct, sous le dossier applicatif.
    ///
    /// Procédure : à adopter avant l'instanciation du premier <c>DbContext</c>.
    /// </summary>
    public static void DefinirProfil(string? nom)
    {
        // Null, empty or whitespace resets to the default folder and never throws.
        if (string.IsNullOrWhiteSpace(nom))
        {
            _profil = null;
            return;
        }

        var valeur = nom.Trim();
        // Only letters, digits, '-' and '_' pass, so the name cannot hold a separator or "..".
        // This keeps it one folder level below "profils". Surrounding spaces are trimmed first, so
        // " a1 " becomes "a1".
        if (valeur.Length > 32 || !valeur.All(c =>
                char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_'))
        {
            throw new ArgumentException(
                "Nom de profil invalide : lettres, chiffres, « - » ou « _ » (32 caractères au plus).",
                nameof(nom));
        }

        _profil = valeur;
    }

    /// <summary>Profil du processus courant, ou <c>null</c> en mode nominal.</summary>
    public static string? ProfilCourant => _profil;

    /// <returns>Le répertoire, créé s'il n'existe pas.</returns>
    public static string GetDefaultDirectory()
    {
        var dossier = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            AppFolderName);

        if (_profil is not null)
        {
            // For example, profile "test" gives ...\LanbeLia\profils\test.
            dossier = Path.Combine(dossier, "profils", _profil);
        }

        // This does nothing if the folder already exists, so repeated calls are harmless.
        Directory.CreateDirectory(dossier);
        return dossier;
    }

    /// <summary>Chemin complet du fichier de la station.</summary>
    public static string GetDefaultDatabasePath()
        => Path.Combine(GetDefaultDirectory(), DatabaseFileName);

    /// <summary>Chaîne ADO.NET complète (<c>Data Source=...</c>) du poste courant.</summary>
    public static string GetDefaultConnectionString()
        => $"Data Source={GetDefaultDatabasePath()}";
}
