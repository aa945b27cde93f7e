/*
 * Ends the application: ExitApplication launches this translucent, title-less activity in a
 * cleared new task, and OnCreate waits half a second on a background thread before killing the
 * app's own process on the UI thread.
 */
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace brabeRex.Android
{
    [Activity(Label = "ExitActivity", Theme = "@android:style/Theme.Translucent.NoTitleBar", ExcludeFromRecents = true)]
    public class ExitActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            // Sleeps 500 ms on a separate thread, then posts the shutdown to the UI thread, so
            // OnCreate itself returns immediately.
            new Thread(
            new ThreadStart(delegate ()
            {
                Thread.Sleep(500);
                RunOnUiThread(new Java.Lang.Runnable(() =>
                {
                    Process.KillProcess(Process.MyPid());
                    // FinishAndRemoveTask exists only from Lollipop (API 21), so older versions
                    // fall back to Finish.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                        FinishAndRemoveTask();
                    else
                        Finish();
                }));
            })).Start();
        }

        public static void ExitApplication(Context context)
        {
            Intent intent = new Intent(context, typeof(ExitActivity));
            // ClearTask with NewTask removes the task's existing activities and leaves this one
            // alone in it, while ExcludeFromRecents and NoAnimation keep it out of the recents
            // list and skip the transition.
            intent.AddFlags(ActivityFlags.NoAnimation | ActivityFlags.ExcludeFromRecents | ActivityFlags.ClearTask | ActivityFlags.NewTask);
            context.StartActivity(intent);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void OnStart()
        {
            base.OnStart();
            SetVisible(true);
        }

        
    }
}
