// Stand-in for Xamarin's Android.Content.Res: resources are read from the app's Resources/ folders
// (copied beside the built app), their ids and names from the app's Resource.designer.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; }
    }

    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Host.AppDir, "Assets", fileName));
    }

    public class TypedArray : Java.Lang.Object
    {
        private readonly Resources resources;
        private readonly string[] items;

        internal TypedArray(Resources resources, string[] items) { this.resources = resources; this.items = items; }

        public int GetResourceId(int index, int defValue) =>
            index < items.Length && items[index].StartsWith("@") ? resources.IdOf(items[index]) : defValue;

        /// <summary>
        /// Does nothing in this stub, so the array stays usable; on Android, Recycle hands the
        /// array back for reuse and it must not be read afterwards.
        /// </summary>
        public void Recycle() { }
    }

    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        private static readonly Dictionary<string, string> TypeNames = new Dictionary<string, string>
        {
            ["Boolean"] = "bool", ["Attribute"] = "attr", ["string-array"] = "array", ["integer-array"] = "array",
        };

        private readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private readonly Dictionary<string, Dictionary<string, XElement>> values = new Dictionary<string, Dictionary<string, XElement>>();
        private readonly string root;
        private readonly string[] folders;

        /// <summary>Reads the ids of the app's Resource class and every values folder.</summary>
        internal Resources(Assembly app, string appDir)
        {
            root = Path.Combine(appDir, "Resources");
            folders = Directory.GetDirectories(root).Select(Path.GetFileName).ToArray();
            var designer = app.GetCustomAttribute<Runtime.ResourceDesignerAttribute>();
            foreach (var type in app.GetType(designer.FullName).GetNestedTypes())
            {
                var kind = TypeNames.TryGetValue(type.Name, out var n) ? n : type.Name.ToLowerInvariant();
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetValue(null);
                    names[id] = kind + "/" + field.Name;
                    ids[kind + "/" + field.Name] = id;
                }
            }
            foreach (var dir in Directory.GetDirectories(root, "values*"))
            {
                var table = values[Path.GetFileName(dir)] = new Dictionary<string, XElement>();
                foreach (var e in Directory.GetFiles(dir, "*.xml").SelectMany(f => XElement.Load(f).Elements()))
                {
                    var kind = TypeNames.TryGetValue(e.Name.LocalName, out var n) ? n : e.Name.LocalName;
                    table[kind + "/" + ((string)e.Attribute("name")).Replace('.', '_')] = e;
                }
            }
        }

        public Configuration Configuration { get; } = new Configuration { Locale = new Java.Util.Locale("en", "US") };

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>
        /// Only the locale is copied, and the metrics argument is ignored, unlike Android, which
        /// applies the whole configuration and display metrics.
        /// </summary>
        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics) => Configuration.Locale = config.Locale;

        /// <summary>"type/name" of an id, as the designer names it.</summary>
        public string NameOf(int id) => names.TryGetValue(id, out var name) ? name : null;

        public int IdOf(string reference)
        {
            var key = reference.TrimStart('@', '+').Replace('.', '_');
            return ids.TryGetValue(key, out var id) ? id : throw new NotFoundException("Resource " + reference);
        }

        /// <summary>Folders of a kind whose qualifiers fit the device, best first: language, then width.</summary>
        internal IEnumerable<string> Folders(string kind) => folders
            .Where(d => d.Split('-')[0] == kind && d.Split('-').Skip(1).All(Fits))
            .OrderBy(d => d.Contains("-sw") ? 1 : d.Contains("-") ? 0 : 2);

        /// <summary>
        /// Only sw…dp and bare language qualifiers are handled, so a folder such as values-en-rUS
        /// never fits here, though Android would pick it for an en_US device.
        /// </summary>
        private bool Fits(string qualifier) => qualifier.StartsWith("sw") && qualifier.EndsWith("dp")
            ? int.Parse(qualifier.Substring(2, qualifier.Length - 4)) <= Host.SmallestWidthDp
            : qualifier == Configuration.Locale.Language;

        private XElement Value(int id)
        {
            var name = NameOf(id);
            foreach (var folder in Folders("values"))
                if (name != null && values[folder].TryGetValue(name, out var value)) return value;
            throw new NotFoundException($"Resource ID #0x{id:x} ({name})");
        }

        internal string FileOf(string kind, int id)
        {
            var name = NameOf(id)?.Substring(kind.Length + 1);
            var file = name == null ? null : Folders(kind).SelectMany(f => Directory.GetFiles(Path.Combine(root, f), name + ".*")).FirstOrDefault();
            return file ?? throw new NotFoundException($"Resource ID #0x{id:x} ({kind}/{name})");
        }

        private static string Text(string raw) => raw.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");

        public string GetString(int id) => Text(Value(id).Value);

        public bool GetBoolean(int id) => bool.Parse(Value(id).Value.Trim());

        public string[] GetStringArray(int id) => Value(id).Elements("item")
            .Select(i => i.Value.StartsWith("@string/") ? GetString(IdOf(i.Value)) : Text(i.Value)).ToArray();

        public TypedArray ObtainTypedArray(int id) => new TypedArray(this, Value(id).Elements("item").Select(i => i.Value.Trim()).ToArray());

        internal void CheckStyle(int id) => Value(id);

        /// <summary>
        /// Always gives 0 for the "android" package, unlike Android, which looks such names up
        /// among the framework's resources; for other packages defPackage is ignored.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) =>
            defPackage == "android" || !ids.TryGetValue(defType + "/" + name, out var id) ? 0 : id;

        private readonly Dictionary<int, int[]> shapes = new Dictionary<int, int[]>();

        /// <summary>A &lt;shape&gt; is a GradientDrawable with its solid colour; any other drawable is plain.</summary>
        public Drawable GetDrawable(int id)
        {
            var file = FileOf("drawable", id);
            if (!file.EndsWith(".xml")) return new Drawable { Name = NameOf(id) };
            if (!shapes.TryGetValue(id, out var state))
            {
                var color = (string)XElement.Load(file).Element("solid")?.Attribute(Host.AndroidNs + "color");
                shapes[id] = state = new[] { color == null ? 0 : (int)Graphics.Color.ParseColor(color) };
            }
            return new GradientDrawable { Name = NameOf(id), State = state };
        }
    }
}
