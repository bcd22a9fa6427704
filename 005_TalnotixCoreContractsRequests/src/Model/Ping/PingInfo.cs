namespace Talnotix.Core.Contracts.Model.Ping
{
    /// <summary>
    /// The answer of a ping (no member is read by the client).
    /// </summary>
    public class PingInfo
    {
    }
}
