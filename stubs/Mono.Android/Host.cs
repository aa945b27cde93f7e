// Stand-in host: the part of the device that Android itself plays (starting the app and its
// activities, the UI thread, the device's settings), for the stand-in of Mono.Android.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Net;
using Android.Views;
using Com.Wdullaer.Materialdatetimepicker.Date;

namespace Android.App
{
    public static class Host
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        // The device's settings, with ordinary defaults: Wi-Fi, a phone, API 28.
        public static ConnectivityType? Connection = ConnectivityType.Wifi;
        public static int SdkInt = 28;
        public static string Release = "9";
        public static int SmallestWidthDp = 411;
        public static bool PermissionGranted = true;

        public static string AppDir { get; private set; }
        public static XDocument Manifest { get; private set; }
        public static Resources Resources { get; private set; }
        public static Application App { get; private set; }
        public static bool Alive { get; private set; }
        public static readonly List<Activity> Activities = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly List<Intent> Intents = new List<Intent>();
        public static ContextMenu ContextMenu { get; internal set; }
        public static DatePickerDialog DatePicker { get; internal set; }
        public static readonly List<Exception> Errors = new List<Exception>();

        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static Thread ui;
        private static int busy;
        private static DateTime lastWork = DateTime.Now;

        public static Activity Top => Activities.LastOrDefault();

        /// <summary>Starts the app of this assembly: its Application, then its MainLauncher activity.</summary>
        public static void Start(Assembly app)
        {
            if (ui == null)
            {
                ui = new Thread(Loop) { IsBackground = true, Name = "main" };
                ui.Start();
            }
            Run(() =>
            {
                Kill();
                Errors.Clear();
                Intents.Clear();
                AppDir = Path.GetDirectoryName(new System.Uri(app.CodeBase).LocalPath);
                Manifest = XDocument.Load(Path.Combine(AppDir, "Properties", "AndroidManifest.xml"));
                Resources = new Resources(app, AppDir);
                // Density is fixed at 2.625 and the width follows from SmallestWidthDp, so 411 dp
                // gives (int)1078.875 = 1078 pixels, whereas on Android both come from the
                // device's display.
                Resources.DisplayMetrics.Density = 2.625f;
                Resources.DisplayMetrics.WidthPixels = (int)(SmallestWidthDp * 2.625f);
                Runtime.ResourceIdManager.UpdateIdValues();
                var type = app.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                App = (Application)Activator.CreateInstance(type, IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer);
                Application.Context = App;
                Alive = true;
                App.OnCreate();
                var main = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                Launch(null, new Intent(App, main), -1);
            });
        }

        private static void Loop()
        {
            foreach (var work in Queue.GetConsumingEnumerable())
            {
                // Anything thrown by queued work is added to Errors and the loop goes on, unlike
                // Android, where an uncaught exception on the main thread ends the app's process.
                try { work(); }
                catch (Exception e) { lock (Errors) Errors.Add(e); }
                finally { lastWork = DateTime.Now; Interlocked.Decrement(ref busy); }
            }
        }

        public static bool OnUiThread => Thread.CurrentThread == ui;

        /// <summary>Queues work for the UI thread.</summary>
        public static void Post(Action work)
        {
            Interlocked.Increment(ref busy);
            Queue.Add(work);
        }

        /// <summary>Runs work now when on the UI thread, else queues it, as runOnUiThread does.</summary>
        public static void OnUi(Action work)
        {
            if (OnUiThread) work();
            else Post(work);
        }

        /// <summary>Runs work on the UI thread and waits for it, passing on what it throws.</summary>
        public static void Run(Action work)
        {
            if (OnUiThread) { work(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { work(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw new TargetInvocationException(error);
        }

        public static T Run<T>(Func<T> work)
        {
            var result = default(T);
            Run(() => { result = work(); });
            return result;
        }

        /// <summary>Waits until the UI thread has had nothing to do for a quiet while.</summary>
        public static void Idle(int quietMs = 300, int timeoutMs = 30000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end && (busy > 0 || (DateTime.Now - lastWork).TotalMilliseconds < quietMs)) Thread.Sleep(20);
        }

        /// <summary>Waits until the condition, read on the UI thread, holds.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!Run(condition))
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Starts an app activity with OnCreate, OnStart and OnResume; records any other intent.</summary>
        internal static void Launch(Activity caller, Intent intent, int requestCode) => OnUi(() =>
        {
            // An intent that names no activity class of this app is only recorded in Intents,
            // unlike Android, which starts a matching activity of another app or throws
            // ActivityNotFoundException when none exists.
            if (intent.Component == null || !typeof(Activity).IsAssignableFrom(intent.Component))
            {
                Intents.Add(intent);
                return;
            }
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
                foreach (var old in Activities.ToList()) Remove(old);
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            Activities.Add(activity);
            activity.Create();
            if (!activity.IsFinishing) activity.Start();
        });

        private static void Remove(Activity activity)
        {
            activity.IsFinishing = true;
            if (Activities.Remove(activity)) activity.Destroy();
        }

        /// <summary>Hands the activity's result back to the caller's OnActivityResult, then resumes the top.</summary>
        internal static void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            Post(() =>
            {
                if (!Activities.Contains(activity)) return;
                Remove(activity);
                var caller = activity.Caller;
                if (caller != null && activity.RequestCode >= 0 && Activities.Contains(caller))
                    caller.DeliverResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                // Only the caller is resumed, and only when it is back on top; Android resumes
                // whichever activity comes back to the top when one finishes.
                if (Top != null && Top == caller) Top.Resume();
            });
        }

        /// <summary>Makes the activity anew in its place, with the same intent.</summary>
        internal static void Recreate(Activity activity) => Post(() =>
        {
            var index = Activities.IndexOf(activity);
            if (index < 0) return;
            var fresh = (Activity)Activator.CreateInstance(activity.GetType());
            fresh.Intent = activity.Intent;
            fresh.Caller = activity.Caller;
            fresh.RequestCode = activity.RequestCode;
            Activities[index] = fresh;
            activity.IsFinishing = true;
            activity.Destroy();
            fresh.Create();
            if (!fresh.IsFinishing) fresh.Start();
        });

        /// <summary>Ends the app: every activity, dialog and menu.</summary>
        public static void Kill() => OnUi(() =>
        {
            foreach (var activity in Activities.ToList()) Remove(activity);
            Dialogs.Clear();
            ContextMenu = null;
            DatePicker = null;
            Alive = false;
        });
    }
}
