// Stand-in launcher: the host's part of a device. It starts the app's Application and its
// MainLauncher activity on the Mono.Android stand-in, prints the screen, and passes on a user's
// touches, one command a line.
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Net;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

public static class Launcher
{
    private const string Help = "commands: tap ID | type ID TEXT | item ID N | menu ROW ITEM | button N|TEXT | date YYYY-MM-DD | cancel |"
        + " js METHOD [ARG...] | back | network wifi|mobile|none | wait | screen | quit  (quote an argument with spaces: \"a b\")";

    public static void Main(string[] args)
    {
        Host.Start(typeof(brabeRex.Android.BraberexApplication).Assembly);
        Host.Idle();
        Print();
        Console.WriteLine(Help);
        string line;
        while (Host.Alive && (line = Console.ReadLine()) != null)
        {
            var words = Regex.Matches(line, "\"((?:[^\"\\\\]|\\\\.)*)\"|(\\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? Regex.Unescape(m.Groups[1].Value) : m.Groups[2].Value).ToArray();
            if (words.Length == 0) continue;
            if (words[0] == "quit") break;
            try { Do(words); }
            catch (Exception e) { Console.WriteLine("! " + (e.InnerException ?? e).Message); }
            Host.Idle(words[0] == "wait" ? 1500 : 300);
            Print();
        }
        if (!Host.Alive) Console.WriteLine("(the app has ended)");
    }

    private static View Find(string id) => Host.Top.FindViewById(Host.Resources.IdOf("@id/" + id))
        ?? throw new ArgumentException("no view " + id);

    private static void Do(string[] w)
    {
        switch (w[0])
        {
            case "tap": Host.Run(() => Find(w[1]).PerformClick()); break;
            case "type": Host.Run(() => ((TextView)Find(w[1])).Text = w[2]); break;
            case "item":
                Host.Run(() => { var list = (AdapterView)Find(w[1]); var n = int.Parse(w[2]); list.PerformItemClick(list.GetChildAt(n), n, n); });
                break;
            case "menu":
                Host.Run(() => ((ViewGroup)Find("vignettes")).GetChildAt(int.Parse(w[1])).FindViewById(Host.Resources.IdOf("@id/vignetteMenuButton")).PerformClick());
                Host.Run(() => Host.ContextMenu.PerformIdentifierAction(int.Parse(w[2]), 0));
                break;
            case "button":
                Host.Run(() =>
                {
                    var buttons = Host.Dialogs.Last().Buttons.ToList();
                    (int.TryParse(w[1], out var n) ? buttons[n] : buttons.First(b => b.Text == w[1])).PerformClick();
                });
                break;
            case "date":
                var date = DateTime.Parse(w[1]);
                Host.Run(() => { Host.DatePicker.OnDayOfMonthSelected(date.Year, date.Month - 1, date.Day); Host.DatePicker.NotifyOnDateListener(); });
                break;
            case "cancel": Host.Run(() => Host.DatePicker.Cancel()); break;
            case "js": Console.WriteLine("= " + Task.Run(() => Bridge(w)).Result); break;
            case "back": Host.Run(() => Host.Top.OnBackPressed()); break;
            case "network": Host.Connection = w[1] == "wifi" ? ConnectivityType.Wifi : w[1] == "mobile" ? ConnectivityType.Mobile : (ConnectivityType?)null; break;
            case "wait": case "screen": break;
            default: Console.WriteLine(Help); break;
        }
    }

    /// <summary>Calls a bridge method by name, off the UI thread, as a page's script would.</summary>
    private static object Bridge(string[] w)
    {
        var web = Host.Run(() => All(Host.Top.Window.DecorView).OfType<WebView>().First());
        var bridge = web.JavascriptInterfaces.Values.First();
        var method = bridge.GetType().GetMethods().First(m => m.Name == w[1] && m.GetParameters().Length == w.Length - 2);
        try { return method.Invoke(bridge, w.Skip(2).ToArray<object>()); }
        catch (TargetInvocationException e) { throw e.InnerException; }
    }

    private static System.Collections.Generic.IEnumerable<View> All(View view) =>
        new[] { view }.Concat((view as ViewGroup)?.Children.SelectMany(All) ?? Enumerable.Empty<View>());

    private static void Print() => Host.Run(() =>
    {
        Console.WriteLine("------------------------------------------------------------");
        foreach (var error in Host.Errors) Console.WriteLine("! the app failed: " + error);
        Host.Errors.Clear();
        if (Host.Top == null) return;
        Console.WriteLine($"[{Host.Top.GetType().Name}]");
        Print(Host.Top.Window.DecorView, "");
        foreach (var dialog in Host.Dialogs)
            Console.WriteLine($"dialog \"{dialog.Title}\": {dialog.Message}  buttons: {string.Join(" | ", dialog.Buttons.Select((b, i) => $"{i}={b.Text}"))}");
        if (Host.ContextMenu != null)
            Console.WriteLine("menu: " + string.Join(" | ", Host.ContextMenu.Items.Select(i => $"{i.ItemId}={i.Title}")));
        if (Host.DatePicker != null)
            Console.WriteLine($"date picker: {Host.DatePicker.Selected:yyyy-MM-dd} ({Host.DatePicker.MinDate?.ToDateTime():yyyy-MM-dd} to {Host.DatePicker.MaxDate?.ToDateTime():yyyy-MM-dd})");
        if (Host.Intents.Count > 0) Console.WriteLine("last intent: " + Host.Intents.Last());
    });

    private static void Print(View view, string indent, string row = null)
    {
        if (view.Visibility != ViewStates.Visible) return;
        if (row != null) Console.WriteLine(indent + row);
        var name = Host.Resources.NameOf(view.Id)?.Substring(3);
        var text = view is TextView t ? t.Text : view is WebView web ? $"{web.Url}{(web.Scripts.Count > 0 ? "  last script: " + web.Scripts.Last() : "")}"
            : view is ImageView image && image.ImageResource != 0 ? Host.Resources.NameOf(image.ImageResource) : "";
        if (view is Spinner spinner && spinner.ChildCount > 0) text = ((TextView)spinner.GetChildAt(spinner.SelectedItemPosition)).Text;
        if (view.Background is Android.Graphics.Drawables.GradientDrawable shape) text += $" [{shape.Name.Substring(9)} #{shape.Color & 0xffffff:x6}]";
        if (name != null || !string.IsNullOrEmpty(text)) Console.WriteLine($"{indent}{view.GetType().Name} {name} {text}".TrimEnd());
        if (view is ViewGroup group && !(view is Spinner))
            for (var i = 0; i < (view is DrawerLayout drawer && !drawer.IsDrawerOpen(0) ? 1 : group.ChildCount); i++)
                Print(group.GetChildAt(i), indent + "  ", view is AdapterView ? $"#{i}" : null);
    }
}
