using System.Threading;

namespace Talnotix.Common.Windows
{
    /// <summary>
    /// Claims a name for this instance of an application: a named mutex held for the life of the process.
    /// </summary>
    public class ApplicationInstance
    {
        private readonly Mutex m_Mutex;

        public ApplicationInstance(string name)
        {
            m_Mutex = new Mutex(true, name, out var created);
            IsCreated = created;
        }

        /// <summary>
        /// True when no other instance held the name.
        /// </summary>
        public bool IsCreated { get; }
    }
}
