// Stand-in for Dropbox.Api's OAuth helper (the package is not served here). It builds the
// authorize address of the token flow and reads the token back from the redirect's fragment.
using System;
using System.Collections.Generic;

namespace Dropbox.Api
{
    public enum OAuthResponseType
    {
        Token,
        Code
    }

    public class OAuth2Response
    {
        public string AccessToken { get; set; }
        public string Uid { get; set; }
        public string State { get; set; }
    }

    public static class DropboxOAuth2Helper
    {
        /// <summary>Where the authorize page is served; a setting may point it elsewhere.</summary>
        public static string AuthorizeBase = "https://www.dropbox.com/oauth2/authorize";

        public static Uri GetAuthorizeUri(OAuthResponseType oauthResponseType, string clientId, Uri redirectUri, string state = null)
        {
            string query = "response_type=" + (oauthResponseType == OAuthResponseType.Token ? "token" : "code")
                + "&client_id=" + Uri.EscapeDataString(clientId ?? string.Empty)
                + "&redirect_uri=" + Uri.EscapeDataString(redirectUri.ToString());
            if (!string.IsNullOrEmpty(state))
                query += "&state=" + Uri.EscapeDataString(state);
            return new Uri(AuthorizeBase + "?" + query);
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
