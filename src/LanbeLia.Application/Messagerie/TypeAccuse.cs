/*
 * The two kinds of acknowledgement a message can receive: received and read.
 */
namespace LanbeLia.Application.Messagerie;

public enum TypeAccuse
{
    Recu,
    Lu,
}
