namespace Talnotix.Core.Contracts.Model.Io
{
    /// <summary>
    /// An upload in two steps. (no member is read by the client)
    /// </summary>
    public class TwoStepFileUploadSession
    {
    }
}
