namespace LanbeLia.Domain.Enums;

/// <summary>Famille fonctionnelle d'une unité tactique — distincte de la composante à laquelle elle appartient et du type structurel. La famille porte le cycle d'exécution de l'unité.</summary>
public enum FamilleStructure
{
    /// <summary>Structure sans spécificité de vie au-delà du cycle générique.</summary>
    Organique,
    /// <summary>Unité terrestre — vie en mode cyclique hebdomadaire (§ vie-terrain).</summary>
    Terrestre,
    /// <summary>Unité aérienne — vie en mode linéaire par mission et événements (§ vie-aerien).</summary>
    Aerien
}
