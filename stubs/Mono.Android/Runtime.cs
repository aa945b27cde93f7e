// Stand-in for Xamarin's Android.Runtime, Android.OS, Android.Util and Android.Manifest: the members
// this app calls. Device facts (SDK level, size) are settings of the stand-in host.
using System;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public bool Handled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    /// <summary>Names the Resource class that holds an assembly's resource ids.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        private static bool updated;

        /// <summary>Has the application's Resource class hand its ids to the libraries' ones, once.</summary>
        public static void UpdateIdValues()
        {
            if (updated) return;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var designer = assembly.GetCustomAttributes<ResourceDesignerAttribute>().FirstOrDefault(a => a.IsApplication);
                var method = designer == null ? null : assembly.GetType(designer.FullName)?.GetMethod("UpdateIdValues");
                if (method != null)
                {
                    updated = true;
                    method.Invoke(null, null);
                    return;
                }
            }
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IBinder { }

    public enum BuildVersionCodes { Honeycomb = 11, HoneycombMr2 = 13, Lollipop = 21 }

    public static class Build
    {
        public static class VERSION
        {
            public static string Release => Android.App.Host.Release;
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Android.App.Host.SdkInt;
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;

        /// <summary>Ends the app (every activity); the process that hosts it goes on.</summary>
        public static void KillProcess(int pid) => Android.App.Host.Kill();
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public float Density { get; set; }
    }

    public static class Log
    {
        /// <summary>
        /// Returns 0 instead of the number of bytes written, as Android's Log does, and writes to
        /// the .NET trace listeners rather than logcat.
        /// </summary>
        public static int Info(string tag, string msg) { System.Diagnostics.Trace.WriteLine($"I/{tag}: {msg}"); return 0; }
        /// <summary>
        /// The args are appended after format, joined by spaces, rather than substituted into it as
        /// Xamarin's overload does.
        /// </summary>
        public static int Error(string tag, string format, params object[] args) { System.Diagnostics.Trace.WriteLine($"E/{tag}: {format} {string.Join(" ", args)}"); return 0; }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
        }
    }
}
