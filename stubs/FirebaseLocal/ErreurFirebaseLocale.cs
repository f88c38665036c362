// Remplaçant local de Firebase Auth + Firestore (REST), utilisé pour les exécutions et les tests ici.
namespace LanbeLia.Stubs.FirebaseLocal;

/// <summary>
/// Refus rendu au client sous la forme d'erreur des API Google :
/// <c>{"error":{"code":…,"message":…,"status":…}}</c>. Côté Auth, le message est le code
/// (EMAIL_EXISTS…) que ConnexionFirebase coupe au premier espace ou deux-points ; côté Firestore,
/// ClientFirestore ne lit que le statut HTTP (et le marqueur « does not exist for project »).
/// </summary>
internal sealed class ErreurFirebaseLocale(int code, string message, string? statut = null) : Exception(message)
{
    public int Code { get; } = code;

    /// <summary>Statut textuel Google (NOT_FOUND, ALREADY_EXISTS…), absent des réponses Auth.</summary>
    public string? Statut { get; } = statut;

    /// <summary>Erreur Auth : 400 et le code en message.</summary>
    public static ErreurFirebaseLocale Auth(string codeErreur) => new(400, codeErreur);

    /// <summary>Requête Firestore mal formée ou hors de ce que le relais local sait faire.</summary>
    public static ErreurFirebaseLocale Invalide(string message) => new(400, message, "INVALID_ARGUMENT");
}
