namespace LanbeLia.Domain.Organization;

/// <summary>
/// Nœud fourni à <see cref="OrganigrammeLayout"/> pour le calcul des positions.
/// </summary>
/// <param name="Id">Identifiant du nœud.</param>
/// <param name="ParentId">Parent ; nul (ou absent des nœuds visibles) pour une racine.</param>
/// <param name="Ordre">Ordre parmi les nœuds frères (puis sigle, sans casse).</param>
/// <param name="Sigle">Sigle, second critère de tri.</param>
/// <param name="EstAppui">Vrai pour un nœud d'appui, placé dans une bande latérale du parent.</param>
/// <param name="CoteGauche">Pour un nœud d'appui : bande gauche (vrai) ou droite (faux).</param>
/// <param name="EmpilementVerticalFeuilles">Empile verticalement les enfants quand tous sont des feuilles.</param>
/// <param name="HauteurCarte">Hauteur de la carte ; 0 ou moins = hauteur des options.</param>
public sealed record NoeudDisposition(
    Guid Id,
    Guid? ParentId,
    int Ordre,
    string Sigle,
    bool EstAppui,
    bool CoteGauche = true,
    bool EmpilementVerticalFeuilles = true,
    double HauteurCarte = 0);
