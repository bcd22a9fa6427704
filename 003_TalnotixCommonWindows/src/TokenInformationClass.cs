namespace Talnotix.Common.Windows
{
    /// <summary>
    /// The token information classes ProcessHelper queries (TOKEN_INFORMATION_CLASS).
    /// </summary>
    public enum TokenInformationClass
    {
        /// <summary>TokenUser: the user's SID.</summary>
        TokenUser = 1,

        /// <summary>TokenStatistics: its AuthenticationId is the logon session of the token.</summary>
        TokenLogonAuthenticationId = 10
    }
}
