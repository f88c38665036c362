// Remplaçant local de QuestPDF pour ce projet (QuestPDF n'est pas servi) : tableaux à colonnes relatives.
using PdfSharp.Drawing;

namespace QuestPDF.Elements;

/// <summary>
/// Tableau : les cellules se rangent ligne par ligne selon leur étendue ; une rangée est haute de sa
/// plus haute cellule et chaque cellule en prend toute la hauteur. Découpé, il donne une rangée par
/// morceau, chacune précédée de l'en-tête quand elle ouvre une page.
/// </summary>
internal sealed class Tableau : Element
{
    internal List<float> Colonnes { get; } = [];
    internal List<Conteneur> EnTete { get; } = [];
    internal List<Conteneur> Cellules { get; } = [];

    internal override XSize Mesurer(Rendu rendu, double largeur) => Tout().Mesurer(rendu, largeur);

    internal override void Dessiner(Rendu rendu, XRect zone) => Tout().Dessiner(rendu, zone);

    internal override IReadOnlyList<Morceau> Decouper(Rendu rendu, double largeur)
    {
        var entete = Ranger(EnTete);
        var blocEnTete = entete.Count > 0 ? new Rangees(Colonnes, entete) : null;
        var morceaux = new List<Morceau>();
        if (blocEnTete is not null)
        {
            morceaux.Add(new Morceau(blocEnTete, null));
        }

        morceaux.AddRange(Ranger(Cellules).Select(r => new Morceau(new Rangees(Colonnes, [r]), blocEnTete)));
        return morceaux;
    }

    private Rangees Tout() => new(Colonnes, [.. Ranger(EnTete), .. Ranger(Cellules)]);

    /// <summary>Range les cellules de gauche à droite ; une cellule qui ne tient plus dans la rangée ouvre la suivante.</summary>
    private List<List<Conteneur>> Ranger(List<Conteneur> cellules)
    {
        var rangees = new List<List<Conteneur>>();
        var courante = new List<Conteneur>();
        var colonne = 0;
        foreach (var cellule in cellules)
        {
            if (colonne > 0 && colonne + cellule.Etendue > Colonnes.Count)
            {
                rangees.Add(courante);
                courante = [];
                colonne = 0;
            }

            courante.Add(cellule);
            colonne += cellule.Etendue;
            if (colonne >= Colonnes.Count)
            {
                rangees.Add(courante);
                courante = [];
                colonne = 0;
            }
        }

        if (courante.Count > 0)
        {
            rangees.Add(courante);
        }

        return rangees;
    }
}

/// <summary>Suite de rangées d'un tableau, dessinées l'une sous l'autre.</summary>
internal sealed class Rangees(IReadOnlyList<float> colonnes, IReadOnlyList<List<Conteneur>> rangees) : Element
{
    internal override XSize Mesurer(Rendu rendu, double largeur) =>
        new(largeur, rangees.Sum(r => Hauteur(rendu, r, largeur)));

    internal override void Dessiner(Rendu rendu, XRect zone)
    {
        var largeurs = Largeurs(zone.Width);
        var y = zone.Y;
        foreach (var rangee in rangees)
        {
            var hauteur = Hauteur(rendu, rangee, zone.Width);
            var x = zone.X;
            var colonne = 0;
            foreach (var cellule in rangee)
            {
                var largeur = Couverte(largeurs, colonne, cellule.Etendue);
                cellule.Dessiner(rendu, new XRect(x, y, largeur, hauteur));
                x += largeur;
                colonne += cellule.Etendue;
            }

            y += hauteur;
        }
    }

    private double Hauteur(Rendu rendu, List<Conteneur> rangee, double largeurTableau)
    {
        var largeurs = Largeurs(largeurTableau);
        var colonne = 0;
        var hauteur = 0d;
        foreach (var cellule in rangee)
        {
            hauteur = Math.Max(hauteur, cellule.Mesurer(rendu, Couverte(largeurs, colonne, cellule.Etendue)).Height);
            colonne += cellule.Etendue;
        }

        return hauteur;
    }

    /// <summary>Largeur de chaque colonne : sa part de la somme des poids.</summary>
    private double[] Largeurs(double largeurTableau)
    {
        var somme = colonnes.Sum();
        return colonnes.Select(c => largeurTableau * c / somme).ToArray();
    }

    private static double Couverte(double[] largeurs, int premiere, int etendue) =>
        largeurs.Skip(premiere).Take(etendue).Sum();
}
