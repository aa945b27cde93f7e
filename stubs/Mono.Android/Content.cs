// Stand-in for Xamarin's Android.Content, Android.Content.PM and Android.Preferences: the members this
// app calls. Every context shares the app's resources, assets and package, as one app's contexts do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";

        protected Context() { }
        protected Context(IntPtr handle, Runtime.JniHandleOwnership transfer) { }

        public Resources Resources => Host.Resources;
        public AssetManager Assets { get; } = new AssetManager();
        public PackageManager PackageManager { get; } = new PackageManager();
        public string PackageName => Host.Manifest.Root.Attribute("package").Value;

        /// <summary>The folder Environment.SpecialFolder.Personal names, as on Xamarin.Android.</summary>
        public Java.IO.File FilesDir => new Java.IO.File(Environment.GetFolderPath(Environment.SpecialFolder.Personal));

        public string GetString(int resId) => Resources.GetString(resId);

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return new Views.LayoutInflater(this);
                case ConnectivityService: return new Net.ConnectivityManager();
                case InputMethodService: return new Views.InputMethods.InputMethodManager();
                default: return null;
            }
        }

        public virtual void StartActivity(Intent intent) => Host.Launch(this as Activity, intent, -1);

        /// <summary>
        /// Does nothing in this stub; Android grants the named package access to the URI.
        /// </summary>
        public void GrantUriPermission(string toPackage, Net.Uri uri, ActivityFlags modeFlags) { }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1, GrantWriteUriPermission = 0x2, NoAnimation = 0x10000,
        ExcludeFromRecents = 0x800000, NewTask = 0x10000000, ClearTask = 0x8000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";

        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; }
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public Intent ChosenIntent { get; private set; }
        public string Title { get; private set; }
        private readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
        public Intent SetDataAndType(Net.Uri data, string type) { Data = data; Type = type; return this; }

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser) { ChosenIntent = target, Title = title };

        public override string ToString() => ChosenIntent != null
            ? $"chooser \"{Title}\": {ChosenIntent}"
            : $"{Action ?? Component?.Name} {Data} {Type}".Trim();
    }

    public interface IDialogInterface
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnCancelListener
    {
        void OnCancel(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        bool Commit();
    }

    /// <summary>Kept in the app's data folder as Android keeps it: an XML map of typed entries.</summary>
    internal class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        private readonly string file;
        private readonly Dictionary<string, XElement> pending = new Dictionary<string, XElement>();

        public SharedPreferences(string file) { this.file = file; }

        private XElement Load() => File.Exists(file) ? XElement.Load(file) : new XElement("map");

        private XElement Entry(string key) => Load().Elements().FirstOrDefault(e => (string)e.Attribute("name") == key);

        /// <summary>
        /// Gives the matching element's text for any entry type, which is empty for a boolean
        /// entry; Android's getString throws ClassCastException when the key holds a different
        /// type.
        /// </summary>
        public string GetString(string key, string defValue) => Entry(key)?.Value ?? defValue;

        public bool GetBoolean(string key, bool defValue) => (bool?)Entry(key)?.Attribute("value") ?? defValue;

        /// <summary>
        /// Returns this same object, so every Edit shares one pending set; Android's edit gives a
        /// fresh editor on each call.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            pending[key] = new XElement("string", new XAttribute("name", key), value);
            return this;
        }

        public ISharedPreferencesEditor PutBoolean(string key, bool value)
        {
            pending[key] = new XElement("boolean", new XAttribute("name", key), new XAttribute("value", value ? "true" : "false"));
            return this;
        }

        public bool Commit()
        {
            var map = Load();
            map.Elements().Where(e => pending.ContainsKey((string)e.Attribute("name"))).Remove();
            map.Add(pending.Values);
            pending.Clear();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            map.Save(file);
            // Always true in this stub, where a failed write throws instead; Android's commit
            // returns false when the write fails.
            return true;
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Content.ISharedPreferences GetDefaultSharedPreferences(Content.Context context) =>
            new Content.SharedPreferences(Path.Combine(context.FilesDir.AbsolutePath, "shared_prefs", context.PackageName + "_preferences.xml"));
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags { Services = 0x4, MatchDefaultOnly = 0x10000 }

    public enum Permission { Granted = 0, Denied = -1 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    /// <summary>
    /// GetPackageInfo ignores its package name and flags and always reads this app's manifest,
    /// whereas Android throws NameNotFoundException for a package that is not installed.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>Reads the version from AndroidManifest.xml.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new PackageInfo { VersionName = (string)Host.Manifest.Root.Attribute(Host.AndroidNs + "versionName") };

        /// <summary>No other app is installed on the stand-in's device.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();
    }
}
