using Android.App;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Autofac;
using brabeRex.Android.Core.NanoApps;
using brabeRex.Android.Core.ViewControls;
using brabeRex.Core.Interfaces;

namespace brabeRex.Android.Activities
{
    /// <summary>
    /// Shows a portal or bundled page, joined to the app through the JavaScript interface.
    /// </summary>
    [Activity(Label = "WebActivity", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class WebActivity : ActivityBase
    {
        private ProgressBar Progress { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.WebLayout);

            Progress = FindViewById<ProgressBar>(Resource.Id.webProgress);
            Progress.Visibility = ViewStates.Gone;

            var webView = FindViewById<WebView>(Resource.Id.webView);
            webView.Settings.JavaScriptEnabled = true;
            webView.SetWebViewClient(BraberexApplication.Container.Resolve<WebClient>());
            // Resolved from the container so that its services are autowired.
            var jsInterface = BraberexApplication.Container.Resolve<JsInterface>(
                new TypedParameter(typeof(IUiCommands), this),
                new TypedParameter(typeof(WebView), webView));
            webView.AddJavascriptInterface(jsInterface, "Android");
            webView.LoadUrl(Intent.GetStringExtra("url"));
        }

        /// <summary>
        /// Ok tells the main screen that the stored vignettes may have changed.
        /// </summary>
        public override void NavigateHome()
        {
            SetResult(Result.Ok);
            Finish();
        }

        public override void ShowProgressBar()
        {
            RunOnUiThread(() => Progress.Visibility = ViewStates.Visible);
        }

        public override void HideProgressBar()
        {
            RunOnUiThread(() => Progress.Visibility = ViewStates.Gone);
        }
    }
}
