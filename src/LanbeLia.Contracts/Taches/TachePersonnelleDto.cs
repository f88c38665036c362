/*
 * Immutable data carriers for a personal task and its steps: every value is set once at creation
 * through init-only properties, and the task holds its steps as a read-only list.
 */
using System;
using System.Collections.Generic;
namespace LanbeLia.Contracts.Taches
{
    public sealed class TachePersonnelleDto
    {
        public required Guid Id { get; init; }
        public required Guid PosteProprietaireId { get; init; }
        public required string PosteProprietaireCode { get; init; }
        public required string Titre { get; init; }
        public required string Description { get; init; }
        public required string DonneurOrdre { get; init; }
        public required string Reference { get; init; }
        public required string Priorite { get; init; }
        public required string Statut { get; init; }
        public required DateTime DateCreation { get; init; }
        public DateOnly? DateEcheance { get; init; }
        public DateTime? DateCloture { get; init; }
        public required int EtapesFaites { get; init; }
        public required int EtapesTotal { get; init; }
        public required bool EstEnRetard { get; init; }
        public required bool EstCloturee { get; init; }
        public required bool EstLectureSeule { get; init; }
        /// <summary>
        /// Built from the two counters, not from Etapes, so the two can differ; 3 done of 5 gives
        /// "3/5", while a total of 0 gives a dash instead of "0/0".
        /// </summary>
        public string Progression => EtapesTotal != 0 ? $"{EtapesFaites}/{EtapesTotal}" : "—";
        /// <summary>
        /// Defaults to an empty array, so readers get no null when no steps are supplied.
        /// </summary>
        public IReadOnlyList<EtapeTacheDto> Etapes { get; init; } = Array.Empty<EtapeTacheDto>();
    }
    public sealed class EtapeTacheDto
    {
        public required Guid Id { get; init; }
        public required string Libelle { get; init; }
        public required bool EstFaite { get; init; }
        public required int Ordre { get; init; }
        public DateTime? DateFaite { get; init; }
    }
}
