namespace Talnotix.Tools.DataTransfer
{
    interface IFolderIdMap
    {
        /// <summary>
        /// The token lets a caller abandon a long-running evaluation.
        /// </summary>
        string CalcConfiguration(string config, string value, string rule, System.Threading.CancellationToken cancellationToken);
    }
}
