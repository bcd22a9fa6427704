using System;

namespace Talnotix.Common.Utilities.Diagnostics
{
    /// <summary>
    /// Runs an action when disposed.
    /// </summary>
    public sealed class DisposableAction : IDisposable
    {
        private Action m_Action;

        public DisposableAction(Action action)
        {
            m_Action = action;
        }

        public void Dispose()
        {
            m_Action?.Invoke();
            m_Action = null;
        }
    }
}
