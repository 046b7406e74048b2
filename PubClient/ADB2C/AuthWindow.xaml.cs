/*
 * Gives MSAL an embedded browser for interactive sign-in. EmbeddedCustomWebUi opens a modal
 * AuthWindow on the owner's dispatcher and hands it a TaskCompletionSource, which the window
 * completes with the redirect URI, an error or a cancellation. The window waits for WebViewWrapper
 * to raise WebView2Loaded, then creates a WebView2 environment in the cache folder from Utils. It
 * navigates to the authorization URI and checks each navigation for the redirect URI. Closing the
 * window by any route tries to cancel the source, which has no effect once a result or error was
 * set.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using PubClient.Controls;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;

namespace PubClient.ADB2C
{
    public partial class AuthWindow : Window
    {
        private readonly Uri _authorizationUri;
        private readonly Uri _redirectUri;
        private readonly TaskCompletionSource<Uri> _taskCompletionSource;
        private readonly CancellationToken _cancellationToken;
        private CancellationTokenRegistration _cancellationRegistration;

        public AuthWindow(Uri authorizationUri, Uri redirectUri, TaskCompletionSource<Uri> taskCompletionSource, CancellationToken cancellationToken)
        {
            InitializeComponent();
            _authorizationUri = authorizationUri;
            _redirectUri = redirectUri;
            _taskCompletionSource = taskCompletionSource;
            _cancellationToken = cancellationToken;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            webViewWrapper.WebView2Loaded += WebViewWrapper_WebView2Loaded;
        }

        private async void WebViewWrapper_WebView2Loaded(object sender, EventArgs e)
        {
            // Registered only once the browser is ready; if the window closes earlier,
            // Window_Closed disposes a default registration, which does nothing.
            _cancellationRegistration = _cancellationToken.Register(() =>
            {
                _taskCompletionSource.SetCanceled();
            });

            string cachePath = Utils.GetWebViewCachePath();
            // Non-exclusive access lets other WebView2 instances use the same user data folder at
            // the same time.
            var env = await CoreWebView2Environment.CreateAsync(null, cachePath,
                new CoreWebView2EnvironmentOptions()
                {
                    ExclusiveUserDataFolderAccess = false
                });

            WebView2 webView = (WebView2)sender;
            await webView.EnsureCoreWebView2Async(env);
            webView.CoreWebView2.Settings.AreDevToolsEnabled = App.Current.appConfig.ShowDevTools;
            if (App.Current.appConfig.ShowDevTools)
            {
                webView.CoreWebView2.OpenDevToolsWindow();
            }
            webView.NavigationStarting += WebView_NavigationStarting;
            webView.NavigationCompleted += WebView_NavigationCompleted;
            webView.CoreWebView2.Navigate(_authorizationUri.ToString());
        }

        private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Prefix match on the full redirect URI string; every other navigation, including the
            // sign-in pages themselves, proceeds untouched.
            if (!e.Uri.StartsWith(_redirectUri.ToString()))
            {
                return;
            }

            var uri = new Uri(e.Uri);
            var queryNameValuePairs = HttpUtility.ParseQueryString(uri.Query);
            // A redirect such as the redirect URI plus ?code=x&state=y completes with that URI;
            // one without a code key completes with an exception carrying the error and
            // error_description values, which read as empty text when absent.
            if (queryNameValuePairs.AllKeys.Any(x => x == "code"))
            {
                // success
                _taskCompletionSource.SetResult(uri);
            }
            else
            {
                // xyz.onmicrosoft.com has no privilege, which can be solved by activating a privileged admin account
                _taskCompletionSource.SetException(new Exception(
                    "An error occurred, error: " + queryNameValuePairs.Get("error") + ", error_description: " + queryNameValuePairs.Get("error_description")));
            }

            // Closing runs Window_Closed, whose TrySetCanceled is then a no-op since the source
            // already holds a result or exception.
            Close();
        }

        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // hide the page scrollbars
            var browser = (WebView2)sender;
            if (e.IsSuccess)
            {
                // Setting overflow to scroll keeps the page scrollable while the injected
                // ::-webkit-scrollbar rule hides the bars; the script is not awaited and runs only
                // after a successful navigation.
                browser.ExecuteScriptAsync("document.querySelector('body').style.overflow='scroll';" + "\r\n" +
                                           "var style=document.createElement('style');" + "\r\n" +
                                           "style.type='text/css';" + "\r\n" +
                                           "style.innerHTML='::-webkit-scrollbar{display:none}';" + "\r\n" +
                                           "document.getElementsByTagName('body')[0].appendChild(style);");
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _taskCompletionSource.TrySetCanceled();
            _cancellationRegistration.Dispose();
        }
    }

    internal class EmbeddedCustomWebUi : Microsoft.Identity.Client.Extensibility.ICustomWebUi
    {
        private readonly Window _owner;

        public EmbeddedCustomWebUi(Window owner)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
        }

        public Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<Uri>();

            // Invoke blocks until ShowDialog returns, so by the time the task is handed back the
            // window has already closed.
            _owner.Dispatcher.Invoke(() =>
            {
                var authWindow = new AuthWindow(authorizationUri, redirectUri, tcs, cancellationToken)
                {
                    Owner = _owner,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                authWindow.ShowDialog();
            });

            return tcs.Task;
        }
    }
}
