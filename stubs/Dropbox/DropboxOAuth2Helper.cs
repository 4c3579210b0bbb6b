// Stand-in for Dropbox.Api's OAuth helper (the package is not served here). No sign-in service
// exists here: the authorize address of the token flow leads straight back to the redirect address
// with a new token for the local-folder storage of DropboxClient, and the token is read back from
// the redirect's fragment as the real flow does.
using System;
using System.Collections.Generic;

namespace Dropbox.Api
{
    public enum OAuthResponseType
    {
        Token
    }

    public class OAuth2Response
    {
        public string AccessToken { get; set; }
        public string Uid { get; set; }
        public string State { get; set; }
    }

    public static class DropboxOAuth2Helper
    {
        public static Uri GetAuthorizeUri(OAuthResponseType oauthResponseType, string clientId, Uri redirectUri, string state = null)
        {
            return new Uri(redirectUri.GetLeftPart(UriPartial.Path) + "#access_token=" + Guid.NewGuid().ToString("N") +
                           "&uid=" + Uri.EscapeDataString(Environment.UserName) + "&state=" + Uri.EscapeDataString(state ?? string.Empty));
        }

        /// <summary>Throws ArgumentException when the fragment holds no access token.</summary>
        public static OAuth2Response ParseTokenFragment(Uri redirectedUri)
        {
            string fragment = redirectedUri.Fragment;
            if (string.IsNullOrEmpty(fragment))
                throw new ArgumentException("The redirect address has no fragment.", "redirectedUri");

            var values = new Dictionary<string, string>();
            foreach (string pair in fragment.TrimStart('#').Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    values[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }

            string token;
            if (!values.TryGetValue("access_token", out token) || string.IsNullOrEmpty(token))
                throw new ArgumentException("The redirect address holds no access token.", "redirectedUri");

            string uid, state;
            values.TryGetValue("uid", out uid);
            values.TryGetValue("state", out state);
            return new OAuth2Response { AccessToken = token, Uid = uid, State = state };
        }
    }
}
