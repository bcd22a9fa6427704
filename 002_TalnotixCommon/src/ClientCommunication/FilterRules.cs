namespace Talnotix.ClientCommunication.Contract
{
    /// <summary>
    /// Filter masks shared with the client communication contract.
    /// </summary>
    public static class FilterRules
    {
        /// <summary>
        /// The mask that matches every name.
        /// </summary>
        public const string FilterAll = "*.*";
    }
}
