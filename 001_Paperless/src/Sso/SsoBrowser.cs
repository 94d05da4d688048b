/*
 * Runs the interactive part of an OpenID Connect login in the system browser. It listens on the
 * callback address with HttpListener, opens the start URL and shows a blocking modal with Cancel
 * and Reopen buttons. It then waits for the browser's single callback request. On callback it
 * brings the main window forward, serves a localized completion page and returns the request URL
 * to the OIDC client. Cancellation stops the listener and yields a Timeout result.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Duende.IdentityModel.OidcClient.Browser;
using Peak.Tools;
using Peak.Tools.Logger;
using Obberio.Properties;
using UIUtilities;
using UIUtilities.Alerts;
using UIUtilities.ModalManagement;

namespace Obberio.Sso
{
    public class SsoBrowser : ISsoBrowser, IBrowser
    {
        /// <summary>
        /// The authenticator passes this as the OIDC redirect URI, so the provider sends the
        /// browser back to the local listener.
        /// </summary>
        public string RedirectUri => Constants.RedirectUri;

        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            // Used for the first launch and for the modal's Reopen button; UseShellExecute hands
            // the URL to the default browser instead of treating it as an executable path.
            void OpenInDefaultBrowser()
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(options.StartUrl)
                {
                    UseShellExecute = true,
                });
            }

            using var listener = new HttpListener();
            using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // Cancelling either the caller's token or the linked source stops the listener, which
            // makes the pending GetContextAsync throw. That is the only way the wait is
            // interrupted, since no token is passed to it.
            using var registration = linkedTokenSource.Token.Register(listener.Stop);

            void CancelLinkedTokenSource()
            {
                try
                {
                    // The Cancel button may be pressed after this method has returned and disposed
                    // the source, so the disposal exception is ignored.
                    linkedTokenSource.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }
            }

            // True when interaction was disabled on entry; it is switched on so the modal's
            // buttons respond, and switched back off in finally.
            var hadInteractionEnabled = !UIThreadHandler.InteractionEnabled;
            if (hadInteractionEnabled)
            {
                UIThreadHandler.InteractionEnabled = true;
            }

            try
            {
                var endUrl = options.EndUrl;
                if (!endUrl.EndsWith("/"))
                    endUrl = endUrl + "/";

                listener.Prefixes.Add(endUrl);

                try
                {
                    // Fails when the port is already taken or the prefix cannot be registered;
                    // this is returned as an error result instead of thrown.
                    listener.Start();
                }
                catch (HttpListenerException e)
                {
                    Logger.Log($"SSO browser: could not listen on {endUrl}", e);
                    return new BrowserResult
                    {
                        ResultType = BrowserResultType.UnknownError,
                        Error = Resources.SsoBrowserPortUnavailable,
                    };
                }

                // Cancel cancels the linked source and closes the modal; Reopen launches the
                // browser again and keeps the modal open.
                var alertSettings =
                    new AlertSettings(Resources.SsoBrowserOpeningTitle, Resources.SsoBrowserOpeningMessage,
                        Fa.Solid.Globe)
                    {
                        LeftButtonText = Resources.Cancel,
                        LeftButtonIcon = Fa.Solid.Circlexmark,
                        LeftButtonAction = CancelLinkedTokenSource,
                        HideModalAfterLeftButtonClick = true,
                        RightButtonText = Resources.Reopen,
                        RightButtonIcon = Fa.Solid.Globe,
                        RightButtonAction = OpenInDefaultBrowser,
                        HideModalAfterRightButtonClick = false,
                    };
                UIThreadHandler.Post(() => { Alert.ShowBlockingModal(alertSettings); });

                OpenInDefaultBrowser();

                // Completes on the first request under the prefix, whatever its sub-path or query
                // string.
                var context = await listener.GetContextAsync().ConfigureAwait(false);
                
                //Bring main window to front
                UIThreadHandler.Post(() =>
                {
                    // The modal is hidden first, and only then is the main window restored from
                    // minimized and activated.
                    ModalContainer.Instance.HideModal(() =>
                    {
                        var windows = System.Windows.Application.Current.MainWindow;
                        if (windows == null) return; //this should never happen

                        // Restore from minimized state
                        if (windows.WindowState == System.Windows.WindowState.Minimized)
                        {
                            windows.WindowState = System.Windows.WindowState.Normal;
                        }

                        windows.Activate();
                        
                        // Additional step to force window to front above other applications
                        windows.Topmost = true;
                        // Briefly setting Topmost lifts the window above other applications
                        // without leaving it pinned there.
                        windows.Topmost = false;
                        
                        windows.Focus();
                    });
                });

                var uiCulture = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                // Resource strings are HTML-encoded before being placed in the page, and the UI
                // culture sets the page's lang attribute.
                var titleEncoded = WebUtility.HtmlEncode(Resources.SsoAuthCompleteTitle);
                var messageEncoded = WebUtility.HtmlEncode(Resources.SsoAuthCompleteMessage);

                var responseHtml = $@"<!DOCTYPE html>
<html lang=""{uiCulture}"">
<head>
    <meta charset=""utf-8"">
    <title>Paperless</title>
    <style>
        body {{ font-family: -apple-system, BlinkMacSystemFont, ""Segoe UI"", Roboto, sans-serif;
               display: flex; align-items: center; justify-content: center;
               height: 100vh; margin: 0; background: #f5f5f5; color: #333; }}
        .card {{ background: white; padding: 48px 56px; border-radius: 8px;
                box-shadow: 0 2px 12px rgba(0,0,0,0.08); text-align: center; max-width: 420px; }}
        .check {{ font-size: 64px; color: #4caf50; line-height: 1; margin-bottom: 16px; }}
        h1 {{ margin: 0 0 12px; font-size: 22px; font-weight: 600; color: #2e7d32; }}
        p {{ margin: 0; color: #666; font-size: 15px; }}
    </style>
</head>
<body>
    <div class=""card"">
        <div class=""check"">✓</div>
        <h1>{titleEncoded}</h1>
        <p>{messageEncoded}</p>
    </div>
</body>
</html>";

                var responseBytes = System.Text.Encoding.UTF8.GetBytes(responseHtml);
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.ContentLength64 = responseBytes.Length;
                await context.Response.OutputStream
                    .WriteAsync(responseBytes, linkedTokenSource.Token)
                    .ConfigureAwait(false);
                context.Response.Close();

                // The full callback URL, including its query string, is what the OIDC client
                // parses for the authorization response.
                return new BrowserResult
                {
                    ResultType = BrowserResultType.Success,
                    Response = context.Request.Url.ToString(),
                };
            }
            catch (Exception) when (linkedTokenSource.IsCancellationRequested)
            {
                // Any exception after cancellation, including the one from the stopped listener,
                // is reported as Timeout; this is the path the Cancel button takes.
                UIThreadHandler.Post(() => ModalContainer.Instance.HideModal());
                return new BrowserResult { ResultType = BrowserResultType.Timeout };
            }
            catch (Exception e)
            {
                // Other failures also close the modal, and they return a generic error.
                Logger.Log("SSO browser: interactive login failed", e);
                UIThreadHandler.Post(() => ModalContainer.Instance.HideModal());
                return new BrowserResult
                {
                    ResultType = BrowserResultType.UnknownError,
                    Error = Resources.UnexpectedError,
                };
            }
            finally
            {
                if (hadInteractionEnabled)
                {
                    // Restores the disabled state seen on entry, whichever path returned.
                    UIThreadHandler.InteractionEnabled = false;
                }
            }
        }

        private static class Constants
        {
            /// <summary>
            /// Fixed local port. If another process holds it, Start fails and the port-unavailable
            /// error is returned.
            /// </summary>
            public const string RedirectUri = "http://localhost:7890/callback";
        }
    }
}
