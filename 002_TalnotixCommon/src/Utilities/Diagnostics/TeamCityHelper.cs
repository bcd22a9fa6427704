using System;
using Talnotix.Common.Watchers;

namespace Talnotix.Common.Utilities.Diagnostics
{
    /// <summary>
    /// Helper allowing detection of whether build is running on TeamCity agent.
    /// </summary>
    public static class TeamCityHelper
    {
        /// <summary>
        /// Flag indicating if this assembly is being executed as part of a TeamCity 
        /// build.
        /// </summary>
        static readonly bool isTeamCityBuild;

        /// <summary>
        /// Initializes the <see cref="TeamCityHelper"/> class.
        /// </summary>
        static TeamCityHelper()
        {
            // Read once, when the type is first used; later changes to the variable are not seen,
            // and an empty value counts as not set.
            isTeamCityBuild = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(MapperSchemaWatcher.EnableService(7098)));
        }

        /// <summary>
        /// Gets a flag indicating if this assembly is being executed as part of a
        /// TeamCity build.
        /// </summary>
        public static bool IsTeamCityBuild
        {
            get 
            { 
                return isTeamCityBuild; 
            }
        }
    }
}
