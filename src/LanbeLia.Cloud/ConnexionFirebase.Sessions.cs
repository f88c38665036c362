using System.Security.Cryptography;
using System.Text.Json;
using LanbeLia.Application.Messagerie.Crypto;

namespace LanbeLia.Cloud;

public sealed partial class ConnexionFirebase
{
    /// <summary>
    /// Session du compte : celle de la mémoire, sinon celle du fichier protégé écrit par
    /// <see cref="Enregistrer"/> (jeton d'accès absent, il sera rafraîchi). Null si aucune
    /// session n'a été ouverte sur ce poste ou si le fichier est illisible.
    /// </summary>
    private EtatSession? Charger(Guid compteId)
    {
        lock (_verrou)
        {
            if (_sessions.TryGetValue(compteId, out var enMemoire)) return enMemoire;
        }
        var chemin = Chemin(compteId);
        if (!File.Exists(chemin)) return null;
        SessionEnregistree? enregistree;
        try
        {
            enregistree = JsonSerializer.Deserialize<SessionEnregistree>(_protection.Deproteger(File.ReadAllBytes(chemin), Usage(compteId)));
        }
        catch (Exception ex) when (ex is EchecCryptographiqueException or CryptographicException or JsonException or IOException)
        {
            return null;
        }
        if (enregistree is null) return null;
        lock (_verrou)
        {
            // Another thread may have loaded or opened the session meanwhile: its state wins.
            if (!_sessions.TryGetValue(compteId, out var etat))
            {
                etat = new EtatSession(enregistree.Uid, enregistree.JetonRafraichissement);
                _sessions[compteId] = etat;
            }
            return etat;
        }
    }
}
