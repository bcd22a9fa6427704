using System;
using Talnotix.Common.Extensions;

namespace Talnotix.Common.Windows.Polices
{
    /// <summary>
    /// The Win32 error exceptions of the Windows helpers; the common library builds them.
    /// </summary>
    public static class ListProducerPolicy
    {
        public static Exception ComputeFacade(string customMessage)
        {
            return ExceptionExtensions.GetExceptionForLastWin32Error(customMessage);
        }

        public static Exception ValidateFacade(string customMessage, int win32ErrorCode)
        {
            return ExceptionExtensions.GetExceptionForWin32Error(customMessage, win32ErrorCode);
        }
    }
}
