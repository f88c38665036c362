/*
 * Saves and reads attachment bytes as files under a root folder, with one subfolder per account
 * named by its Guid in "N" form. Saving writes a temporary file, then renames it to a
 * server-generated name and returns that name. Reading takes the name back with the same account
 * id to rebuild the path.
 */
using LanbeLia.Application.Messagerie;

namespace LanbeLia.Infrastructure.Messagerie;

/// <summary>
/// Stockage local des pièces jointes téléversées.
/// Le nom physique est généré côté serveur, ce qui empêche toute traversée de
/// répertoire via un nom de fichier contrôlé par le navigateur.
/// </summary>
public sealed class StockagePiecesJointesFichiers : IStockagePiecesJointes
{
    private readonly string _racine;

    public StockagePiecesJointesFichiers(string racine)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(racine);
        _racine = racine;
    }

    public async Task<string> EnregistrerAsync(
        Guid compteId,
        byte[] contenu,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(contenu);
        var nom = $"{Guid.NewGuid():N}.bin";
        var dossier = Dossier(compteId);
        Directory.CreateDirectory(dossier);
        var chemin = Path.Combine(dossier, nom);
        var temporaire = chemin + ".tmp";
        await File.WriteAllBytesAsync(temporaire, contenu, cancellationToken);
        // The rename happens only after the full write, so the final name never holds partial
        // content; with overwrite false it throws if that name already exists.
        File.Move(temporaire, chemin, overwrite: false);
        return nom;
    }

    public Task<byte[]> LireAsync(
        Guid compteId,
        string nomFichierLocal,
        CancellationToken cancellationToken = default)
    {
        // Rejects names with a directory part: GetFileName turns "../a.bin" into "a.bin", so the
        // check fails and the path cannot leave the account folder.
        if (string.IsNullOrWhiteSpace(nomFichierLocal)
            || Path.GetFileName(nomFichierLocal) != nomFichierLocal)
        {
            throw new ArgumentException(
                "Nom de pièce jointe locale invalide.",
                nameof(nomFichierLocal));
        }

        var chemin = Path.Combine(Dossier(compteId), nomFichierLocal);
        return File.ReadAllBytesAsync(chemin, cancellationToken);
    }

    private string Dossier(Guid compteId) =>
        Path.Combine(_racine, compteId.ToString("N"));
}
