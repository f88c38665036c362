/*
 * Holds fixed, hard-coded Guid keys for seed data, exposed as static readonly fields so every
 * caller reads the same values on every run.
 */
using System;

namespace LanbeLia.Infrastructure.Data;

/// <summary>Identifiants stables : EF Core utilise Guid.Empty comme sentinelle « non assigné » sur la clé primaire.</summary>
public static class PlanificationSeedIds
{
    /// <summary>
    /// Guid.Parse runs once, when the class is first touched; a malformed literal throws
    /// FormatException, which surfaces as TypeInitializationException and makes every field of the
    /// class unusable.
    /// </summary>
    public static readonly Guid Ministere = Guid.Parse("b1000001-0001-4001-8001-000000000001");
    public static readonly Guid Cemga = Guid.Parse("b2000002-0002-4002-8002-000000000002");
    public static readonly Guid Emaa = Guid.Parse("b3000003-0003-4003-8003-000000000003");
    public static readonly Guid ZoneStub = Guid.Parse("b3000004-0004-4004-8004-000000000004");
    public static readonly Guid Dpmaa = Guid.Parse("b4000001-0001-4001-8001-000000000001");
    public static readonly Guid Diaa = Guid.Parse("b4000002-0002-4002-8002-000000000002");
    public static readonly Guid Dsmaa = Guid.Parse("b4000003-0003-4003-8003-000000000003");
    public static readonly Guid Ba = Guid.Parse("b4000004-0004-4004-8004-000000000004");
    public static readonly Guid EmaaEtatMajor = Guid.Parse("b4000005-0005-4005-8005-000000000005");
    public static readonly Guid EmaaDivisionOperations = Guid.Parse("b5000001-0001-4001-8001-000000000001");
    /// <summary>
    /// Each field is an independent value, and the class enforces no uniqueness, so two fields
    /// given the same literal would yield the same key.
    /// </summary>
    public static readonly Guid PosteChefDivisionOperations = Guid.Parse("d1000001-0001-4001-8001-000000000001");
    public static readonly Guid Domaine1 = Guid.Parse("c1000001-0001-4001-8001-000000000001");
    public static readonly Guid Domaine2 = Guid.Parse("c1000002-0002-4002-8002-000000000002");
    public static readonly Guid Domaine3 = Guid.Parse("c1000003-0003-4003-8003-000000000003");
    public static readonly Guid Axe11 = Guid.Parse("c2000011-0011-4011-8011-000000000011");
    public static readonly Guid Axe21 = Guid.Parse("c2000021-0021-4021-8021-000000000021");
    public static readonly Guid Action111 = Guid.Parse("c3000111-0111-4111-8111-000000000111");
    public static readonly Guid Action211 = Guid.Parse("c3000211-0211-4211-8211-000000000211");
    /// <summary>
    /// Changing any literal here changes the key seen by any code built on it, so rows already
    /// stored under the old value no longer match.
    /// </summary>
    public static readonly Guid Ligne111 = Guid.Parse("a1111111-1111-4111-8111-111111111111");
    public static readonly Guid Ligne211 = Guid.Parse("a2222222-2222-4222-8222-222222222222");
}
