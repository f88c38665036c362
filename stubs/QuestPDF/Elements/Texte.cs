// Remplaçant local de QuestPDF pour ce projet (QuestPDF n'est pas servi) : texte coupé en lignes.
using PdfSharp.Drawing;

namespace QuestPDF.Elements;

/// <summary>
/// Texte au style de la page, modifié par ses propres réglages ; coupé aux espaces pour tenir dans
/// la largeur, un mot trop long étant coupé entre deux lettres. Sa largeur naturelle est celle de
/// sa plus longue ligne.
/// </summary>
internal sealed class Texte(string contenu) : Element
{
    internal bool Gras { get; set; }
    internal bool Italique { get; set; }
    internal float? Taille { get; set; }

    internal override XSize Mesurer(Rendu rendu, double largeur)
    {
        var police = Police(rendu);
        var lignes = Lignes(rendu, police, largeur);
        return new XSize(lignes.Max(l => l.Largeur), lignes.Count * police.GetHeight());
    }

    internal override void Dessiner(Rendu rendu, XRect zone)
    {
        var police = Police(rendu);
        var hauteurLigne = police.GetHeight();
        var y = zone.Y;
        // La zone a été mesurée sur ce même texte : une marge infime évite qu'un arrondi ne coupe
        // autrement qu'à la mesure.
        foreach (var (ligne, largeur) in Lignes(rendu, police, zone.Width + 0.01))
        {
            var x = zone.X + (zone.Width - largeur) * rendu.Alignement;
            rendu.Graphique.DrawString(ligne, police, XBrushes.Black, new XRect(x, y, largeur, hauteurLigne), XStringFormats.TopLeft);
            y += hauteurLigne;
        }
    }

    private XFont Police(Rendu rendu) =>
        rendu.Police(rendu.Style.Famille, Taille ?? rendu.Style.Taille, Gras, Italique);

    private List<(string Texte, double Largeur)> Lignes(Rendu rendu, XFont police, double largeurMax)
    {
        double Largeur(string s) => s.Length == 0 ? 0 : rendu.Graphique.MeasureString(s, police).Width;

        var lignes = new List<(string, double)>();
        foreach (var paragraphe in contenu.Split('\n'))
        {
            var ligne = string.Empty;
            foreach (var mot in paragraphe.Split(' '))
            {
                var essai = ligne.Length == 0 ? mot : ligne + " " + mot;
                if (Largeur(essai) <= largeurMax)
                {
                    ligne = essai;
                    continue;
                }

                if (ligne.Length > 0)
                {
                    lignes.Add((ligne, Largeur(ligne)));
                }

                ligne = mot;
                // Mot plus large que la ligne : on en garde le plus long début qui tient, au moins une lettre.
                while (ligne.Length > 1 && Largeur(ligne) > largeurMax)
                {
                    var n = ligne.Length - 1;
                    while (n > 1 && Largeur(ligne[..n]) > largeurMax)
                    {
                        n--;
                    }

                    lignes.Add((ligne[..n], Largeur(ligne[..n])));
                    ligne = ligne[n..];
                }
            }

            lignes.Add((ligne, Largeur(ligne)));
        }

        return lignes;
    }
}
