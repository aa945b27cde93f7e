// Stand-in for Xamarin's Java.* bindings (Java.Lang, Java.Interop, Java.IO, Java.Util): the members
// this app calls, on CultureInfo, DateTime and System.IO.
using System;
using System.Globalization;
using System.Linq;

namespace Java.Lang
{
    public class Object
    {
        public Object() { }
        /// <summary>
        /// The handle and ownership arguments are ignored here, so the object wraps no Java
        /// reference, unlike Xamarin, which binds the instance to the given JNI handle.
        /// </summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        public Class Class => new Class(GetType());
        public static implicit operator Object(int value) => new Integer(value);
    }

    public class Class : Object
    {
        private readonly Type type;
        public Class(Type type) { this.type = type; }
        public string SimpleName => type.Name;
    }

    public class Integer : Object
    {
        private readonly int value;
        public Integer(int value) { this.value = value; }
        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }

    public interface IRunnable { void Run(); }

    public interface ICharSequence { }

    public class Runnable : Object, IRunnable
    {
        private readonly Action action;
        public Runnable(Action action) { this.action = action; }
        public void Run() => action();
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public string[] List() => System.IO.Directory.Exists(Path)
            ? System.IO.Directory.GetFileSystemEntries(Path).Select(System.IO.Path.GetFileName).ToArray()
            : null;
        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language, string country = "") { Language = language.ToLowerInvariant(); Country = country.ToUpperInvariant(); }
        public string Language { get; }
        public string Country { get; }
        public static Locale Default { get; set; } = new Locale("en", "US");
        public static Locale[] GetAvailableLocales() => CultureInfo.GetCultures(CultureTypes.AllCultures)
            .Where(c => c.Name.Length > 0)
            .Select(c => new Locale(c.TwoLetterISOLanguageName, c.IsNeutralCulture ? "" : new RegionInfo(c.Name).TwoLetterISORegionName))
            .ToArray();
    }

    public enum CalendarField { Year = 1, Month = 2, DayOfMonth = 5, HourOfDay = 11, Minute = 12 }

    public class TimeZone : Java.Lang.Object
    {
        public static TimeZone Default { get; } = new TimeZone();
    }

    /// <summary>Lenient like Java's: fields are kept apart and only joined into a date when read.</summary>
    public class Calendar : Java.Lang.Object
    {
        private readonly System.Collections.Generic.Dictionary<CalendarField, int> fields;

        private Calendar(DateTime now)
        {
            fields = new System.Collections.Generic.Dictionary<CalendarField, int>
            {
                [CalendarField.Year] = now.Year, [CalendarField.Month] = now.Month - 1, [CalendarField.DayOfMonth] = now.Day,
                [CalendarField.HourOfDay] = now.Hour, [CalendarField.Minute] = now.Minute,
            };
        }

        /// <summary>
        /// The zone argument is ignored and the fields come from the local DateTime.Now, unlike
        /// Java, where Calendar.getInstance(zone) gives the current time in that zone.
        /// </summary>
        public static Calendar GetInstance(TimeZone zone) => new Calendar(DateTime.Now);

        public void Set(CalendarField field, int value) => fields[field] = value;

        public DateTime ToDateTime() => new DateTime(fields[CalendarField.Year], 1, 1)
            .AddMonths(fields[CalendarField.Month]).AddDays(fields[CalendarField.DayOfMonth] - 1)
            .AddHours(fields[CalendarField.HourOfDay]).AddMinutes(fields[CalendarField.Minute]);
    }
}
