/*
 * Declares five states, running from already synchronized to unknown.
 */
namespace Brasazo.SharedCommons.Lists
{
    public enum BeginningState
    {
        AlreadySynchronized,
        ProbablySynchronized,
        AtLeastInTheSameOrder,
        DefinetelyNotSynchronized,
        Unknown
    }
}
