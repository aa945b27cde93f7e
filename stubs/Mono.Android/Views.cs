// Stand-in for Xamarin's Android.Views and Android.Widget: views inflated from the layouts' XML,
// list rows built by their adapters, context menus. PerformClick and PerformItemClick are how a
// user acts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Start = 8388611 }

    [Flags]
    public enum SoftInput { AdjustResize = 16, AdjustPan = 32 }

    public enum WindowFeatures { NoTitle = 1 }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 1024 }

    public class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }
    }

    public class View : Java.Lang.Object
    {
        private IOnClickListener listener;

        public View(Context context) { Context = context; }

        public interface IOnClickListener { void OnClick(View v); }

        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public bool Pressed { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams();
        public Drawable Background { get; set; }
        /// <summary>
        /// Always null here; on Android a view attached to a window gives that window's token.
        /// </summary>
        public OS.IBinder WindowToken => null;
        internal bool ContextMenuRegistered;

        public event EventHandler Click;

        public void SetOnClickListener(IOnClickListener l) => listener = l;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            listener?.OnClick(this);
            return Click != null || listener != null;
        }

        public void SetBackgroundResource(int resid) => Background = Resources.GetDrawable(resid);

        public void ClearFocus() { }

        public virtual View FindViewById(int id) => Id == id && id != -1 ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams : Java.Lang.Object
        {
            public int Width { get; set; } = -1;
        }

        public IReadOnlyList<View> Children => children;
        public int ChildCount => children.Count;
        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list, unlike Android,
        /// which returns null.
        /// </summary>
        public View GetChildAt(int index) => children[index];
        public int IndexOfChild(View child) => children.IndexOf(child);

        public void AddView(View child)
        {
            // A child that already has a parent is accepted and just re-parented, unlike Android,
            // which throws IllegalStateException.
            child.Parent = this;
            children.Add(child);
        }

        /// <summary>
        /// Removed children keep their Parent here, unlike Android, where it becomes null.
        /// </summary>
        public void RemoveAllViews() => children.Clear();

        public override View FindViewById(int id) => base.FindViewById(id) ?? children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
    }

    /// <summary>Each element becomes the stand-in view of its name; ids, texts and visibility are read.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly Dictionary<string, Type> Types = typeof(View).Assembly.GetTypes()
            .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract).ToDictionary(t => t.Name);

        private readonly Context context;

        public LayoutInflater(Context context) { this.context = context; }

        public View Inflate(int resource, ViewGroup root)
        {
            var view = Create(XElement.Load(context.Resources.FileOf("layout", resource)));
            // The inflated view is returned even when root is given, unlike Android, which
            // attaches it and returns root.
            root?.AddView(view);
            return view;
        }

        private View Create(XElement e)
        {
            var name = e.Name.LocalName.Split('.').Last();
            if (!Types.TryGetValue(name, out var type)) throw new InflateException("Error inflating class " + e.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)e.Attribute(Host.AndroidNs + "id");
            if (id != null) view.Id = context.Resources.IdOf(id);
            var text = (string)e.Attribute(Host.AndroidNs + "text");
            if (view is TextView textView && text != null)
                textView.Text = text.StartsWith("@string/") ? context.GetString(context.Resources.IdOf(text)) : text;
            switch ((string)e.Attribute(Host.AndroidNs + "visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            if (view is ViewGroup group)
                foreach (var child in e.Elements()) group.AddView(Create(child));
            return view;
        }
    }

    public interface IContextMenuContextMenuInfo { }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
        IContextMenuContextMenuInfo MenuInfo { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
    }

    public interface IContextMenu : IMenu { }

    public class ContextMenu : Java.Lang.Object, IContextMenu
    {
        private class MenuItem : Java.Lang.Object, IMenuItem
        {
            public int ItemId { get; set; }
            public int Order { get; set; }
            public string Title { get; set; }
            public IContextMenuContextMenuInfo MenuInfo { get; set; }
        }

        private readonly Activity activity;
        private readonly IContextMenuContextMenuInfo info;
        private readonly List<MenuItem> items = new List<MenuItem>();

        internal ContextMenu(Activity activity, IContextMenuContextMenuInfo info) { this.activity = activity; this.info = info; }

        public IReadOnlyList<IMenuItem> Items => items.OrderBy(i => i.Order).ToList();

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem { ItemId = itemId, Order = order, Title = title, MenuInfo = info };
            items.Add(item);
            return item;
        }

        /// <summary>The user's choice: the menu closes and the activity's OnContextItemSelected runs.</summary>
        public bool PerformIdentifierAction(int id, int flags)
        {
            Host.ContextMenu = null;
            var item = items.FirstOrDefault(i => i.ItemId == id);
            return item != null && activity.ContextItemSelected(item);
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(OS.IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; } = string.Empty;
        /// <summary>
        /// Spans are lost: the getter wraps the plain Text and the setter keeps only ToString,
        /// unlike Android, which keeps the styled text.
        /// </summary>
        public Java.Lang.ICharSequence TextFormatted { get => new Text.SpannableString(Text); set => Text = value.ToString(); }
        public Typeface Typeface { get; private set; }
        public Color TextColor { get; private set; }
        public Text.Method.IMovementMethod MovementMethod { get; set; }
        /// <summary>
        /// The style is ignored, unlike Android, which applies it to the typeface (for example,
        /// bold).
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
        public void SetTextColor(Color color) => TextColor = color;
        public void SetMaxWidth(int maxpixels) { }
        public void SetTextSize(Util.ComplexUnitType unit, float size) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType FitCenter = new ScaleType();
        }

        public int ImageResource { get; private set; }

        /// <summary>Loads the drawable, so a missing one fails as on Android.</summary>
        public void SetImageResource(int resId)
        {
            Resources.GetDrawable(resId);
            ImageResource = resId;
        }

        public void SetScaleType(ScaleType scaleType) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
        public int Progress { get; set; }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        private readonly Context context;
        private readonly int resource;
        private readonly IList<T> objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            resource = textViewResourceId;
            this.objects = objects;
        }

        public override int Count => objects.Count;
        public override T this[int position] => objects[position];
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)(convertView ?? new LayoutInflater(context).Inflate(resource, null));
            view.Text = objects[position].ToString();
            return view;
        }
    }

    /// <summary>Its children are the rows its adapter's GetView builds.</summary>
    public abstract class AdapterView : ViewGroup
    {
        private BaseAdapter adapter;

        protected AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
        {
            public AdapterContextMenuInfo(int position) { Position = position; }
            public int Position { get; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) adapter.Changed -= Rebuild;
                adapter = value;
                if (adapter != null) adapter.Changed += Rebuild;
                Rebuild();
            }
        }

        private void Rebuild()
        {
            RemoveAllViews();
            // Every row is built at once, with no convertView, unlike Android's ListView, which
            // builds only visible rows and reuses them.
            for (var i = 0; adapter != null && i < adapter.Count; i++) AddView(adapter.GetView(i, null, this));
        }

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(position));
            return ItemClick != null;
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }

        public int SelectedItemPosition { get; private set; }

        public void SetSelection(int position) => SelectedItemPosition = position;

        /// <summary>Choosing a row of the drop-down selects it.</summary>
        public override bool PerformItemClick(View view, int position, long id)
        {
            SetSelection(position);
            return true;
        }
    }
}
