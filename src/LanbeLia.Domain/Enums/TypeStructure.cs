namespace LanbeLia.Domain.Enums;

/// <summary>Type d'une entité de l'organigramme.</summary>
public enum TypeStructure
{
    /// <summary>
    /// Declared order fixes the stored values; new types must be appended at the end to keep
    /// existing ones stable.
    /// </summary>
    Ministere,
    Cemga,
    EtatMajorArmee,
    CommandementZone,
    GrandeFormation,
    UniteTactique,
    ServiceOperatif,
    EtatMajorOrganique,
    Division,
    Bureau,
    Section,
    Atelier,
    Secretariat,
    /// <summary>Type structurel UT-06 — unité terrestre de regroupement interarmes (§4.9.13), tenue disjointe du type structurel <see cref="Division"/>.</summary>
    DivisionTerrestre,
    /// <summary>Type structurel UT-06 — terrestre.</summary>
    Brigade,
    /// <summary>Type structurel UT-06 — terrestre.</summary>
    Bataillon,
    /// <summary>Type structurel UT-06 — terrestre.</summary>
    Compagnie,
    /// <summary>Type structurel UT-09 (§4.9.16) : section distincte de <see cref="Section"/>.</summary>
    SectionOperationnelle,
    /// <summary>Type structurel UT-06 (§4.9.13).</summary>
    Groupe,
    /// <summary>Type structurel UT-06 (§4.9.13).</summary>
    Peloton,
    /// <summary>Type structurel UT-06 (§4.9.13).</summary>
    Escadre,
    /// <summary>Type structurel UT-06 (§4.9.13).</summary>
    Escadron,
    /// <summary>Type structurel UT-06 (§4.9.13).</summary>
    Escadrille
}
