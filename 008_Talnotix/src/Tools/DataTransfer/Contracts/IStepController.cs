/*
 * Moves between the steps named by TabType, either straight to one tab or one step forward or
 * back.
 */
using Talnotix.Tools.DataTransfer.Model;

namespace Talnotix.Tools.DataTransfer.Contracts
{
    public interface IStepController
    {
        void GoToTab(TabType targetTab);
        void GoNext();
        void GoPrevious();
    }
}
