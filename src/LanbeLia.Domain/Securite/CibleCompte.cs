using LanbeLia.Domain.Enums;

namespace LanbeLia.Domain.Securite;

/// <summary>
/// Le compte visé par une opération d'administration : son identifiant, son niveau effectif
/// et la structure de son poste.
/// </summary>
public sealed record CibleCompte(Guid CompteId, NiveauAdministration Niveau, Guid StructureId);
