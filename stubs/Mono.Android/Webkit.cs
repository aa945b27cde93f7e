// Stand-in for Xamarin's Android.Webkit. No browser engine runs: LoadUrl fetches the page (an asset
// or over http) and calls the client's page callbacks; a javascript: URL is recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Android.Webkit
{
    /// <summary>
    /// Imitates a web view with no engine: a load posts the page-started callback, reads the asset
    /// or downloads the URL on a worker task, then posts the outcome back, dropped if Url changed
    /// meanwhile. The text lands in Page, and an HTTP error status loads its body with no error
    /// callback, where Android also reports it through OnReceivedHttpError.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute { }

    public enum ClientError { Connect = -6, FileNotFound = -14 }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
    }

    public class WebView : Views.View
    {
        private const string AssetPrefix = "file:///android_asset/";
        private WebViewClient client = new WebViewClient();

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();
        public string Url { get; private set; }
        public string Page { get; private set; }
        public List<string> Scripts { get; } = new List<string>();

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => JavascriptInterfaces[interfaceName] = obj;

        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:"))
            {
                Host.OnUi(() => Scripts.Add(url));
                return;
            }
            Host.OnUi(() =>
            {
                Url = url;
                Page = null;
                client.OnPageStarted(this, url, null);
            });
            Task.Run(() =>
            {
                string page = null, error = null;
                try { page = Fetch(url); }
                catch (Exception e) { error = e.Message; }
                Host.Post(() =>
                {
                    if (Url != url) return;
                    if (error != null) client.OnReceivedError(this, url.StartsWith(AssetPrefix) ? ClientError.FileNotFound : ClientError.Connect, error, url);
                    else Page = page;
                    client.OnPageFinished(this, url);
                });
            });
        }

        private string Fetch(string url)
        {
            if (url.StartsWith(AssetPrefix))
                using (var reader = new StreamReader(Context.Assets.Open(url.Substring(AssetPrefix.Length))))
                    return reader.ReadToEnd();
            if (Host.Connection == null) throw new WebException("net::ERR_INTERNET_DISCONNECTED");
            try
            {
                using (var web = new System.Net.WebClient()) return web.DownloadString(url);
            }
            catch (WebException e) when (e.Response != null)
            {
                using (var reader = new StreamReader(e.Response.GetResponseStream())) return reader.ReadToEnd();
            }
        }
    }
}
