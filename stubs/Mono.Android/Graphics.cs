// Stand-in for Xamarin's Android.Graphics, Android.Text and Android.Net: the members this app calls.
// The connection is the stand-in host's device setting.
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Android.App;

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string path) { Path = path; }
        public string Path { get; }

        /// <summary>Fails for a font that is not among the assets.</summary>
        public static Typeface CreateFromAsset(Content.Res.AssetManager mgr, string path)
        {
            mgr.Open(path).Dispose();
            return new Typeface(path);
        }
    }

    public class Bitmap : Java.Lang.Object { }

    public struct Color
    {
        private readonly int argb;
        private Color(int argb) { this.argb = argb; }

        public static Color Rgb(int red, int green, int blue) => new Color(unchecked((int)0xff000000) | red << 16 | green << 8 | blue);

        public static Color ParseColor(string colorString)
        {
            // Only hex strings are read here; Android's parseColor also accepts color names such
            // as "red", which throw FormatException in this stub.
            var value = uint.Parse(colorString.TrimStart('#'), NumberStyles.HexNumber);
            return new Color(unchecked((int)(colorString.Length == 7 ? 0xff000000 | value : value)));
        }

        public static implicit operator int(Color color) => color.argb;
        public override string ToString() => "#" + (argb & 0xffffff).ToString("x6");
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public string Name { get; set; }
        public virtual Drawable Mutate() => this;
    }

    /// <summary>As on a device, drawables of one resource share their state until Mutate.</summary>
    public class GradientDrawable : Drawable
    {
        internal int[] State = new int[1];
        public int Color { get => State[0]; set => State[0] = value; }
        public void SetColor(int argb) => Color = argb;
        public override Drawable Mutate() { State = new[] { Color }; return this; }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public enum SpanTypes { ExclusiveExclusive = 33 }

    public class SpannableString : Java.Lang.Object, ISpanned
    {
        private readonly string text;
        public SpannableString(string text) { this.text = text; }
        public SpannableString(Java.Lang.ICharSequence text) { this.text = text.ToString(); }
        /// <summary>
        /// Spans are dropped in this stub, so the text keeps no styling or clickable parts, unlike
        /// Android.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { }
        public override string ToString() => text;
    }

    public static class Html
    {
        /// <summary>Strips the tags (a line break for br and p ends) and decodes the entities.</summary>
        public static ISpanned FromHtml(string source)
        {
            var text = Regex.Replace(source, @"<\s*(br|/p)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            return new SpannableString(WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)).Trim());
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod { }
}

namespace Android.Text.Style
{
    public abstract class ClickableSpan : Java.Lang.Object
    {
        public abstract void OnClick(Views.View widget);
    }
}

namespace Android.Net
{
    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public class Uri : Java.Lang.Object
    {
        private readonly string uri;
        private Uri(string uri, string path) { this.uri = uri; Path = path; }
        public string Path { get; }
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath, file.AbsolutePath);
        /// <summary>
        /// System.Uri throws for a relative or malformed string, while Android's Uri.parse accepts
        /// any string without validating it.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString, new System.Uri(uriString).AbsolutePath);
        public override string ToString() => uri;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected { get; internal set; }
        public ConnectivityType Type { get; internal set; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Host.Connection is ConnectivityType type ? new NetworkInfo { IsConnected = true, Type = type } : null;
    }
}
