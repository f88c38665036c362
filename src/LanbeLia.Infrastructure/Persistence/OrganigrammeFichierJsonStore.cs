/*
 * Reads and writes the organisation chart as an indented JSON file. When no path is passed, it
 * uses organigramme.json in the folder given at construction.
 */
using System.Text.Json;
using LanbeLia.Application.Abstractions;
using LanbeLia.Contracts.Organigramme;

namespace LanbeLia.Infrastructure.Persistence;

/// <summary>
/// Fichier JSON de l'organigramme ; sans chemin donné, celui du dossier de la base locale.
/// </summary>
public sealed class OrganigrammeFichierJsonStore : IOrganigrammeFichierStore
{
    /// <summary>Nom du fichier par défaut, à côté de la base.</summary>
    public const string NomFichier = "organigramme.json";

    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching when reading.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public OrganigrammeFichierJsonStore(string dossier) => CheminParDefaut = Path.Combine(dossier, NomFichier);

    public string CheminParDefaut { get; }

    public async Task<OrganigrammeFichierDto> ChargerAsync(string? chemin, CancellationToken cancellationToken = default)
    {
        await using var flux = File.OpenRead(chemin ?? CheminParDefaut);
        // A missing file makes OpenRead throw, and an empty or malformed file makes the
        // deserializer throw JsonException; only a file holding the literal null reaches the
        // InvalidDataException.
        return await JsonSerializer.DeserializeAsync<OrganigrammeFichierDto>(flux, Options, cancellationToken)
            ?? throw new InvalidDataException("Fichier d'organigramme vide.");
    }

    public async Task EnregistrerAsync(string? chemin, OrganigrammeFichierDto document, CancellationToken cancellationToken = default)
    {
        // File.Create truncates an existing file, so the old content is gone as soon as the write
        // starts.
        await using var flux = File.Create(chemin ?? CheminParDefaut);
        await JsonSerializer.SerializeAsync(flux, document, Options, cancellationToken);
    }
}
