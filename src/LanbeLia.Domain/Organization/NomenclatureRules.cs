using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;

namespace LanbeLia.Domain.Organization;

/// <summary>
/// Règles pures de la nomenclature numérique autonome NO (BR-ORG-010 à BR-ORG-015).
/// Chaque couche décline ses propres codes numériques ; un parent est immuable par ses subordonnés.
/// </summary>
public static class NomenclatureRules
{
    /// <summary>
    /// Compose le code complet d'un élément enfant à partir du code complet du parent et du segment local (BR-ORG-013).
    /// Le premier élément (racine ministérielle, niveau 1) reçoit simplement le segment local comme code complet.
    /// </summary>
    public static string ComposeCodeComplet(string? parentCodeComplet, string segmentLocal)
    {
        var segment = NormalizeSegment(segmentLocal);
        // A null or whitespace parent code yields a root code. Otherwise the trimmed parent code
        // and the segment are joined with one dot, so "45.645 " and "001" give "45.645.001".
        return string.IsNullOrWhiteSpace(parentCodeComplet)
            ? segment
            : parentCodeComplet.Trim() + "." + segment;
    }

    /// <summary>
    /// Crée un élément de nomenclature enfant. Le créateur doit être une structure non organique du niveau
    /// immédiatement inférieur au parent (parent.Niveau + 1) ; sans parent, seule une structure de niveau 1
    /// peut créer une racine.
    /// </summary>
    public static ElementNomenclature CreerEnfant(
        ElementNomenclature? parent,
        StructureOrganisationnelle auteur,
        string segmentLocal,
        string libelle)
    {
        if (string.IsNullOrWhiteSpace(libelle))
        {
            throw new DomainException("Le libellé de nomenclature est obligatoire.");
        }
        // This is checked before any level rule, so an organic author is refused whether or not a
        // parent is given.
        if (HierarchyRules.EstOrganique(auteur.TypeStructure))
        {
            throw new DomainException($"La structure organique « {auteur.Sigle} » ne décline pas la nomenclature (fonction organique).");
        }

        // The segment is normalized before branching, so root and child segments obey the same
        // non-empty, no-dot rule.
        var segment = NormalizeSegment(segmentLocal);
        if (parent is null)
        {
            // A root is always level 1 and has no parent, so only a level-1 author may create one.
            if (auteur.Niveau != 1)
            {
                throw new DomainException("Seule une structure de niveau 1 (ministère) peut créer une racine de nomenclature.");
            }

            return new ElementNomenclature
            {
                Id = Guid.NewGuid(),
                ParentId = null,
                SegmentLocal = segment,
                CodeComplet = segment,
                Niveau = 1,
                Libelle = libelle.Trim(),
                StructureAuteurId = auteur.Id
            };
        }

        // The author must sit exactly one level below the parent. A level-3 author can only
        // decline a level-2 element.
        if (auteur.Niveau != parent.Niveau + 1)
        {
            throw new DomainException($"La structure auteur (niveau {auteur.Niveau}) doit être au niveau {parent.Niveau + 1} pour décliner « {parent.CodeComplet} ».");
        }
        if (parent.Niveau == 4 && auteur.Niveau != 5)
        {
            throw new DomainException("Le niveau 5 (corps subordonné) ne peut être créé que par une structure de niveau 5 sous une grande formation.");
        }
        if (parent.Niveau >= 5)
        {
            throw new DomainException($"La nomenclature s'arrête au niveau 5 ; aucun enfant sous « {parent.CodeComplet} ».");
        }

        return new ElementNomenclature
        {
            Id = Guid.NewGuid(),
            ParentId = parent.Id,
            SegmentLocal = segment,
            CodeComplet = ComposeCodeComplet(parent.CodeComplet, segment),
            Niveau = parent.Niveau + 1,
            Libelle = libelle.Trim(),
            StructureAuteurId = auteur.Id
        };
    }

    /// <summary>
    /// Garde d'immuabilité pour toute modification d'un parent par un subordonné : interdit toute
    /// modification du code complet ou du libellé d'un élément existant (BR-ORG-012).
    /// </summary>
    public static void EnsureImmutableParent(ElementNomenclature existing, string? newCodeComplet, string? newLibelle)
    {
        // A null argument means the field is not being changed. Comparison is ordinal after
        // trimming, so even a case-only change is refused, while surrounding whitespace alone
        // passes.
        if (newCodeComplet != null && !string.Equals(existing.CodeComplet, newCodeComplet.Trim(), StringComparison.Ordinal))
        {
            throw new DomainException($"Nomenclature figée : le code « {existing.CodeComplet} » ne peut pas être modifié par un subordonné.");
        }
        if (newLibelle != null && !string.Equals(existing.Libelle, newLibelle.Trim(), StringComparison.Ordinal))
        {
            throw new DomainException($"Nomenclature figée : le libellé de « {existing.CodeComplet} » ne peut pas être modifié.");
        }
    }

    private static string NormalizeSegment(string segmentLocal)
    {
        if (string.IsNullOrWhiteSpace(segmentLocal?.Trim().Trim('.')))
        {
            throw new DomainException("Le segment local de nomenclature est obligatoire.");
        }

        // Leading and trailing dots are stripped first, so ".02." is accepted as "02". Any inner
        // dot, as in "02.01", would span two levels and is refused.
        var trimmed = segmentLocal.Trim().Trim('.');
        if (trimmed.Contains('.', StringComparison.Ordinal))
        {
            throw new DomainException("Le segment local ne doit pas contenir de point (un seul niveau à la fois).");
        }
        return trimmed;
    }
}
