using System;
using System.Collections.Generic;

namespace LanbeLia.Contracts.Planning;

/// <summary>
/// Request body for creating a work plan line. A caller must set every required string, and
/// System.Text.Json rejects a body that leaves one out. Defaults such as "Nombre" apply only when a
/// property is absent; an explicit null in the body leaves it null. Omitted quarterly targets
/// become 0. CibleReference is text, so nothing here ties it to the sum of CibleT1 to CibleT4.
/// Record equality compares ResponsableIds by reference, not by content.
/// </summary>
public sealed record CreateLigneActiviteRequest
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

    /// <summary>
    /// Liste des utilisateurs (IDs) qui seront responsables de cette ligne.
    /// </summary>
    public IReadOnlyList<Guid> ResponsableIds { get; init; } = [];
}
