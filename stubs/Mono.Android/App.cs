// Stand-in for Xamarin's Android.App: Application, Activity on a stand-in activity host, dialogs.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool ExcludeFromRecents { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class FragmentManager : Java.Lang.Object { }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context) { DecorView = new FrameLayout(context); }
        public View DecorView { get; }
        /// <summary>
        /// The flags are ignored in this stub, unlike Android, which applies them to the window.
        /// </summary>
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }
    }

    public class Application : Context
    {
        public Application(IntPtr handle, Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
        public static Context Context { get; internal set; }
        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
    }

    public class Activity : Context
    {
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        public bool IsFinishing { get; internal set; }

        public Activity()
        {
            Window = new Window(this);
        }

        public Intent Intent { get; internal set; }
        public Window Window { get; }
        public ScreenOrientation RequestedOrientation { get; set; }
        public FragmentManager FragmentManager { get; } = new FragmentManager();
        /// <summary>
        /// Always null in this stub, whereas Android returns the view that currently holds focus.
        /// </summary>
        public View CurrentFocus => null;
        public bool IsTaskRoot => Host.Activities.IndexOf(this) == 0;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, [Runtime.GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
        public virtual bool OnContextItemSelected(IMenuItem item) => false;

        internal void Create() => OnCreate(null);
        internal void Start() { OnStart(); OnResume(); }
        internal void Resume() => OnResume();
        internal void Destroy() => OnDestroy();
        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        /// <summary>
        /// Always true here; Android returns false for a feature it does not support.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;
        public void SetTheme(int resId) => Resources.CheckStyle(resId);
        /// <summary>
        /// Does nothing in this stub; Android shows or hides the activity's window.
        /// </summary>
        public void SetVisible(bool visible) { }

        public void SetContentView(int layoutResID)
        {
            var root = (ViewGroup)Window.DecorView;
            root.RemoveAllViews();
            new LayoutInflater(this).Inflate(layoutResID, root);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action) => Host.OnUi(action);
        public void RunOnUiThread(Java.Lang.IRunnable action) => Host.OnUi(action.Run);

        public void StartActivityForResult(Intent intent, int requestCode) => Host.Launch(this, intent, requestCode);
        public void SetResult(Result resultCode) => SetResult(resultCode, null);
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public void Finish() => Host.Finish(this);
        /// <summary>
        /// Same as Finish in this stub; Android also removes the activity's task.
        /// </summary>
        public void FinishAndRemoveTask() => Host.Finish(this);
        public void Recreate() => Host.Recreate(this);

        public void RegisterForContextMenu(View view) => view.ContextMenuRegistered = true;

        /// <summary>Builds the menu of the registered view that holds this one (an AdapterView gives the
        /// row's AdapterContextMenuInfo) and shows it, for the user to choose an item.</summary>
        public void OpenContextMenu(View view)
        {
            View row = null, target = view;
            while (target != null && !target.ContextMenuRegistered) { row = target; target = target.Parent; }
            if (target == null) return;
            IContextMenuContextMenuInfo info = null;
            if (target is AdapterView list && row != null)
            {
                info = new AdapterView.AdapterContextMenuInfo(list.IndexOfChild(row));
            }
            var menu = new ContextMenu(this, info);
            OnCreateContextMenu(menu, target, info);
            if (menu.Items.Count > 0) Host.ContextMenu = menu;
        }

        internal bool ContextItemSelected(IMenuItem item) => OnContextItemSelected(item);
    }

    /// <summary>A shown dialog is listed by the host with its title, message and buttons.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private readonly SortedDictionary<int, Button> buttons = new SortedDictionary<int, Button>();

        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context);
        }

        public Context Context { get; }
        public Window Window { get; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public IEnumerable<Button> Buttons => buttons.Values;

        public void SetTitle(string title) => Title = title;
        public void SetMessage(string message) => Message = message;
        public void SetMessage(Java.Lang.ICharSequence message) => Message = message.ToString();

        /// <summary>A click runs the handler, then dismisses the dialog, as an AlertDialog's button does.</summary>
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = new Button(Context) { Text = text };
            button.Click += (s, e) =>
            {
                handler(this, new DialogClickEventArgs(whichButton));
                Dismiss();
            };
            buttons[whichButton] = button;
        }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Positive, text, handler);

        public Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out var button) ? button : null;

        public void Show() => Host.OnUi(() => Host.Dialogs.Add(this));
        public void Dismiss() => Host.OnUi(() => Host.Dialogs.Remove(this));
        /// <summary>
        /// Cancel only dismisses in this stub; Android's Dialog.cancel first calls any
        /// OnCancelListener that has been set.
        /// </summary>
        public void Cancel() => Dismiss();
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            private readonly Context context;
            public Builder(Context context) { this.context = context; }
            /// <summary>
            /// Unlike Android's Builder, this one has no setters, so title, message and buttons are
            /// set on the dialog itself.
            /// </summary>
            public AlertDialog Create() => new AlertDialog(context);
        }
    }
}
