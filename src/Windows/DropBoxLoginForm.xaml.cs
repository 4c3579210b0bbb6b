/*
 * Runs a Dropbox OAuth2 token-flow sign-in inside an embedded browser and exposes the outcome
 * through its properties. The constructor queues Start on the dispatcher, which creates a random
 * state value, builds the authorize URI and navigates to it. BrowserNavigating ignores every
 * navigation until one reaches the redirect address. It then parses the token fragment, checks the
 * state, stores the token and user id, and sets Result. Once the redirect is seen, the window
 * cancels that navigation and closes whether parsing worked, failed or the state did not match.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Dropbox.Api;

namespace BRADEZO.Windows
{
    /// <summary>
    /// Interaction logic for DropBoxLoginForm.xaml
    /// </summary>
    public partial class DropBoxLoginForm : Window
    {
        private const string RedirectUri = "https://www.redirect-host.example";

        private string oauth2State;

        public bool finishedOk { get; set; }
        public DropBoxLoginForm(string appKey)
        {
            InitializeComponent();

            // Start is queued rather than called so it runs after construction, once the
            // dispatcher is free.
            Dispatcher.BeginInvoke(new Action<string>(Start), appKey);
        }

        public string AccessToken { get; private set; }
        public string UserId { get; private set; }

        public bool Result { get; private set; }

        private void Start(string appKey)
        {
            // The "N" format gives 32 hex digits without hyphens; the value is kept so the
            // redirect can be matched to this request.
            oauth2State = Guid.NewGuid().ToString("N");
            var authorizeUri = DropboxOAuth2Helper.GetAuthorizeUri(OAuthResponseType.Token, appKey, new Uri(RedirectUri), state: oauth2State);
            Browser.Navigate(authorizeUri);
        }

        private void BrowserNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {

            // Only URIs with this prefix, compared case-insensitively, carry the token fragment;
            // sign-in pages and other steps pass through untouched.
            if (!e.Uri.ToString().StartsWith(RedirectUri, StringComparison.OrdinalIgnoreCase))
            {
                // we need to ignore these navigations
                return;
            }

            try
            {
                var result = DropboxOAuth2Helper.ParseTokenFragment(e.Uri);
                // Returning here still runs the finally block, so on a mismatch the window closes
                // with Result left false.
                if (result.State != oauth2State)
                {
                    // The state in the response doesn't match the state in the request.
                    return;
                }

                AccessToken = result.AccessToken;
                UserId = result.Uid;

                Result = true;
            }
            catch (ArgumentException)
            {
            }
            finally
            {
                // Runs on success, state mismatch and parse failure alike, so callers must check
                // Result rather than finishedOk to learn whether a token was obtained.
                finishedOk = true;
                e.Cancel = true;
                Close();
            }
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CloseCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
        }
    }
}
