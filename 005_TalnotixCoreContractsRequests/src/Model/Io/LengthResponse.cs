namespace Talnotix.Core.Contracts.Model.Io
{
    /// <summary>
    /// The length of a content. (no member is read by the client)
    /// </summary>
    public class LengthResponse
    {
    }
}
