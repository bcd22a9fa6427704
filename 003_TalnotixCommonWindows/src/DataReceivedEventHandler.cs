/*
 * Delegate type for handlers of data-received events, given the sender and DataReceivedEventArgs.
 */
namespace Talnotix.Common.Windows
{
    public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);
}
