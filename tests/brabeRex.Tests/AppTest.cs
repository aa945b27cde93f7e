/*
 * Base for the screen tests. Its constructor, which xUnit runs before each test, resets the shared
 * static Host to a connected phone with the permission granted and wipes the personal folder.
 * Helpers find views on Host.Top inside Host.Run, and those that act end with Settle, which fails
 * on any error the Host collected. Insert and AddVignettes store rows built by Vignette and Names
 * through the web screen's bridge, and the assembly attribute runs tests one at a time because
 * they all share Host.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Net;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using brabeRex.Android;
using brabeRex.Android.Activities;
using brabeRex.Android.Core.NanoApps;
using Xunit;
using Resource = brabeRex.Android.Resource;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace brabeRex.Tests
{
    /// <summary>
    /// Starts the app afresh on the stand-in host, with an empty data folder, as a new user would.
    /// </summary>
    public abstract class AppTest
    {
        /// <summary>
        /// The columns after LocalID match, in order, the values Vignette produces. LocalID is an
        /// integer primary key and is left out of the insert, so SQLite numbers the rows itself.
        /// </summary>
        protected const string CreateVignettes = "create table braberexDB (LocalID integer primary key, Validity text, VignetteId integer, VignetteType integer, LicensePlateNumber text, Price text, ValidityStart text, ValidityStop text, Image text, VignetteNames text, VignetteShortNames text, CountryNames text, CountryCode text, InvoiceDocumentGuid text, InvoiceDocumentId integer)";

        protected AppTest()
        {
            Host.Connection = ConnectivityType.Wifi;
            Host.SmallestWidthDp = 411;
            Host.PermissionGranted = true;
            var data = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (Directory.Exists(data)) Directory.Delete(data, true);
            Directory.CreateDirectory(data);
        }

        protected static void Start()
        {
            // A second Start within a test starts the app anew on the same data folder, because
            // the constructor does not run again; saved settings therefore survive it.
            Host.Start(typeof(BraberexApplication).Assembly);
            Host.Idle();
        }

        /// <summary>Waits for the app to settle and fails on what its UI thread threw.</summary>
        protected static void Settle()
        {
            Host.Idle();
            Assert.Empty(Host.Errors);
        }

        protected static T View<T>(int id) where T : View => Host.Run(() => Host.Top.FindViewById<T>(id));

        protected static string Text(int id) => View<TextView>(id).Text;

        protected static void Tap(int id)
        {
            // Settling after the click lets the next assertions see its full effect, and fails the
            // test if the click threw.
            Host.Run(() => Host.Top.FindViewById(id).PerformClick());
            Settle();
        }

        protected static void Drawer(string title)
        {
            Tap(Resource.Id.btn_menu);
            Host.Run(() =>
            {
                var list = Host.Top.FindViewById<ListView>(Resource.Id.list_slidermenu);
                // First throws when no row carries the title, so callers must pass it in the
                // current language, such as Einstellungen after switching to German.
                var position = Enumerable.Range(0, list.ChildCount).First(i => list.GetChildAt(i).FindViewById<TextView>(Resource.Id.title).Text == title);
                list.PerformItemClick(list.GetChildAt(position), position, position);
            });
            Settle();
        }

        /// <summary>Chooses a language in settings and saves.</summary>
        protected static void ChooseLanguage(int position)
        {
            Drawer("Settings");
            WaitFor<SettingsActivity>();
            Host.Run(() => View<Spinner>(Resource.Id.language).PerformItemClick(null, position, position));
            Tap(Resource.Id.btnSave);
        }

        protected static ListView Rows => View<ListView>(Resource.Id.vignettes);

        protected static View Row(int position) => Host.Run(() => Rows.GetChildAt(position));

        /// <summary>
        /// Item ids seen in the tests are 0 and 1 on a valid vignette, where 1 deletes, and 2,
        /// offered only on an expired one, which renews.
        /// </summary>
        protected static void ContextItem(int row, int item)
        {
            Host.Run(() => Row(row).FindViewById(Resource.Id.vignetteMenuButton).PerformClick());
            Host.Run(() => Host.ContextMenu.PerformIdentifierAction(item, 0));
            Settle();
        }

        protected static void WaitFor<T>() where T : Activity => Assert.True(Host.WaitFor(() => Host.Top is T), "no " + typeof(T).Name);

        protected static WebView Web => View<WebView>(Resource.Id.webView);

        /// <summary>The bridge the web screen gives its pages.</summary>
        protected static JsInterface Bridge => (JsInterface)Web.JavascriptInterfaces.Values.Single();

        protected static Dialog Dialog => Host.Run(() => Host.Dialogs.LastOrDefault());

        protected static void Press(string button)
        {
            Host.Run(() => Host.Dialogs.Last().Buttons.First(b => b.Text == button).PerformClick());
            Settle();
        }

        protected static void OpenWeb()
        {
            Tap(Resource.Id.btnMessage);
            WaitFor<WebActivity>();
        }

        /// <summary>Stores vignettes as a page does, through the bridge of the open web screen.</summary>
        protected static string Insert(params string[] rows)
        {
            // The create statement's answer is not checked, so a second Insert in one test carries
            // on past the existing table; each insert, however, must answer OK.
            var token = Bridge.connectSync();
            Bridge.executeQuerySync(token, CreateVignettes);
            foreach (var row in rows)
                Assert.Equal("OK", Bridge.executeQuerySync(token, "insert into braberexDB (VignetteId, VignetteType, LicensePlateNumber, Price, ValidityStart, ValidityStop, Image, VignetteNames, VignetteShortNames, CountryNames, CountryCode, InvoiceDocumentGuid, InvoiceDocumentId) values (" + row + ")"));
            return token;
        }

        /// <summary>Puts vignettes into the database as a page does, and goes home.</summary>
        protected static void AddVignettes(params string[] rows)
        {
            OpenWeb();
            Insert(rows);
            // Going home through the bridge, rather than by Back, is what makes the main screen
            // reload its list.
            Bridge.navigateHome();
            WaitFor<MainActivity>();
            Settle();
        }

        /// <summary>
        /// Gives a quoted SQL literal holding the localized JSON list; Names("Car") yields
        /// '{"List":[{"Language":"EN","Value":"Car"}]}'.
        /// </summary>
        protected static string Names(string en, string de = null) =>
            "'{\"List\":[{\"Language\":\"EN\",\"Value\":\"" + en + "\"}" + (de == null ? "" : ",{\"Language\":\"DE\",\"Value\":\"" + de + "\"}") + "]}'";

        /// <summary>A row of braberexDB's columns, from VignetteId to InvoiceDocumentId.</summary>
        protected static string Vignette(int id, string plate, string validTo, string name = "Car", string shortName = "1/Y", string countryCode = "'AT'") =>
            $"{id}, 1, '{plate}', '&euro; 96,40', '1. 3. 2024', '{validTo}', '', {Names(name)}, {Names(shortName)}, {Names("Austria", "Österreich")}, {countryCode}, 'guid-{id}', {id}";
    }
}
