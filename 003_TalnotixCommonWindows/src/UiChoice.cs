/*
 * Int choices numbered from 1: All, NoUI, NoBad, NoGood; no member is zero.
 */
namespace Talnotix.Common.Windows
{
    public enum UiChoice : int
    {
        All = 1,
        NoUI = 2,
        NoBad = 3,
        NoGood = 4
    }
}
