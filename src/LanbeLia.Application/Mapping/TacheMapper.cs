/*
 * Converts personal tasks and their steps to DTOs, and parses priority and status names sent by
 * clients back into enums. Derived fields, namely progression, lateness and closure, are computed
 * by TacheRules at mapping time, so the DTO reflects the rules as of the date the caller supplies.
 */
using LanbeLia.Contracts.Taches;
using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;
using LanbeLia.Domain.Taches;

namespace LanbeLia.Application.Mapping;

public static class TacheMapper
{
    /// <param name="posteCode">Code du poste propriétaire, pour l'affichage.</param>
    /// <param name="estLectureSeule">Vrai si la tâche appartient à un autre
    /// poste que le poste actif : on la voit, on ne la modifie pas.</param>
    public static TachePersonnelleDto ToDto(
        TachePersonnelle t,
        string posteCode,
        bool estLectureSeule,
        DateOnly aujourdHui)
    {
        // Progression returns a pair of done and total step counts, which feed EtapesFaites and
        // EtapesTotal.
        var (faites, total) = TacheRules.Progression(t);
        // Steps are sorted by Ordre here, so the DTO list follows display order whatever order the
        // task stores them in.
        return new TachePersonnelleDto
        {
            Id = t.Id,
            PosteProprietaireId = t.PosteProprietaireId,
            PosteProprietaireCode = posteCode,
            Titre = t.Titre,
            Description = t.Description,
            DonneurOrdre = t.DonneurOrdre,
            Reference = t.Reference,
            Priorite = t.Priorite.ToString(),
            Statut = t.Statut.ToString(),
            DateCreation = t.DateCreation,
            DateEcheance = t.DateEcheance,
            DateCloture = t.DateCloture,
            Etapes = t.Etapes.OrderBy(e => e.Ordre).Select(ToDto).ToList(),
            EtapesFaites = faites,
            EtapesTotal = total,
            EstEnRetard = TacheRules.EstEnRetard(t, aujourdHui),
            EstCloturee = TacheRules.EstCloturee(t.Statut),
            EstLectureSeule = estLectureSeule
        };
    }

    public static EtapeTacheDto ToDto(EtapeTache e) => new()
    {
        Id = e.Id,
        Libelle = e.Libelle,
        EstFaite = e.EstFaite,
        Ordre = e.Ordre,
        DateFaite = e.DateFaite
    };

    /// <summary>
    /// Matching ignores case; text that names no priority throws a DomainException quoting the
    /// value instead of falling back to a default.
    /// </summary>
    public static PrioriteTache ParsePriorite(string value) =>
        Enum.TryParse<PrioriteTache>(value, ignoreCase: true, out var p)
            ? p
            : throw new DomainException($"Priorité de tâche inconnue : {value}.");

    public static StatutTache ParseStatut(string value) =>
        Enum.TryParse<StatutTache>(value, ignoreCase: true, out var s)
            ? s
            : throw new DomainException($"Statut de tâche inconnu : {value}.");
}
