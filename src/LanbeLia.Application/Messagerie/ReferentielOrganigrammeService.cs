/*
 * Publishes the organisation chart to the shared repository and pulls it back in on each
 * workstation, with a version counter deciding whether anything needs importing. Publishing
 * exports the chart from the database, gzips its JSON form and stores it under the next version
 * number. Synchronising reads the published copy, compares its version with the one saved in the
 * account's reading state, and imports the chart only when it is newer. Both paths save the
 * version they handled through MemoriserVersionAsync.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using LanbeLia.Application.Abstractions;
using LanbeLia.Application.Services;
using LanbeLia.Contracts.Organigramme;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Messagerie;

namespace LanbeLia.Application.Messagerie;

/// <summary>
/// Échange de l'organigramme via le référentiel : exporté par le super-administrateur,
/// il est attendu par chaque utilisateur, pour que les plans de tous les postes d'un service soient au
/// même endroit.
/// </summary>
public sealed class ReferentielOrganigrammeService : IReferentielOrganigrammeService
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading; Compresser and
    /// Decompresser share this instance so that a published document reads back with the same
    /// naming.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    private readonly ISessionUtilisateur _session;
    private readonly IReferentielDistant _referentiel;
    private readonly IOrganigrammeService _organigramme;
    private readonly IOrganigrammeImportService _import;
    private readonly IMessagerieRepository _depot;
    private readonly ContexteMessagerie _contexte;

    public ReferentielOrganigrammeService(
        ISessionUtilisateur session,
        IReferentielDistant referentiel,
        IOrganigrammeService organigramme,
        IOrganigrammeImportService import,
        IMessagerieRepository depot,
        ContexteMessagerie contexte)
    {
        _session = session;
        _referentiel = referentiel;
        _organigramme = organigramme;
        _import = import;
        _depot = depot;
        _contexte = contexte;
    }

    public async Task<long> PublierAsync(CancellationToken cancellationToken = default)
    {
        if (!_session.EstSuperAdmin)
        {
            throw new DomainException("Seul le super-administrateur publie l'organigramme commun.");
        }

        OrganigrammeFichierDto document =
            await _organigramme.ExporterDepuisBaseAsync(cancellationToken);
        OrganigrammePublie? actuel = await _referentiel.LireOrganigrammeAsync(cancellationToken);
        // With nothing yet published the version becomes 0 + 1 = 1; with version 4 published it
        // becomes 5.
        long version = (actuel?.Version ?? 0) + 1;

        await _referentiel.PublierOrganigrammeAsync(
            new OrganigrammePublie(version, Compresser(document)), cancellationToken);
        // Saving the version locally means the publisher's own next SynchroniserAsync call sees an
        // equal version and returns null instead of reimporting its own export.
        await MemoriserVersionAsync(version, cancellationToken);
        return version;
    }

    public async Task<RapportImportDto?> SynchroniserAsync(CancellationToken cancellationToken = default)
    {
        OrganigrammePublie? publie = await _referentiel.LireOrganigrammeAsync(cancellationToken);
        EtatReleve etat = await _depot.GetEtatReleveAsync(_contexte.CompteId, cancellationToken);
        // Null means there is nothing to do: for example, with version 3 published and 3 saved
        // locally, nothing is imported.
        if (publie is null || publie.Version <= etat.VersionOrganigramme)
        {
            return null;
        }

        OrganigrammeFichierDto document;
        try
        {
            document = Decompresser(publie.Contenu);
        }
        catch (Exception ex) when (ex is JsonException or InvalidDataException)
        {
            throw new DomainException("L'organigramme publié est illisible : prévenez le super-administrateur.");
        }

        RapportImportDto rapport = await _import.ImporterAsync(document, cancellationToken);
        // The version is saved only when the import was applied, so an import that was not applied
        // is attempted again on the next synchronisation.
        if (rapport.EstApplique)
        {
            await MemoriserVersionAsync(publie.Version, cancellationToken);
        }
        return rapport;
    }

    public async Task<Version?> VersionMinimaleAsync(CancellationToken cancellationToken = default)
    {
        string? brute = await _referentiel.LireVersionMinimaleAsync(cancellationToken);
        // A null or unparseable string yields null, while "2.1" yields Version 2.1.
        return Version.TryParse(brute, out Version? version) ? version : null;
    }

    private async Task MemoriserVersionAsync(long version, CancellationToken cancellationToken)
    {
        // The state is read again just before the write, so only the version field is changed.
        EtatReleve etat = await _depot.GetEtatReleveAsync(_contexte.CompteId, cancellationToken);
        etat.VersionOrganigramme = version;
        await _depot.EnregistrerEtatReleveAsync(etat, cancellationToken);
    }

    private static byte[] Compresser(OrganigrammeFichierDto document)
    {
        using var memoire = new MemoryStream();
        // The gzip stream is disposed at the end of this block so that it flushes its remaining
        // data before ToArray runs, and leaveOpen keeps the memory stream usable for that call.
        using (var flux = new GZipStream(memoire, CompressionLevel.SmallestSize, leaveOpen: true))
        {
            JsonSerializer.Serialize(flux, document, Options);
        }

        return memoire.ToArray();
    }

    private static OrganigrammeFichierDto Decompresser(byte[] contenu)
    {
        using var memoire = new MemoryStream(contenu);
        using var flux = new GZipStream(memoire, CompressionMode.Decompress);
        // A payload that is the JSON literal null deserialises to null, and the JsonException
        // thrown here is then turned into a DomainException by SynchroniserAsync.
        return JsonSerializer.Deserialize<OrganigrammeFichierDto>(flux, Options)
               ?? throw new JsonException("Organigramme vide.");
    }
}
