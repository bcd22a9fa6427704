/*
 * Holds a static flag set to false and an internal static method with an empty body.
 */
namespace Talnotix.Common.Windows.Structs
{
    class StatusSpecificationStructBuilder
    {
        static bool m_ComposerParam = false;

        internal static void ReflectSerializer()
        {
        }
    }
}
