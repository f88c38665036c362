namespace LanbeLia.Domain.Messagerie;

/// <summary>Types de message (ordre des TPO AB-DT-T02 : Message, Information, Ordre, Orientation, Travail à faire, Demande de validation, Compte rendu, Réponse).</summary>
public enum TypeMessage
{
    Simple,
    Information,
    Ordre,
    Orientation,
    TravailAFaire,
    DemandeValidation,
    CompteRendu,
    Reponse
}
