using LanbeLia.Domain.Enums;

namespace LanbeLia.Domain.Securite;

/// <summary>
/// L'acteur d'une opération sur les comptes : son compte, son niveau d'administration effectif
/// et la structure de son poste (nulle quand la session n'en porte pas).
/// </summary>
public sealed record ActeurComptes(Guid CompteId, NiveauAdministration Niveau, Guid? StructureId);
