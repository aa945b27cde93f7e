/*
 * Shared base activity that applies the user's preferred language, window style and orientation
 * before each screen is built, and carries the UI commands a hosted web page relies on. Date
 * pickers and confirmation dialogs answer the page by building a "javascript:(...)" string and
 * passing it to a loadUrl delegate supplied by the caller, so the page's named callback receives
 * the result. Dialog work is moved onto the UI thread with RunOnUiThread, so these methods can be
 * called from background threads. PDFs are downloaded into the app's private files directory and
 * opened through a chooser, using a FileProvider content URI where one can be built.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Autofac;
using Com.Wdullaer.Materialdatetimepicker.Date;
using brabeRex.Android.Core;
using brabeRex.Android.Core.Extensions;
using brabeRex.Core.Enums;
using brabeRex.Core.Helpers;
using brabeRex.Core.Interfaces;
using Java.IO;
using Java.Util;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using DatePickerDialog = Com.Wdullaer.Materialdatetimepicker.Date.DatePickerDialog;
using File = Java.IO.File;

namespace brabeRex.Android.Activities
{
    /// <summary>
    /// AdjustResize lets the window shrink when the soft keyboard opens, so focused fields stay in
    /// view instead of being covered.
    /// </summary>
    [Activity(Label = "ActivityBase", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class ActivityBase : Activity, IUiCommands, DatePickerDialog.IOnDateSetListener
    {
        /// <summary>
        /// Resolved in OnCreate and read by DownloadPDF, so DownloadPDF must not run before
        /// OnCreate.
        /// </summary>
        private INetworkService NetworkService { get; set; }
        /// <summary>
        /// The language, window feature, fullscreen flag, theme and orientation are all applied
        /// before base.OnCreate, so they are in place before any subclass inflates its layout.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            global::Android.Util.Log.Info("brabeRex", "OnCreate " + this.Class.SimpleName);
            var userService = BraberexApplication.Container.Resolve<IUserService>();
            // The Country value is compared with Locale.Language, so it must hold a language code;
            // for "fr" the first available locale whose language is "fr" is used, and First throws
            // if no available locale matches.
            var prefferedLanguage = userService.GetUserInfo().Country;
            NetworkService = BraberexApplication.Container.Resolve<INetworkService>();
            if (!string.IsNullOrEmpty(prefferedLanguage))
            {
                var metrics = Resources.DisplayMetrics;
                var conf = Resources.Configuration;
                conf.Locale = Locale.GetAvailableLocales().First(o => o.Language == prefferedLanguage);
                // The Java default locale is changed as well, so formatting that relies on it
                // follows the same language as the resources.
                Locale.Default = conf.Locale;
                // Pushing the changed configuration makes later GetString calls return text in the
                // chosen language.
                Resources.UpdateConfiguration(conf, metrics);
            }
            RequestWindowFeature(WindowFeatures.NoTitle);

            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            // Three theme buckets: before Honeycomb (API 11), Honeycomb through HoneycombMr2 (API
            // 11 to 13), and every later version.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Honeycomb)
            {
                SetTheme(Resource.Style.Theme_Custom);
            }
            else if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb && Build.VERSION.SdkInt <= BuildVersionCodes.HoneycombMr2)
            {
                SetTheme(Resource.Style.Theme_Custom_Tablet);
            }
            else
            {
                SetTheme(Resource.Style.Theme_Custom_Tablet_KitKat);
            }

            var deviceService = BraberexApplication.Container.Resolve<IDeviceService>();
            // Phones are locked to portrait and tablets to landscape, whatever the device is held.
            if (!deviceService.IsTablet)
            {
                RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
            }
            else
            {
                RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Landscape;
            }

            base.OnCreate(savedInstanceState);
        }
        protected override void OnResume()
        {
            // The language is applied again on every resume, so a change stored in the user info
            // since this activity was created takes effect when the user comes back to it.
            var userService = BraberexApplication.Container.Resolve<IUserService>();
            var prefferedLanguage = userService.GetUserInfo().Country;
            if (!string.IsNullOrEmpty(prefferedLanguage))
            {
                var metrics = Resources.DisplayMetrics;
                var conf = Resources.Configuration;
                conf.Locale = Locale.GetAvailableLocales().First(o => o.Language == prefferedLanguage);
                Locale.Default = conf.Locale;
                Resources.UpdateConfiguration(conf, metrics);
            }
            base.OnResume();
        }
        public string GetLocalString(int resourceId)
        {
            // Resolves against the resources updated with the preferred locale in OnCreate and
            // OnResume.
            return GetString(resourceId);
        }

        /// <summary>
        /// This hook and the four below it have empty bodies here, so calling them on an activity
        /// that does not override them does nothing; DownloadPDF calls ShowProgressBar and
        /// HideProgressBar from a background task, so overrides must switch to the UI thread
        /// themselves.
        /// </summary>
        public virtual void ShowModalAlert(string title, string text, Action action)
        {
        }
        public virtual void NavigateHome()
        {

        }

        public virtual void ShowMenu()
        {
        }

        public virtual void ShowProgressBar()
        {
        }

        public virtual void HideProgressBar()
        {
        }

        public virtual void HideSoftKeyboard()
        {
            RunOnUiThread(() =>
            {
                // With nothing focused there is no window token to hide the keyboard from, so the
                // call returns quietly.
                if (CurrentFocus == null)
                {
                    return;
                }
                InputMethodManager inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
                inputMethodManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
            });
        }

        public virtual void ShowAlert(string title, string text, Action okAction = null)
        {
            RunOnUiThread(() =>
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                // The dialog is created before the default action is made so that delegate can
                // capture it and dismiss it.
                var alertDialog = alert.Create();
                if (okAction == null)
                {
                    okAction = delegate
                    {
                        alertDialog.Dismiss();
                    };
                }

                alertDialog.SetMessage(text);
                alertDialog.SetTitle(title);
                // The OK button runs the caller's okAction, or the dismissing delegate when none
                // was given.
                alertDialog.SetButton((int)DialogButtonType.Positive, GetString(Resource.String.lable_ok), (sender, e) => { okAction(); });

                alertDialog.Show();
            });

        }

        public virtual void ShowDatePicker(DateTime date, DateTime minDate, DateTime maxDate, string callbackFunctionName, string culture, Action<string> loadUrl)
        {
            RunOnUiThread(() =>
            {
                // Java months are zero-based, so March (Month 3) is passed as 2.
                var dpd = DatePickerDialog.NewInstance(this, date.Year, date.Month - 1, date.Day);
                dpd.MinDate = GetCalendar(minDate);
                dpd.MaxDate = GetCalendar(maxDate);
                // Confirming sends the picked date to the page through DateSetListener; cancelling
                // sends back the starting date through CancelListener, so the page's callback runs
                // either way.
                dpd.SetOnDateSetListener(new DateSetListener(callbackFunctionName, culture, loadUrl));
                dpd.SetOnCancelListener(new CancelListener(date, callbackFunctionName, culture, loadUrl));
                dpd.SetCancelText(GetString(Resource.String.lable_cancel));
                dpd.SetOkText(GetString(Resource.String.lable_ok));
                dpd.AccentColor = (int)Color.ParseColor("#004c98");
                dpd.Show(FragmentManager, "Datepickerdialog");
            });
        }
        private Java.Util.Calendar GetCalendar(DateTime date)
        {
            // Starts from the current moment in the default time zone and overwrites day, hour,
            // minute, month and year; seconds and milliseconds keep their current values.
            Java.Util.Calendar calendar = Java.Util.Calendar.GetInstance(Java.Util.TimeZone.Default);
            calendar.Set(CalendarField.DayOfMonth, date.Day);
            calendar.Set(CalendarField.HourOfDay, date.Hour);
            calendar.Set(CalendarField.Minute, date.Minute);
            calendar.Set(CalendarField.Month, date.Month - 1);
            calendar.Set(CalendarField.Year, date.Year);
            return calendar;
        }
        /// <summary>
        /// Derives from Java.Lang.Object so it can be handed to the Java picker library as a
        /// listener; it keeps the callback name, culture and loadUrl needed to answer the page.
        /// </summary>
        class DateSetListener : Java.Lang.Object, DatePickerDialog.IOnDateSetListener
        {
            private string callbackFunctionName;
            private string culture;
            private Action<string> loadUrl;

            public DateSetListener(string callbackFunctionName, string culture, Action<string> loadUrl)
            {
                this.callbackFunctionName = callbackFunctionName;
                this.culture = culture;
                this.loadUrl = loadUrl;
            }

            public void OnDateSet(DatePickerDialog view, int year, int monthOfYear, int dayOfMonth)
            {
                // monthOfYear is zero-based in the picker; adding 1 turns 0 back into January.
                var date = new DateTime(year, monthOfYear + 1, dayOfMonth);
                var dateString = DateTimeHelper.ConvertDateTimeToDate(date, culture);
                // For callback "setDate" and formatted date d this loads
                // javascript:(setDate('d')), calling the page function with the date as a
                // single-quoted string.
                loadUrl(string.Format("javascript:({0}('{1}'))", callbackFunctionName, dateString));
            }
        }

        /// <summary>
        /// Answers a cancelled picker with the date it was opened on, formatted with the same
        /// culture as a confirmed one.
        /// </summary>
        class CancelListener : Java.Lang.Object, IDialogInterfaceOnCancelListener
        {
            private string callbackFunctionName;
            private string culture;
            private Action<string> loadUrl;
            private DateTime date;

            public CancelListener(DateTime date, string callbackFunctionName, string culture, Action<string> loadUrl)
            {
                this.callbackFunctionName = callbackFunctionName;
                this.culture = culture;
                this.loadUrl = loadUrl;
                this.date = date;
            }

            public void OnCancel(IDialogInterface dialog)
            {
                var dateString = DateTimeHelper.ConvertDateTimeToDate(date, culture);
                loadUrl(String.Format("javascript:({0}('{1}'))", callbackFunctionName, dateString));
            }
        }

        /// <summary>
        /// Returns at once: a background task awaits the dialog and then calls loadUrl with a
        /// parameterless call, e.g. onConfirm "save" gives javascript:(save()); after the await
        /// loadUrl runs on a thread-pool thread, not the UI thread.
        /// </summary>
        public virtual void ProcessConfirmationAlertAsync(string title, string text, string onConfirm, string onCancel, Action<string> loadUrl)
        {
            Task.Factory.StartNew(async () =>
            {
                if (await ShowConfirmationAlert(title, text))
                {
                    loadUrl.Invoke($"javascript:({onConfirm}())");
                }
                else
                {
                    loadUrl.Invoke($"javascript:({onCancel}())");
                }
            });
        }
        /// <summary>
        /// The returned task completes with true when OK is pressed and false when Cancel is
        /// pressed; callers await it for the user's answer.
        /// </summary>
        public Task<bool> ShowConfirmationAlert(string title, string text)
        {
            var tcs = new TaskCompletionSource<bool>();
            RunOnUiThread(() =>
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                var alertDialog = alert.Create();

                alertDialog.SetTitle(title);
                alertDialog.SetMessage(text);
                alertDialog.SetButton((int)DialogButtonType.Positive, GetString(Resource.String.lable_ok),  (sender, e) =>
                {
                    tcs.SetResult(true);
                    alertDialog.Dismiss();
                });
                alertDialog.SetButton((int)DialogButtonType.Negative, GetString(Resource.String.lable_cancel),  (sender, e) =>
                {
                    tcs.SetResult(false);
                    alertDialog.Dismiss();
                });

                alertDialog.Show();

            });
            return tcs.Task;
        }


        /// <summary>
        /// Same OK/Cancel result as the plain overload, but the message keeps its spans and the
        /// bracketed part becomes a link; tapping it runs action without closing the dialog or
        /// completing the task.
        /// </summary>
        public Task<bool> ShowConfirmationAlert(string title, ISpanned text, Action action)
        {
            var tcs = new TaskCompletionSource<bool>();
            RunOnUiThread(() =>
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                var alertDialog = alert.Create();

                alertDialog.SetTitle(title);
                alertDialog.SetMessage(text);
                alertDialog.SetButton((int)DialogButtonType.Positive, GetString(Resource.String.lable_ok), (sender, e) =>
                {
                    tcs.SetResult(true);
                    alertDialog.Dismiss();
                });
                alertDialog.SetButton((int)DialogButtonType.Negative, GetString(Resource.String.lable_cancel), (sender, e) =>
                {
                    tcs.SetResult(false);
                    alertDialog.Dismiss();
                });

                alertDialog.Show();
                // AlertDialog does not expose its message view, so the platform's "message" id is
                // looked up by name, after Show once the dialog's views exist.
                var textId = alertDialog.Context.Resources.GetIdentifier("message", "id", "android");
                var tv = (TextView)alertDialog.Window.DecorView.FindViewById(textId);
                // The span is built on the text the dialog already shows, which is the spanned
                // message set above, so its formatting is kept.
                AddClickableSpan(tv, tv.Text, action);
            });
            return tcs.Task;
        }

        /// <summary>
        /// The text must contain a "[" before a "]"; the link covers the first "[" through the
        /// first "]", brackets included: in "Read [terms] now" the span runs from 5 to 12, covering
        /// "[terms]".
        /// </summary>
        private void AddClickableSpan(TextView textView, string text, Action action)
        {
            // Built from TextFormatted rather than the plain string so existing formatting spans
            // are copied into the new text.
            var textSpan = new SpannableString(textView.TextFormatted);


            var myClickableSpan = new MyClickableSpan();
            myClickableSpan.Click += v =>
            {
                action();
            };

            var linkStart = text.IndexOf("[");
            var linkEnd = text.IndexOf("]");
            textSpan.SetSpan(myClickableSpan, linkStart, linkEnd + 1, SpanTypes.ExclusiveExclusive);
            textView.TextFormatted = textSpan;
            // LinkMovementMethod is what passes taps on the text to the ClickableSpan; without it
            // the link would not react.
            textView.MovementMethod = new LinkMovementMethod();
        }

        class MyClickableSpan : ClickableSpan
        {
            /// <summary>
            /// Public delegate field; OnClick does nothing while no handler is attached.
            /// </summary>
            public Action<View> Click;

            public override void OnClick(View widget)
            {
                if (Click != null)
                {
                    Click(widget);
                }
            }
        }
        public virtual object GetContext()
        {
            // Hands the activity itself to callers that need an Android context through this
            // object.
            return this;
        }

        /// <summary>
        /// Present to satisfy the listener interface the class declares; picker results are handled
        /// by DateSetListener, which ShowDatePicker installs.
        /// </summary>
        public void OnDateSet(DatePickerDialog view, int year, int monthOfYear, int dayOfMonth)
        {
        }

        public void Show(File file)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView);
                // A FileProvider content URI is tried first; only when it is null does
                // GetUriSimple supply a plain file URI, and that too is null from Lollipop on.
                global::Android.Net.Uri uri = GetURIFileProvider(file);
                if (uri != null)
                {
                    intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                }
                else
                {
                    uri = GetUriSimple(file);
                }
                intent.SetDataAndType(uri, "application/pdf");
                intent.SetFlags(ActivityFlags.NewTask);

                // Every activity that can open the intent is granted read and write access to the
                // URI by name, so whichever viewer the user picks in the chooser can open the
                // file.
                foreach (var resolvedIntentInfo in PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly))
                {
                    var packageName = resolvedIntentInfo.ActivityInfo.PackageName;

                    GrantUriPermission(packageName, uri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                }
                var intentForChooser = Intent.CreateChooser(intent, "Open File");

                StartActivity(intentForChooser);
            }
            catch (Exception ex)
            {
            }
        }
        private global::Android.Net.Uri GetUriSimple(File file)
        {
            global::Android.Net.Uri uri = null;
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                try
                {
                    uri = global::Android.Net.Uri.FromFile(file);
                }
                catch (Exception exc1)
                {
                }
            }
            return uri;
        }
        /// <summary>
        /// Yields a content URI from the FileProvider registered under the authority passed here
        /// when the file exists; a missing file or an exception from GetUriForFile gives null.
        /// </summary>
        private global::Android.Net.Uri GetURIFileProvider(File file)
        {
            global::Android.Net.Uri uri = null;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop || uri == null)
            {
                try
                {
                    if (file.Exists())
                    {
                        uri = FileProvider.GetUriForFile(this, "com.braberex.fileprovider", file);
                    }
                }
                catch (Exception ex1)
                {
                }
            }
            else
            {
                uri = global::Android.Net.Uri.FromFile(file);
            }
            return uri;
        }





        public void DownloadPDF(string fileName, string completeUrl)
        {
            // The name is resolved against the app's files directory and rejected when the result
            // leaves it: "a.pdf" becomes ".../files/a.pdf" and passes, while "../a.pdf" resolves
            // outside and the method returns doing nothing.
            var baseDir = Path.GetFullPath(FilesDir.AbsolutePath);
            var filePath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            // The trailing separator keeps a sibling directory such as ".../files2" from matching
            // the ".../files" prefix.
            var basePrefix = baseDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!filePath.StartsWith(basePrefix, StringComparison.Ordinal))
            {
                return;
            }
            var fileUri = global::Android.Net.Uri.FromFile(new File(filePath));
            // Offline, a copy cached by an earlier download is opened if one exists; otherwise the
            // user is told the download is unavailable.
            if (NetworkService.Status == NetworkStatus.NotReachable)
            {
                if (System.IO.File.Exists(filePath))
                {
                    Intent browserIntent = new Intent(Intent.ActionView);
                    browserIntent.SetDataAndType(fileUri, "application/pdf");
                    browserIntent.SetFlags(ActivityFlags.NewTask);
                    RunOnUiThread(() =>
                    {
                        this.StartActivity(Intent.CreateChooser(browserIntent, "View PDF"));
                    });
                }
                else
                {
                    ShowAlert(GetString(Resource.String.title_downloads_page_download_unavilable), GetString(Resource.String.message_downloads_page_offline), null);
                }

            }
            else
            {
                // Online, the download runs on a thread-pool thread so the caller is not blocked.
                Task.Run(async () =>
                {
                    if (System.IO.File.Exists(filePath))
                    {
                        // The old copy is removed before downloading, so a failed download leaves
                        // no cached file behind; the user is told it failed.
                        System.IO.File.Delete(filePath);
                    }
                    try
                    {

                        // The timeout is given in milliseconds: 30 seconds becomes 30000.
                        using (var client = new WebClientWithTimeout((int)TimeSpan.FromSeconds(30).TotalMilliseconds))
                        {
                            ShowProgressBar();
                            var data = await client.DownloadDataTaskAsync(completeUrl);
                            // fileUri.Path is the same checked filePath inside the files
                            // directory, so the bytes land where the offline branch looks for
                            // them.
                            System.IO.File.WriteAllBytes(fileUri.Path, data);
                            Show(new File(fileUri.Path));
                            HideProgressBar();
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any failure, timeout, network or write error alike, hides the progress
                        // bar and shows the same unavailable alert.
                        HideProgressBar();
                        ShowAlert(GetString(Resource.String.title_downloads_page_download_unavilable), GetString(Resource.String.no_internet_documents), null);
                    }
                });
            }

        }

    }
}
