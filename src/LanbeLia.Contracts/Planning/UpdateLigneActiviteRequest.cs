using System;
using System.Collections.Generic;

namespace LanbeLia.Contracts.Planning;

    /// <summary>
    /// Request body for editing a plan line. It repeats the creation fields with the same required
    /// rules and defaults, so a field omitted here falls back to its default rather than to its
    /// stored value. ResultatAttenduPeriode and ResultatObtenuPeriode are nullable, so null (not
    /// yet reported) stays distinct from 0 (nothing achieved). Statut is free text, and no set of
    /// allowed values is enforced by this type. ResponsableIds defaults to an empty list, but an
    /// explicit null in the body leaves it null.
    /// </summary>
    public sealed record UpdateLigneActiviteRequest
    {
        /// <summary>
        /// Permet de lier cette ligne à une action de la nomenclature officielle.
        /// Si null, cela signifie qu'il s'agit d'une action propre à la structure ou d'une activité ponctuelle.
        /// </summary>
        public Guid? NomenclatureId { get; init; }

        /// <summary>
        /// L'ID de la structure dont le plan est importé (si applicable).
        /// </summary>
        public Guid? StructureProprietaireId { get; init; }

        /// <summary>Code hiérarchique (ex: "1.1.1", "2")</summary>
        public string? CodeHierarchique { get; init; }

        /// <summary>Catégories (ex: "PROGRAMME", "ACTION", "TÂCHE", "ACTIVITÉ")</summary>
        public required string CategorieTitre { get; init; }

        /// <summary>Le libellé de l'activité</summary>
        public required string Activite { get; init; }

        /// <summary>Détail précis de la tâche à exécuter</summary>
        public required string TacheDetail { get; init; }

        /// <summary>Nom de la structure chargée (Ministère, Service, Particulier)</summary>
        public required string StructureResponsable { get; init; }

        /// <summary>Qualitatif ou quantitatif, pour évaluer la performance</summary>
        public required string IndicateurPerformance { get; init; }

        /// <summary>Unité de comptage ou de mesure</summary>
        public string? UniteMesure { get; init; } = "Nombre";

        /// <summary>La cible ou la valeur annuelle attendue</summary>
        public required string CibleReference { get; init; }

        /// <summary>Comment prouver que l'activité a été faite</summary>
        public string? MoyensVerification { get; init; } = "Compte-rendu";

        /// <summary>Source de financement (ex: "Programmation Budgétaire", "Fonds Propres")</summary>
        public string? SourceFonds { get; init; } = "Programmation Budgétaire";

        /// <summary>Visuel mensuel des mois planifiés (ex: "J,F,M,A,M,J,J,A,S,O,N,D")</summary>
        public string? MoisPlanifies { get; init; } = "J,F,M,A,M,J,J,A,S,O,N,D";

        /// <summary>Objectif chiffré pour le Trimestre 1</summary>
        public int CibleT1 { get; init; }

        /// <summary>Objectif chiffré pour le Trimestre 2</summary>
        public int CibleT2 { get; init; }

        /// <summary>Objectif chiffré pour le Trimestre 3</summary>
        public int CibleT3 { get; init; }

        /// <summary>Objectif chiffré pour le Trimestre 4</summary>
        public int CibleT4 { get; init; }

        // --- LES CHAMPS ADMINISTRATIFS ---

        /// <summary>Le résultat attendu pour ce trimestre</summary>
        public int? ResultatAttenduPeriode { get; init; }

        /// <summary>Le résultat réellement obtenu (rempli en fin de période)</summary>
        public int? ResultatObtenuPeriode { get; init; }

        /// <summary>Source de vérification obtenue (ex: lien vers le document final)</summary>
        public string? SourceVerificationObtenue { get; init; }

        /// <summary>Statut de l'activité (ex: "Réalisée", "Non réalisée", "Annulée")</summary>
        public string? Statut { get; init; }

        /// <summary>Les commentaires des responsables pour justifier les écarts</summary>
        public string? CommentairesJustificatifs { get; init; }

        /// <summary>
        /// Liste des utilisateurs (IDs) qui seront responsables de cette ligne.
        /// </summary>
        public IReadOnlyList<Guid> ResponsableIds { get; init; } = [];
    }
