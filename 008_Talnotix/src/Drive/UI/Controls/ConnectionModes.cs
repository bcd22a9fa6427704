namespace Talnotix.Drive.UI.Controls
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
