namespace Talnotix.Drive.Contracts.Model
{
    using System;

    [Serializable]
    public class TempFileNamePatternInfo
    {
        /// <summary>
        /// The parameterless constructor lets the object be built by an object initializer or a
        /// serializer. Both patterns stay null until they are set.
        /// </summary>
        public TempFileNamePatternInfo()
        { }

        /// <summary>
        /// Both patterns are stored as given, with no null or regex validation.
        /// </summary>
        public TempFileNamePatternInfo(string fileNamePattern, string processNamePattern)
        {
            FileNamePattern = fileNamePattern;
            ProcessNamePattern = processNamePattern;
        }

        public string FileNamePattern { get; set; }

        public string ProcessNamePattern { get; set; }
    }
}
