/*
 * Lists the states a transferred file can be in, stored in one byte.
 */
namespace Talnotix.Tools.DataTransfer.Model
{
    public enum DataTransferFileStatus : byte
    {
        Pending,
        Transferring,
        Transferred,
        Ignored,
        Failed
    }
}
