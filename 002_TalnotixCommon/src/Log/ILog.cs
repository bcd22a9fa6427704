using System;

namespace Talnotix.Common.Log
{
    /// <summary>
    /// A named logger.
    /// </summary>
    public interface ILog
    {
        void Info(string message);

        void InfoFormat(string format, params object[] args);

        void Warn(string message);

        void Warn(string message, Exception exception);

        void Error(string message);

        void Error(string message, Exception exception);
    }
}
