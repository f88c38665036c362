/*
 * Request records carry task data for creating, updating and filtering tasks. Defaults let callers
 * leave optional fields out. Creation takes a list of steps, while an update instead carries a
 * status.
 */
namespace LanbeLia.Contracts.Taches;

public sealed record CreateTacheRequest
{
    public required string Titre { get; init; }
    public string Description { get; init; } = string.Empty;
    public string DonneurOrdre { get; init; } = string.Empty;
    public string Reference { get; init; } = string.Empty;
    /// <summary>
    /// Priority travels as plain text with "Normale" as its default; nothing here limits it to a
    /// known set of values.
    /// </summary>
    public string Priorite { get; init; } = "Normale";
    public DateOnly? DateEcheance { get; init; }
    /// <summary>
    /// Defaults to an empty list, so leaving the steps out gives no steps rather than null.
    /// </summary>
    public IReadOnlyList<string> Etapes { get; init; } = [];
}

public sealed record UpdateTacheRequest
{
    public required string Titre { get; init; }
    public string Description { get; init; } = string.Empty;
    public string DonneurOrdre { get; init; } = string.Empty;
    public string Reference { get; init; } = string.Empty;
    public string Priorite { get; init; } = "Normale";
    /// <summary>
    /// Defaults to "AFaire" when an update omits the status.
    /// </summary>
    public string Statut { get; init; } = "AFaire";
    public DateOnly? DateEcheance { get; init; }
}

public sealed record FiltreTachesRequest
{
    /// <summary>Inclure les tâches clôturées.</summary>
    public bool InclureCloturees { get; init; } = false;
    /// <summary>Inclure les tâches des subordonnés, pas seulement les miennes.</summary>
    public bool InclureSubordonnes { get; init; } = false;
    /// <summary>
    /// Both filters are nullable, so a request may leave either unset.
    /// </summary>
    public string? Texte { get; init; }
    public string? Statut { get; init; }
}
