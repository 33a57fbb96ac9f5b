using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TelraNex
{
    /// <summary>
    /// Google sign-in through the system browser: the sign-in page redirects to a listener on this
    /// machine's loopback address, which takes the code from the redirect.
    /// </summary>
    public class GoogleAuthManager
    {
        public string GoogleBackendRedirectUri { get; }

        public GoogleAuthManager()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            GoogleBackendRedirectUri = "http://127.0.0.1:" + port + "/";
        }

        /// <summary>
        /// Listens from the call on, and returns the redirect's code; null when it brings none or the
        /// wait is cancelled.
        /// </summary>
        public async Task<string> WaitForAuthCodeAsync(CancellationToken cancellationToken)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(GoogleBackendRedirectUri);
            listener.Start();
            using (cancellationToken.Register(listener.Stop))
            {
                try
                {
                    var context = await listener.GetContextAsync();
                    string code = context.Request.QueryString["code"];
                    byte[] page = Encoding.UTF8.GetBytes("<html><body>You can close this window and return to TelraNex.</body></html>");
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                    return code;
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    return null;
                }
                finally
                {
                    listener.Close();
                }
            }
        }

        public void OpenBrowser()
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = TelraNexApi.BaseUrl + "auth/google?redirect_uri=" + Uri.EscapeDataString(GoogleBackendRedirectUri),
                UseShellExecute = true
            });
        }
    }
}
