namespace LanbeLia.Application.Messagerie;

/// <summary>Version du poste qui dépose ou reçoit des courriels.</summary>
public interface IVersionApplication
{
    /// <summary>
    /// Version of this build, compared against the organisation's minimum version.
    /// </summary>
    System.Version Courante { get; }
}
