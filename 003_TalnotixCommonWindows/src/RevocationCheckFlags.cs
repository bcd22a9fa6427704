/*
 * Revocation check choice stored as int: None (0) or WholeChain (1).
 */
namespace Talnotix.Common.Windows
{
    public enum RevocationCheckFlags : int
    {
        None = 0,
        WholeChain
    }
}
