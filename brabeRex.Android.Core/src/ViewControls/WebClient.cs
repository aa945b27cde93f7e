/*
 * Ties a WebView's page lifecycle to its screen. When a page starts loading, the progress bar is
 * shown; when it finishes, the bar is hidden. Both go through IUiCommands, and only when the
 * view's context implements it. When a load fails, the view is sent to the error page URL that
 * UrlService supplies.
 */
namespace brabeRex.Android.Core.ViewControls
{
    #region Using

    using global::Android.Graphics;
    using global::Android.Webkit;

    using brabeRex.Core.Interfaces;

    #endregion Using

    /// <summary>
    /// The web screen's client: progress while a page loads, the error page where one fails.
    /// </summary>
    public class WebClient : WebViewClient
    {
        public IUrlService UrlService { get; set; }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            (view.Context as IUiCommands)?.ShowProgressBar();
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            (view.Context as IUiCommands)?.HideProgressBar();
        }

        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
            base.OnReceivedError(view, errorCode, description, failingUrl);
            // UrlService must be assigned before any load error, or this line throws; a context
            // without IUiCommands reaches GetErrorUrl as null.
            view.LoadUrl(this.UrlService.GetErrorUrl(view.Context as IUiCommands));
        }
    }
}
