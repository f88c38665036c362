using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using LanbeLia.Contracts.Organigramme;

namespace LanbeLia.Desktop.ViewModels;

/// <summary>
/// Carte de l'éditeur d'organigramme : un nœud du fichier avec sa position sur le canevas.
/// Toute modification (déplacement, champs, postes) est signalée à l'éditeur, qui marque
/// l'organigramme modifié.
/// </summary>
public partial class NoeudOrganigrammeViewModel(NoeudFichierDto noeud, Action surModification) : ObservableObject
{
    /// <summary>Largeur d'une carte, celle que la disposition automatique réserve.</summary>
    public const double Largeur = 200;

    [ObservableProperty] private double _x = noeud.X;
    [ObservableProperty] private double _y = noeud.Y;
    [ObservableProperty] private string _sigle = noeud.Sigle;
    [ObservableProperty] private string _libelle = noeud.Libelle;
    [ObservableProperty] private string _type = noeud.Type;
    [ObservableProperty] private bool _estActif = noeud.EstActif;
    [ObservableProperty] private bool _estSelectionne;

    public Guid Id => noeud.Id;
    public Guid? ParentId => noeud.ParentId;
    public int Ordre => noeud.Ordre;

    public ObservableCollection<PosteFichierDto> Postes { get; } = new(noeud.Postes);

    /// <summary>Hauteur d'une carte : 84 plus 14 par poste, comme la disposition automatique la compte.</summary>
    public double Hauteur => 84 + Postes.Count * 14;

    /// <summary>Déplace la carte (en unités du canevas, jamais au-delà du bord haut ou gauche).</summary>
    public void DeplacerDe(double dx, double dy)
    {
        X = Math.Max(0, X + dx);
        Y = Math.Max(0, Y + dy);
        surModification();
    }

    /// <summary>Le nœud du fichier tel qu'édité.</summary>
    public NoeudFichierDto VersDto() => noeud with
    {
        X = X,
        Y = Y,
        Sigle = Sigle,
        Libelle = Libelle,
        Type = Type,
        EstActif = EstActif,
        Postes = Postes.ToList(),
    };

    partial void OnSigleChanged(string value) => surModification();
    partial void OnLibelleChanged(string value) => surModification();
    partial void OnTypeChanged(string value) => surModification();
    partial void OnEstActifChanged(bool value) => surModification();

    /// <summary>Ajoute un poste sur la carte, qui grandit d'une ligne.</summary>
    public void AjouterPoste(PosteFichierDto poste)
    {
        Postes.Add(poste);
        OnPropertyChanged(nameof(Hauteur));
        surModification();
    }

    /// <summary>Remplace un poste de la carte par sa version éditée, à la même place.</summary>
    public void RemplacerPoste(PosteFichierDto ancien, PosteFichierDto nouveau)
    {
        Postes[Postes.IndexOf(ancien)] = nouveau;
        surModification();
    }
}
