using LanbeLia.Domain.Enums;
using LanbeLia.Domain.Exceptions;
using LanbeLia.Domain.Models;

namespace LanbeLia.Domain.Taches;

/// <summary>
/// Règles pures des tâches personnelles (titre, clôture, retard, étapes).
/// Aucun accès aux services : l'heure et la date du jour sont passées par l'appelant.
/// </summary>
public static class TacheRules
{
    /// <summary>Longueur maximale du titre (colonne Titre).</summary>
    public const int TitreLongueurMax = 256;

    /// <summary>Longueur maximale du libellé d'une étape (colonne Libelle).</summary>
    public const int LibelleEtapeLongueurMax = 512;

    /// <summary>
    /// Normalise et valide un titre de tâche : obligatoire, au plus <see cref="TitreLongueurMax"/>
    /// caractères. Lève <see cref="DomainException"/> si invalide.
    /// </summary>
    public static string ValiderTitre(string? titre)
    {
        // Trimming comes before the checks, so a title made only of spaces is refused.
        var valeur = titre?.Trim() ?? string.Empty;
        if (valeur.Length == 0)
        {
            throw new DomainException("Le titre de la tâche est obligatoire.");
        }

        if (valeur.Length > TitreLongueurMax)
        {
            throw new DomainException($"Le titre de la tâche dépasse {TitreLongueurMax} caractères.");
        }

        return valeur;
    }

    /// <summary>Vrai pour un statut final : tâche terminée ou abandonnée.</summary>
    public static bool EstCloturee(StatutTache statut)
        => statut is StatutTache.Terminee or StatutTache.Abandonnee;

    /// <summary>
    /// Vrai si la tâche est ouverte et que son échéance est passée : le jour de l'échéance même,
    /// elle n'est pas encore en retard. Une tâche sans échéance n'est jamais en retard.
    /// </summary>
    public static bool EstEnRetard(TachePersonnelle tache, DateOnly aujourdHui)
        => !EstCloturee(tache.Statut)
           && tache.DateEcheance is { } echeance
           && echeance < aujourdHui;

    /// <summary>Étapes faites et nombre total d'étapes, par exemple 2 sur 5.</summary>
    public static (int Faites, int Total) Progression(TachePersonnelle tache)
        => (tache.Etapes.Count(e => e.EstFaite), tache.Etapes.Count);

    /// <summary>
    /// Ajoute une étape non faite en dernière position. Le libellé est obligatoire, au plus
    /// <see cref="LibelleEtapeLongueurMax"/> caractères. Lève <see cref="DomainException"/> si invalide.
    /// </summary>
    public static void AjouterEtape(TachePersonnelle tache, string? libelle)
    {
        var valeur = libelle?.Trim() ?? string.Empty;
        if (valeur.Length == 0)
        {
            throw new DomainException("Le libellé de l'étape est obligatoire.");
        }

        if (valeur.Length > LibelleEtapeLongueurMax)
        {
            throw new DomainException($"Le libellé de l'étape dépasse {LibelleEtapeLongueurMax} caractères.");
        }

        // After the highest existing position rather than the count, so a removed step leaves no
        // duplicate position behind.
        tache.Etapes.Add(new EtapeTache
        {
            TacheId = tache.Id,
            Libelle = valeur,
            Ordre = tache.Etapes.Select(e => e.Ordre).DefaultIfEmpty(0).Max() + 1,
            EstFaite = false,
            DateFaite = null
        });
    }

    /// <summary>
    /// Change le statut : la date de clôture est posée quand la tâche devient clôturée, effacée
    /// quand elle est rouverte, conservée quand elle passe d'un statut final à l'autre.
    /// </summary>
    public static void ChangerStatut(TachePersonnelle tache, StatutTache statut, DateTime maintenantUtc)
    {
        var etaitCloturee = EstCloturee(tache.Statut);
        tache.Statut = statut;

        if (!EstCloturee(statut))
        {
            tache.DateCloture = null;
        }
        else if (!etaitCloturee || tache.DateCloture is null)
        {
            tache.DateCloture = maintenantUtc;
        }
    }

    /// <summary>
    /// Coche ou décoche une étape : la date est posée au premier cochage et effacée au décochage.
    /// </summary>
    public static void MarquerEtape(EtapeTache etape, bool estFaite, DateTime maintenantUtc)
    {
        // Checking an already checked step keeps its original date.
        if (estFaite && !etape.EstFaite)
        {
            etape.DateFaite = maintenantUtc;
        }
        else if (!estFaite)
        {
            etape.DateFaite = null;
        }

        etape.EstFaite = estFaite;
    }
}
