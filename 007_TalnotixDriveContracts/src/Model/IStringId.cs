namespace Talnotix.Drive.Contracts.Model
{
    /// <summary>
    /// An item identified by a string id.
    /// </summary>
    public interface IStringId
    {
        string Id { get; set; }
    }
}
