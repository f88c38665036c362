// Remplaçant local de QuestPDF pour ce projet (QuestPDF n'est pas servi) : l'arbre des éléments mis en page.
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>
/// Élément mis en page : il se mesure à une largeur donnée, se dessine dans une zone (qui peut être
/// plus haute que sa mesure, cas des cellules d'une rangée) et se découpe en morceaux insécables
/// pour passer d'une page à l'autre.
/// </summary>
internal abstract class Element
{
    internal abstract XSize Mesurer(Rendu rendu, double largeur);

    internal abstract void Dessiner(Rendu rendu, XRect zone);

    /// <summary>Par défaut l'élément est insécable : il est son propre unique morceau.</summary>
    internal virtual IReadOnlyList<Morceau> Decouper(Rendu rendu, double largeur) => [new Morceau(this, null)];
}

/// <summary>Morceau insécable ; <paramref name="EnTete"/> est redessiné avant lui s'il ouvre une page.</summary>
internal sealed record Morceau(Element Element, Element? EnTete);

/// <summary>Emplacement d'un seul élément ; vide, il n'occupe aucune place.</summary>
internal sealed class Conteneur : ITableCellContainer
{
    internal Element? Enfant { get; set; }

    /// <summary>Élément dont c'est l'emplacement intérieur (BorderColor y retrouve sa bordure).</summary>
    internal Element? Parent { get; init; }

    /// <summary>Colonnes couvertes quand l'emplacement est une cellule de tableau.</summary>
    internal int Etendue { get; set; } = 1;

    internal XSize Mesurer(Rendu rendu, double largeur) => Enfant?.Mesurer(rendu, largeur) ?? new XSize(0, 0);

    internal void Dessiner(Rendu rendu, XRect zone) => Enfant?.Dessiner(rendu, zone);

    internal IReadOnlyList<Morceau> Decouper(Rendu rendu, double largeur) =>
        Enfant?.Decouper(rendu, largeur) ?? [];
}

/// <summary>Élément qui enveloppe un emplacement intérieur.</summary>
internal abstract class Decorateur : Element
{
    protected Decorateur() => Interieur = new Conteneur { Parent = this };

    internal Conteneur Interieur { get; }
}

/// <summary>Marges intérieures ; découpée, elle ne garde le haut que sur le premier morceau et le bas que sur le dernier.</summary>
internal sealed class Marge(double haut, double droite, double bas, double gauche) : Decorateur
{
    internal override XSize Mesurer(Rendu rendu, double largeur)
    {
        var taille = Interieur.Mesurer(rendu, Math.Max(0, largeur - gauche - droite));
        return new XSize(taille.Width + gauche + droite, taille.Height + haut + bas);
    }

    internal override void Dessiner(Rendu rendu, XRect zone) => Interieur.Dessiner(rendu, new XRect(
        zone.X + gauche,
        zone.Y + haut,
        Math.Max(0, zone.Width - gauche - droite),
        Math.Max(0, zone.Height - haut - bas)));

    internal override IReadOnlyList<Morceau> Decouper(Rendu rendu, double largeur)
    {
        var morceaux = Interieur.Decouper(rendu, Math.Max(0, largeur - gauche - droite));
        return morceaux.Select((m, i) => new Morceau(
            Envelopper(m.Element, i == 0 ? haut : 0, i == morceaux.Count - 1 ? bas : 0),
            m.EnTete is null ? null : Envelopper(m.EnTete, 0, 0))).ToList();
    }

    private Marge Envelopper(Element element, double margeHaut, double margeBas)
    {
        var marge = new Marge(margeHaut, droite, margeBas, gauche);
        marge.Interieur.Enfant = element;
        return marge;
    }
}

/// <summary>
/// Place l'intérieur à sa largeur naturelle, à gauche (0), au centre (0,5) ou à droite (1) ; les
/// lignes d'un texte posé dedans suivent le même alignement.
/// </summary>
internal sealed class Alignement(double position) : Decorateur
{
    internal override XSize Mesurer(Rendu rendu, double largeur) =>
        new(largeur, Interieur.Mesurer(rendu, largeur).Height);

    internal override void Dessiner(Rendu rendu, XRect zone)
    {
        var largeur = Math.Min(zone.Width, Interieur.Mesurer(rendu, zone.Width).Width);
        var precedent = rendu.Alignement;
        rendu.Alignement = position;
        Interieur.Dessiner(rendu, new XRect(zone.X + (zone.Width - largeur) * position, zone.Y, largeur, zone.Height));
        rendu.Alignement = precedent;
    }
}

/// <summary>Cadre tracé sur le pourtour de la zone, par-dessus son contenu.</summary>
internal sealed class Bordure(double epaisseur) : Decorateur
{
    internal string Couleur { get; set; } = "#000000";

    internal override XSize Mesurer(Rendu rendu, double largeur) => Interieur.Mesurer(rendu, largeur);

    internal override void Dessiner(Rendu rendu, XRect zone)
    {
        Interieur.Dessiner(rendu, zone);
        rendu.Graphique.DrawRectangle(new XPen(Unites.Couleur(Couleur), epaisseur), zone);
    }
}

/// <summary>Zone remplie d'une couleur sous son contenu.</summary>
internal sealed class Fond(string couleur) : Decorateur
{
    internal override XSize Mesurer(Rendu rendu, double largeur) => Interieur.Mesurer(rendu, largeur);

    internal override void Dessiner(Rendu rendu, XRect zone)
    {
        rendu.Graphique.DrawRectangle(new XSolidBrush(Unites.Couleur(couleur)), zone);
        Interieur.Dessiner(rendu, zone);
    }
}

/// <summary>Emplacements empilés sur toute la largeur ; la page peut tourner entre deux d'entre eux.</summary>
internal sealed class Colonne : Element
{
    internal List<Conteneur> Elements { get; } = [];

    internal override XSize Mesurer(Rendu rendu, double largeur) =>
        new(largeur, Elements.Sum(e => e.Mesurer(rendu, largeur).Height));

    internal override void Dessiner(Rendu rendu, XRect zone)
    {
        var y = zone.Y;
        foreach (var element in Elements)
        {
            var hauteur = element.Mesurer(rendu, zone.Width).Height;
            element.Dessiner(rendu, new XRect(zone.X, y, zone.Width, hauteur));
            y += hauteur;
        }
    }

    internal override IReadOnlyList<Morceau> Decouper(Rendu rendu, double largeur) =>
        Elements.SelectMany(e => e.Decouper(rendu, largeur)).ToList();
}
