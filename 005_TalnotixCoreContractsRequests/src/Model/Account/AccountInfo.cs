namespace Talnotix.Core.Contracts.Model.Account
{
    /// <summary>
    /// The account of the session (no member is read by the client).
    /// </summary>
    public class AccountInfo
    {
    }
}
