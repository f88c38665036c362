namespace LanbeLia.Domain.Enums;

/// <summary>Rôle de planification d'une structure (chronogramme annuel T1 §4.21.4-8).</summary>
public enum RolePlanification
{
    /// <summary>
    /// Explicit values 1 to 4 keep 0 outside the enum, so a default field is not a valid role.
    /// </summary>
    Politique = 1,
    Strategique = 2,
    Operatif = 3,
    Tactique = 4
}
