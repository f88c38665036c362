namespace LanbeLia.Domain.Enums;

/// <summary>Niveau d'administration d'un compte : niveau (hiérarchie des responsabilités) et override (masque bas, §3.1.17) sont deux axes indépendants — un compte peut porter les deux. Ce qui suit est l'override administrateur seulement.</summary>
public enum NiveauAdministration
{
    /// <summary>
    /// Default value: a new account carries no override until one is set explicitly.
    /// </summary>
    Aucun,
    /// <summary>Administrateur de compte : autorité légitime bridée aux seules opérations granuleuses de gestion des comptes.</summary>
    AdminComptes,
    /// <summary>Superviseur : autorité d'ordre administratif totale.</summary>
    SuperAdmin
}
