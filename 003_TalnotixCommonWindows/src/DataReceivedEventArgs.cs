using System;

namespace Talnotix.Common.Windows
{
    /// <summary>
    /// A line a started process wrote; null when its stream ended.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }
}
