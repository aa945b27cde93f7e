// Stand-in for the Android support library's bindings (Android.Support.*) and for the
// MaterialDateTimePicker binding (Com.Wdullaer.Materialdatetimepicker.Date): the members this app calls.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
        }

        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;

        /// <summary>The user's answer is the host's device setting; it reaches the activity later.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Host.Post(() =>
            (activity as IOnRequestPermissionsResultCallback)?.OnRequestPermissionsResult(requestCode, permissions,
                permissions.Select(p => Host.PermissionGranted ? Permission.Granted : Permission.Denied).ToArray()));
    }
}

namespace Android.Support.V4.Content
{
    public static class FileProvider
    {
        /// <summary>A content URI for a file under a files-path root that the manifest's provider of
        /// this authority declares in its paths XML; any other file is refused.</summary>
        public static Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var provider = Host.Manifest.Descendants("provider").FirstOrDefault(p => (string)p.Attribute(Host.AndroidNs + "authorities") == authority)
                ?? throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            var paths = (string)provider.Element("meta-data").Attribute(Host.AndroidNs + "resource");
            var xml = XElement.Load(context.Resources.FileOf("xml", context.Resources.IdOf(paths)));
            foreach (var root in xml.Elements("files-path"))
            {
                var dir = Path.GetFullPath(Path.Combine(context.FilesDir.AbsolutePath, (string)root.Attribute("path") ?? ".")).TrimEnd('/') + "/";
                if (file.AbsolutePath.StartsWith(dir))
                    return Net.Uri.Parse($"content://{authority}/{(string)root.Attribute("name")}/{file.AbsolutePath.Substring(dir.Length)}");
            }
            throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>Its first child is the content; the others are drawers, shown while open.</summary>
    public class DrawerLayout : ViewGroup
    {
        private bool open;

        public DrawerLayout(Context context) : base(context) { }

        public class DrawerClosedEventArgs : EventArgs { }

        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        public bool IsDrawerOpen(int drawerGravity) => open;

        public void OpenDrawer(int gravity) => open = true;

        /// <summary>DrawerClosed comes once the closing has ended, after the current work.</summary>
        public void CloseDrawer(int gravity)
        {
            if (!open) return;
            open = false;
            Host.Post(() => DrawerClosed?.Invoke(this, new DrawerClosedEventArgs()));
        }
    }
}

namespace Android.Support.V7.App
{
    public class AlertDialog : Android.App.AlertDialog
    {
        public AlertDialog(Context context) : base(context) { }
    }
}

namespace Com.Wdullaer.Materialdatetimepicker.Date
{
    /// <summary>The user picks a day (held between MinDate and MaxDate) and confirms, or cancels.</summary>
    public class DatePickerDialog : Java.Lang.Object, IDialogInterface
    {
        private IOnDateSetListener listener;
        private IDialogInterfaceOnCancelListener cancelListener;

        public interface IOnDateSetListener
        {
            void OnDateSet(DatePickerDialog view, int year, int monthOfYear, int dayOfMonth);
        }

        public DateTime Selected { get; private set; }
        public Java.Util.Calendar MinDate { get; set; }
        public Java.Util.Calendar MaxDate { get; set; }
        public int AccentColor { get; set; }

        public static DatePickerDialog NewInstance(IOnDateSetListener callBack, int year, int monthOfYear, int dayOfMonth) =>
            new DatePickerDialog { listener = callBack, Selected = new DateTime(year, monthOfYear + 1, dayOfMonth) };

        public void SetOnDateSetListener(IOnDateSetListener listener) => this.listener = listener;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;
        public void SetOkText(string okString) { }
        public void SetCancelText(string cancelString) { }

        public void Show(FragmentManager manager, string tag) => Host.DatePicker = this;

        public void OnDayOfMonthSelected(int year, int month, int day)
        {
            var date = new DateTime(year, month + 1, day);
            if (MinDate != null && date < MinDate.ToDateTime().Date) date = MinDate.ToDateTime().Date;
            if (MaxDate != null && date > MaxDate.ToDateTime().Date) date = MaxDate.ToDateTime().Date;
            Selected = date;
        }

        /// <summary>The OK button: the listener gets the selected day, its month zero-based.</summary>
        public void NotifyOnDateListener()
        {
            Dismiss();
            listener?.OnDateSet(this, Selected.Year, Selected.Month - 1, Selected.Day);
        }

        public void Cancel()
        {
            Dismiss();
            cancelListener?.OnCancel(this);
        }

        public void Dismiss() => Host.OnUi(() => { if (Host.DatePicker == this) Host.DatePicker = null; });
    }
}
