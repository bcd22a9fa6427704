namespace Talnotix.Collections
{
    /// <summary>
    /// How an embedded browser login ended when it did not succeed.
    /// </summary>
    public enum ConnectionModes
    {
        Offline,
        Unauthorized,
        Error,
        Failed
    }
}
