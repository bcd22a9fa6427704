namespace Talnotix.Drive.UI.Contracts.Model
{
    /// <summary>
    /// The file dialog settings of the drive profiles (.rest).
    /// </summary>
    public static class Contract
    {
        /// <summary>
        /// The filter of the profile file dialog.
        /// </summary>
        public const string FileDialogFilterProfiles = "Profiles (*.rest)|*.rest";

        /// <summary>
        /// The extension of a profile file.
        /// </summary>
        public const string FileDialogFileTypeProfiles = ".rest";
    }
}
