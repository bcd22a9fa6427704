/*
 * Builds a problem row from a SourceProblemInfo by copying its path, type and size into the
 * notifying properties, and keeps the validator that turns the type into text.
 */
using Talnotix.Tools.DataTransfer.Model;
using Talnotix.Tools.DataTransfer.Contracts;

namespace Talnotix.Tools.DataTransfer.ViewModel
{
    public partial class ProblemItemViewModel
    {
        /// <summary>
        /// Main Constructor
        /// </summary>
        public ProblemItemViewModel()
        {
            
        }

        /// <summary>
        /// Constructor for SourceProblemInfo
        /// </summary>
        /// <param name="problem"></param>
        /// <param name="talnotixValidator"></param>
        public ProblemItemViewModel(SourceProblemInfo problem, ITalnotixValidator talnotixValidator)
        {
            // Only this constructor sets the validator, so a row made with the parameterless one
            // has none for ProblemDescription to call.
            _talnotixValidator = talnotixValidator;
            Path = problem.Path;
            ProblemType = problem.Type;
            FileSize = problem.FileSize;
        }
    }
}
