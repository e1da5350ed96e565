// Stands in for Microsoft.ServiceModel.Samples.CustomToken, the WCF sample library that sends a
// WS-Security username token (no registry serves it). Only what the ONVIF client uses: the user's
// login (UsernameInfo), the client credentials that carry it (UsernameClientCredentials) and the
// token parameters that put a wsse:UsernameToken into a security binding (UsernameTokenParameters).
// The token itself is WCF's own user name token, built from the credentials' UserName.
using System.ServiceModel.Description;
using System.ServiceModel.Security.Tokens;

namespace Microsoft.ServiceModel.Samples.CustomToken
{
    /// <summary>
    /// A user name and password.
    /// </summary>
    public class UsernameInfo
    {
        public UsernameInfo(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; }

        public string Password { get; }
    }

    /// <summary>
    /// Client credentials that hand the username token provider the given login.
    /// </summary>
    public class UsernameClientCredentials : ClientCredentials
    {
        public UsernameClientCredentials(UsernameInfo usernameInfo)
        {
            UsernameInfo = usernameInfo;
            UserName.UserName = usernameInfo.Username;
            UserName.Password = usernameInfo.Password;
        }

        protected UsernameClientCredentials(UsernameClientCredentials other)
            : base(other)
        {
            UsernameInfo = other.UsernameInfo;
        }

        public UsernameInfo UsernameInfo { get; }

        protected override ClientCredentials CloneCore()
        {
            return new UsernameClientCredentials(this);
        }
    }

    /// <summary>
    /// Asks the security binding for a username token (sent as wsse:UsernameToken).
    /// </summary>
    public class UsernameTokenParameters : UserNameSecurityTokenParameters
    {
        public UsernameTokenParameters()
        {
        }

        protected UsernameTokenParameters(UsernameTokenParameters other)
            : base(other)
        {
        }

        protected override SecurityTokenParameters CloneCore()
        {
            return new UsernameTokenParameters(this);
        }
    }
}
