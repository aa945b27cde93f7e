/*
 * Lets JavaScript running in a WebView call native code: each method marked [Export] and
 * [JavascriptInterface] can be called from page script and answers with a plain string such as
 * JSON, a flag word or an empty string. UI requests go to IUiCommands, and storage and settings
 * questions go to the injected services. SQL work goes to IDbService, where connectSync must run
 * first to get the token that executeQuerySync and executeSelectQuerySync expect. Results that
 * arrive later, from confirmation alerts or the date picker, return to the page through
 * LoadJavascript, which runs script in the WebView on the UI thread.
 */
namespace brabeRex.Android.Core.NanoApps
{
    #region Using

    using global::Android.Content;
    using global::Android.Content.PM;
    using global::Android.Net;
    using global::Android.OS;
    using global::Android.Webkit;

    using brabeRex.Core.Enums;
    using brabeRex.Core.Helpers;
    using brabeRex.Core.Interfaces;

    using Java.Interop;

    using Newtonsoft.Json;

    using System;
    #endregion Using

    #region JsInterface

    public class JsInterface : Java.Lang.Object, Java.Lang.IRunnable
    {
        #region Properties

        /// <summary>
        /// Only Commands and WebView are set by the constructor. This and the other service
        /// properties must be assigned before script calls a method that uses them, because those
        /// methods read them directly.
        /// </summary>
        public INetworkService NetworkService { get; set; }

        public IDeviceService DeviceService { get; set; }

        public IUserService UserService { get; set; }

        public IDbService DbService { get; set; }

        public IApplicationSettingsService Settings { get; set; }

        public IUrlService UrlService { get; set; }

        private IUiCommands Commands { get; set; }

        private WebView WebView { get; set; }

        #endregion

        #region Ctor

        public JsInterface(IUiCommands commands, WebView webView)
        {
            Commands = commands;
            this.WebView = webView;
        }

        #endregion

        #region Public members

        public void Run()
        {
        }

        [Export]
        [JavascriptInterface]
        public string navigateHome()
        {
            // With no Commands the call is ignored, and the empty string is returned either way.
            if (Commands != null)
            {
                Commands.NavigateHome();
            }

            return string.Empty;
        }

        [Export]
        [JavascriptInterface]
        public string getLinkForMobile()
        {
            if (this.NetworkService.Status != NetworkStatus.NotReachable)
            {
                return this.UrlService.GetMobileUrl(this.Commands);
            }

            return string.Empty;
        }

        #region System Functions

        [Export]
        [JavascriptInterface]
        public string GetOSVersionSync()
        {
            return Build.VERSION.Release;
        }

        [Export]
        [JavascriptInterface]
        public string GetOSLanguageSync()
        {
            return Commands.GetLocalString(Resource.String.app_language);
        }

        [Export]
        [JavascriptInterface]
        public string getNewChangeVignetteFlowSync()
        {
            // bool.ToString yields "True" or "False" with a capital letter; the stored preference
            // defaults to false, so an unset flag answers "False".
            return this.UserService.GetNewChangeVignetteFlow().ToString();
        }

        [Export]
        [JavascriptInterface]
        public string getDeviceCategory()
        {
            if (this.DeviceService.IsTablet)
            {
                return "tablet";
            }

            return "phone";
        }

        [Export]
        [JavascriptInterface]
        public string getConnectionStatusSync()
        {
            if (this.NetworkService.Status == NetworkStatus.NotReachable)
            {
                return "NotReachable";
            }

            return "Reachable";
        }

        [Export]
        [JavascriptInterface]
        public string getAppVersionSync()
        {
            // Settings.AppVersion joins the package version name and the current URL environment
            // with a space.
            if (this.DeviceService == null || this.Commands == null)
            {
                return string.Empty;
            }

            return this.Settings.AppVersion;
        }
        [Export]
        [JavascriptInterface]
        public string getErrorNumberSync() => "0";

        [Export]
        [JavascriptInterface]
        public string getUserInfo()
        {
            var userInfo = this.UserService.GetUserInfo();
            // These three numbers are blanked only in the returned object. GetUserInfo builds a
            // new object from preferences on each call, so the stored number is unchanged.
            if (userInfo.PhoneNumber == "+5551113332227771" || userInfo.PhoneNumber == "+5551113332227772" || userInfo.PhoneNumber == "+5551113332227773")
            {
                userInfo.PhoneNumber = string.Empty;
            }

            return JsonConvert.SerializeObject(userInfo);
        }

        [Export]
        [JavascriptInterface]
        public void saveUserEmail(string email)
        {
            this.UserService.SaveUserMail(email);
        }

        #endregion

        #region Unused System Functions Which might be implemented

        # region Unused

        [Export]
        [JavascriptInterface]
        public string getVersionSync()
        {
            return "0";
        }

        #endregion 

        #endregion

        [Export]
        [JavascriptInterface]
        public void showAlert(string title, string text)
        {
            if (Commands != null)
            {
                Commands.ShowAlert(title, text, null);
            }
        }

        [Export]
        [JavascriptInterface]
        public void showAlertModal(string title, string text, string onConfirm)
        {
            if (Commands != null)
            {
                // Only the exact value "isFinishCallback" attaches a callback that navigates home;
                // null or any other value shows a plain alert.
                if (onConfirm != null && onConfirm == "isFinishCallback")
                {
                    Commands.ShowAlert(title, text, () => { this.Commands.NavigateHome(); });
                }
                else
                {
                    Commands.ShowAlert(title, text, null);
                }
            }
        }

        [Export]
        [JavascriptInterface]
        public void confirmationAlert(string title, string text, string onConfirm, string onCancel)
        {
            // Title and text are converted from HTML to plain text first. onConfirm and onCancel
            // are passed on together with LoadJavascript, which Commands can use to run script in
            // the page.
            this.Commands.ProcessConfirmationAlertAsync(global::Android.Text.Html.FromHtml(title).ToString(), global::Android.Text.Html.FromHtml(text).ToString(), onConfirm, onCancel, this.LoadJavascript);
        }

        [Export]
        [JavascriptInterface]
        public void showDatePicker(string date, string minDate, string maxDate, string callbackFunctionName)
        {
            // The parse results are ignored, so the picker receives whatever values the helper
            // leaves. Only the culture detected from date is passed on; the cultures from minDate
            // and maxDate are discarded.
            DateTimeHelper.TryConvertUnknownDateToDateTime(date, out var dateTime, out var culture);
            DateTimeHelper.TryConvertUnknownDateToDateTime(minDate, out var minDateTime, out _);
            DateTimeHelper.TryConvertUnknownDateToDateTime(maxDate, out var maxDateTime, out _);
            this.Commands.ShowDatePicker(dateTime, minDateTime, maxDateTime, callbackFunctionName, culture, this.LoadJavascript);
        }

        [Export]
        [JavascriptInterface]
        public void downloadPDF(string fileName, string url)
        {
            this.Commands.DownloadPDF(fileName, url);
        }

        /// <summary>
        /// JavascriptInterface methods run on a WebView background thread, but the WebView must be
        /// used on the UI thread, so the script is posted through the Activity. The context from
        /// Commands must be an Activity for the cast to succeed, and ClearFocus follows each load.
        /// </summary>
        private void LoadJavascript(string javascript)
        {
            (this.Commands.GetContext() as global::Android.App.Activity).RunOnUiThread(() =>
            {
                this.WebView.LoadUrl(javascript);
                this.WebView.ClearFocus();
            });
        }

        #region Database handling

        [Export]
        [JavascriptInterface]
        public string connectSync()
        {
            return DbService.Connect(Settings.SelectedNanoApp);
        }

        [Export]
        [JavascriptInterface]
        public string executeQuerySync(string DBToken, string query)
        {
            return DbService.ExecuteQuery(DBToken, query);
        }

        [Export]
        [JavascriptInterface]
        public string executeSelectQuerySync(string DBToken, string query)
        {
            var result = DbService.ExecuteSelectQuery(DBToken, query);
            // DbService puts "OK" in front of successful results, and it is stripped here so the
            // page gets bare JSON: "OK[{...}]" becomes "[{...}]". Error texts pass through
            // unchanged.
            if (result.StartsWith("OK"))
            {
                return result.Substring(2);
            }
            else
            {
                return result;
            }
        }

        #endregion

        #region Full Carrie Methods

        [Export]
        [JavascriptInterface]
        public string fullCarrieExtension()
        {
            // There are three states: "hidden" when the extension is off, otherwise "true" or
            // "false" according to FullFeatureEnabled.
            if (Settings.ExtensionEnabled)
            {
                if (!Settings.FullFeatureEnabled)
                {
                    return "false";
                }
                else
                {
                    return "true";
                }
            }
            else
            {
                return "hidden";
            }
        }

        #endregion

        #region ProgressDialogHandling

        [Export]
        [JavascriptInterface]
        public void showProgressDialogSync(string title, string text)
        {
            // Title and text are not shown; the call only toggles the generic progress bar. With
            // no Commands, both progress calls do nothing.
            if (Commands != null)
            {
                Commands.ShowProgressBar();
            }
        }

        [Export]
        [JavascriptInterface]
        public void dismissProgressDialogSync()
        {
            if (Commands != null)
            {
                Commands.HideProgressBar();
            }
        }

        #endregion

        #endregion
    }

    #endregion JsInterface

}
