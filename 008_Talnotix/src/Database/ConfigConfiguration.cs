/*
 * Declares an internal class with one static boolean field and a static method whose body is
 * empty.
 */
namespace Talnotix.Database
{
    class ConfigConfiguration
    {
        static bool m_CollectionConfiguration;

        internal static void ResetBroadcaster()
        {
        }
    }
}
