using System;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace TelraNex
{
    /// <summary>
    /// Shows one of the embedded pages in a window's WebView2: requests to the app's origin are
    /// answered from the embedded files, and the page's messages go to the UiBridge.
    /// </summary>
    public static class WebViewHost
    {
        private const string AppOrigin = "https://telranex.app/";

        public static async Task ShowPageAsync(WebView2 webView, string page)
        {
            webView.CreationProperties = new CoreWebView2CreationProperties
            {
                UserDataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TelraNex", "WebView2")
            };
            await webView.EnsureCoreWebView2Async();
            CoreWebView2 core = webView.CoreWebView2;

            core.AddWebResourceRequestedFilter(AppOrigin + "*", CoreWebView2WebResourceContext.All);
            core.WebResourceRequested += (sender, e) =>
            {
                var asset = new AssetManager(new Uri(e.Request.Uri).AbsolutePath);
                var content = asset.getAssetStream();
                e.Response = content == null
                    ? core.Environment.CreateWebResourceResponse(null, 404, "Not Found", "")
                    : core.Environment.CreateWebResourceResponse(content, 200, "OK", asset.getHeaders());
            };
            core.WebMessageReceived += UiBridge.Instance.OnWebMessageReceived;

            core.Navigate(AppOrigin + page);
        }
    }
}
