/*
 * Builds one shared four-node tree, R with children A and B and A under it A1, giving each name a
 * fresh Guid once per test run. Id maps a name to that Guid, and IdOuNul maps null to null for the
 * root's parent.
 */
using LanbeLia.Domain.Organization;

namespace LanbeLia.Tests.Domain;

/// <summary>Organigramme commun aux tests de droits : R → A → A1 ; R → B.</summary>
internal static class ArbreDeTest
{
    private static readonly Dictionary<string, Guid> Ids =
        new[] { "R", "A", "A1", "B" }.ToDictionary(n => n, _ => Guid.NewGuid());

    public static ArbreOrganisation Arbre { get; } = new(new (Guid, Guid?)[]
    {
        (Id("R"), null), (Id("A"), Id("R")), (Id("A1"), Id("A")), (Id("B"), Id("R")),
    });

    public static Guid Id(string nom) => Ids[nom];

    public static Guid? IdOuNul(string? nom) => nom is null ? null : Ids[nom];
}
