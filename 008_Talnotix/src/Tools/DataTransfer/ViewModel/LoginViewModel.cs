/*
 * Backs a WPF login step that loads a signed drive profile from disk, collects login or SSO
 * credentials plus proxy settings, signs in through the injected service and then reads the drive
 * configuration before asking the step controller to advance. The user first picks a profile file
 * through the browse command, which fills in the profile, SSO flag, login id and proxy fields. The
 * next command stays disabled until IsReady holds. Login then sets a working flag that also
 * disables the command for the whole call. Serialize and Deserialize let the surrounding wizard
 * save and restore these fields as JSON.
 */
using Talnotix.Common.ApiProfile.Model;
using Talnotix.Common.Extensions;
using Talnotix.Common.Log;
using Talnotix.Common.Utilities;
using Talnotix.Core.Contracts.Exceptions;
using Talnotix.Core.Contracts.Model.Drive;
using Talnotix.Drive.UI.Contracts.Model;
using Talnotix.Tools.DataTransfer.Contracts;
using Talnotix.Tools.DataTransfer.Properties;
using Talnotix.Tools.DataTransfer.Utilities;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Talnotix.Tools.DataTransfer.ViewModel
{
    public class LoginViewModel : Bindable
    {
        #region Private Fields

        private static readonly ILog Log = Logger.Get();
        private readonly IDialogService m_DialogService;
        private readonly ITalnotixService m_TalnotixService;
        private readonly IStepController m_StepController;
        private readonly Window m_Window;
        private ICommand m_BrowserForProfileCommand;
        private RelayCommand m_GoNextCommand;
        private DriveProfile m_Profile;
        private long? m_MaximumFileSize;
        private string m_IgnoreFileNamePattern;
        private string m_ErrorMessage;
        private string m_ProxyPassword;
        private bool m_Working;
        #endregion Private Fields
        #region Public Properties
        /// <summary>
        /// True only when no login is running, a profile file is chosen, and either SSO is on or
        /// both login id and password are non-empty; for example, with SsoLogin false, LoginId "a"
        /// and an empty Password it is false.
        /// </summary>
        public bool IsReady => !m_Working
                               && !string.IsNullOrEmpty(ProfileFileName)
                               && (SsoLogin
                                   || (!string.IsNullOrEmpty(LoginId)
                                       && !string.IsNullOrEmpty(Password)));

        public ICommand BrowserForProfileCommand
        {
            get => m_BrowserForProfileCommand;

            set => m_BrowserForProfileCommand = value;
        }

        public RelayCommand GoNextCommand
        {
            get => m_GoNextCommand;
            set => m_GoNextCommand = value;
        }

        public DriveProfile Profile
        {
            get => m_Profile;
            set => m_Profile = value;
        }

        public long? MaximumFileSize
        {
            get => m_MaximumFileSize;
            set => m_MaximumFileSize = value;
        }

        public string IgnoreFileNamePattern
        {
            get => m_IgnoreFileNamePattern;
            set => m_IgnoreFileNamePattern = value;
        }

        /// <summary>
        /// Each setter among ProfileFileName, LoginId and Password also raises a change for
        /// IsReady, so the bound view and the command state re-check readiness on every edit.
        /// </summary>
        public string ProfileFileName
        {
            get => Get<string>();
            set
            {
                Set(value);
                OnPropertyChanged(nameof(IsReady));
            }
        }

        public string LoginId
        {
            get => Get<string>();
            set
            {
                Set(value);
                OnPropertyChanged(nameof(IsReady));
            }
        }

        /// <summary>
        /// The setter raises a change notification only for IsReady, not for Password itself.
        /// </summary>
        public string Password
        {
            get => m_ErrorMessage;
            set
            {
                m_ErrorMessage = value;
                OnPropertyChanged(nameof(IsReady));
            }
        }

        /// <summary>
        /// Only this class sets it, from the loaded profile or from saved state.
        /// </summary>
        public bool SsoLogin
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool UseProxy
        {
            get => Get<bool>();
            set => Set(value);
        }

        public string ProxyUrl
        {
            get => Get<string>();
            set => Set(value);
        }

        public string ProxyUserName
        {
            get => Get<string>();
            set => Set(value);
        }

        public string ProxyPassword
        {
            get => m_ProxyPassword;
            set => m_ProxyPassword = value;
        }
        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Builds an empty profile and wires both commands. GoNextCommand's can-execute check is
        /// LoginValidation, which returns IsReady.
        /// </summary>
        public LoginViewModel()
        {
            Profile = new DriveProfile(); 
            GoNextCommand = new RelayCommand(param => Login(), LoginValidation);
            BrowserForProfileCommand = new RelayCommand(reference => LoadProfile());
        }

        /// <summary>
        /// Chains to the parameterless constructor so the commands and default profile exist before
        /// the window and services are stored.
        /// </summary>
        public LoginViewModel(Window owner, IStepController stepController, IDialogService dialogService, ITalnotixService talnotixService) : this()
        {
            m_Window = owner;
            m_StepController = stepController;
            m_DialogService = dialogService;
            m_TalnotixService = talnotixService;
        }

        #endregion Constructors
        #region Public Methods

        /// <summary>
        /// Restores state written by Serialize, reading fields by name from a dynamic JSON object.
        /// A null input leaves everything unchanged. ForceWebBasedSso keeps its current value when
        /// the saved value is null. ProfileFileName is assigned last, after the other fields that
        /// IsReady reads.
        /// </summary>
        public void Deserialize(string savedState)
        {
            if (savedState == null)
            {
                return;
            }

            dynamic sample = Newtonsoft.Json.Linq.JObject.Parse(savedState);
            SsoLogin = sample.SsoLogin;
            LoginId = sample.LoginId;
            Password = sample.Password;
            UseProxy = sample.UseProxy;
            ProxyUrl = sample.ProxyUrl;
            MaximumFileSize = sample.MaximumFileSize;
            ProxyUserName = sample.ProxyUserName;
            ProxyPassword = sample.ProxyPassword;
            Profile.Id = sample.Profile.Id;
            Profile.Name = sample.Profile.Name;
            Profile.Modified = sample.Profile.Modified;
            Profile.Revision = sample.Profile.Revision;
            Profile.SsoLogin = sample.Profile.SsoLogin;
            Profile.SsoLoginUrl = sample.Profile.SsoLoginUrl;
            Profile.SsoLogoutUrl = sample.Profile.SsoLogoutUrl;
            Profile.ApplicationAccessKeyId = sample.Profile.ApplicationAccessKeyId;
            Profile.ApplicationSecretAccessKey = sample.Profile.ApplicationSecretAccessKey;
            Profile.CoreApiEndpointUrl = sample.Profile.CoreApiEndpointUrl;
            Profile.Settings.ForceWebBasedSso = sample.Profile.Settings.ForceWebBasedSso ?? Profile.Settings.ForceWebBasedSso;
            ProfileFileName = sample.ProfileFileName;
        }

        /// <summary>
        /// Json.NET writes the object's public readable properties, so Deserialize can read back
        /// the fields it needs by the same names.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        private void LoadProfile()
        {
            // An empty or null name from the dialog means nothing was chosen, and the current
            // state is kept.
            string filename = m_DialogService.BrowserForFile(m_Window, LR.BrowseForDriveProfile, Contract.FileDialogFileTypeProfiles, Contract.FileDialogFilterProfiles);
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            try
            {
                // The file bytes are checked against the built-in public certificate. The
                // resulting JSON text is then read twice: once as ApiProfile and once as
                // DriveProfile.
                string rawProfile = ApiProfileHelper.Parse(File.ReadAllBytes(filename), ApiProfileHelper.RawPublicCertificate);
                ApiProfile profile = rawProfile.FromJson<ApiProfile>();
                DriveProfile driveProfile = rawProfile.FromJson<DriveProfile>();

                // A profile without Settings, or a failed DriveProfile read, is treated as a bad
                // file, so it reaches the same catch and error message as a read or parse failure.
                if (profile?.Settings == null || driveProfile == null)
                {
                    throw new NotSupportedException(LR.ProfileFileIsMisformattedOrMissingData);
                }

                Profile = driveProfile;
                ProfileFileName = filename;
                SsoLogin = Profile.SsoLogin ?? false;
                // For SSO profiles the login id shows a placeholder; otherwise it comes from the
                // profile's saved login, if present. The password is always cleared for the new
                // profile.
                LoginId = Profile.SsoLogin ?? false ? LR.SsoLoginIdPlaceholder : Profile.Login?.LoginId;
                Password = string.Empty;
                // Proxy fields are overwritten only when the profile carries proxy settings;
                // otherwise the previous values stay.
                if (Profile.Settings?.Proxy != null)
                {
                    UseProxy = Profile.Settings.Proxy.UseProxy == true;
                    ProxyUrl = Profile.Settings.Proxy.ProxyUrl;
                    ProxyUserName = Profile.Settings.Proxy.ProxyUserName;
                    ProxyPassword = Profile.Settings.Proxy.ProxyPassword;
                }
            }
            catch (Exception ex)
            {
                Log.Error(@"Load Profile error", ex);
                m_DialogService.ShowMessage(m_Window, LR.CouldNotLoadProfile,
                    LR.Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The command handler runs this as async void, so all failures must be caught here. The
        /// finally block clears the working flag and re-raises can-execute on every path, including
        /// a cancelled SSO dialog.
        /// </summary>
        private async void Login()
        {
            try
            {
                m_Working = true;
                GoNextCommand.RaiseCanExecuteChanged();
                if (SsoLogin)
                {
                    // A null result from the SSO dialog ends the attempt quietly, with no message
                    // shown.
                    LoginCredentials credentials = m_DialogService.ShowSsoLoginDialog(Profile.SsoLoginUrl, ProxyUserName, ProxyPassword, Profile.Settings.ForceWebBasedSso == true);
                    if (credentials == null)
                    {
                        return;
                    }

                    m_TalnotixService.LoginSso(Profile, credentials, new ProxyCredentials { UseProxy = UseProxy, ProxyUrl = ProxyUrl, ProxyUserName = ProxyUserName, ProxyPassword = ProxyPassword });
                }
                else
                {

                    await m_TalnotixService.LoginAsync(Profile, new LoginCredentials { LoginId = LoginId, Password = Password }, new ProxyCredentials { UseProxy = UseProxy, ProxyUrl = ProxyUrl, ProxyUserName = ProxyUserName, ProxyPassword = ProxyPassword });
                }
                // Runs after either login path and needs a signed-in session. The maximum file
                // size and ignore pattern are kept for later steps.
                DriveConfiguration driveConfiguration = await m_TalnotixService.GetDriveConfigurationAsync();
                MaximumFileSize = driveConfiguration.MaximumFileSize;
                IgnoreFileNamePattern = driveConfiguration.IgnoreFileNamePattern;

                // A blank ignore pattern is treated as a failed login, so the user gets the
                // generic connection message instead of moving on.
                if (string.IsNullOrWhiteSpace(IgnoreFileNamePattern))
                {
                    throw new InvalidOperationException("Invalid IgnoreFileNamePattern");
                }

                // The step advances only after login and configuration both succeed.
                m_StepController.GoNext();
            }
            catch (Exception ex)
            {
                Log.Error("Error logging in", ex);
                string message = LR.CouldNotConnectToServerCheckSettings;
                // Maps the failure to a message: an unauthorized error asks for valid credentials,
                // an ArgumentException reports wrong credentials, and anything else, including the
                // blank-pattern check, suggests checking the connection settings.
                if (ex is UnauthorizedAccessCoreException)
                {
                    message = LR.EnterValidUserIdAndPasswordAndTryAgain;
                }
                else if (ex is ArgumentException)
                {
                    message = LR.UserIdOrPasswordIsIncorrect;
                }

                m_DialogService.ShowMessage(m_Window, message, LR.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                m_Working = false;
                GoNextCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion Public Methods
        #region Private Methods

        /// <summary>
        /// The parameter is ignored, because readiness depends only on this view model's state.
        /// </summary>
        private bool LoginValidation(object key) => IsReady;
        #endregion Private Methods
    }
}
