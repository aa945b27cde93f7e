/*
 * Drives the main screen through the AppTest helpers. Vignettes are stored through the web
 * screen's bridge, and the tests read back the list rows with their icons, colours and validity
 * marks. They then exercise the drawer, each row's menu, settings, exit and the permission answer.
 * The last test points the web screen at a local socket that accepts but never replies, to see
 * progress while loading and the error page once the connection drops.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Autofac;
using brabeRex.Android;
using brabeRex.Android.Activities;
using brabeRex.Core.Interfaces;
using Xunit;
using Resource = brabeRex.Android.Resource;

namespace brabeRex.Tests
{
    public class MainScreenTests : AppTest
    {
        /// <summary>
        /// Returns the titles of the drawer rows on the top activity, in list order.
        /// </summary>
        private static string[] DrawerTitles() => Host.Run(() =>
        {
            var list = Host.Top.FindViewById<ListView>(Resource.Id.list_slidermenu);
            return list.Children.Select(r => r.FindViewById<TextView>(Resource.Id.title).Text).ToArray();
        });

        /// <summary>
        /// A smallest width of 411 dp leads to portrait, and one of 600 dp to landscape.
        /// </summary>
        [Theory]
        [InlineData(411, ScreenOrientation.Portrait)]
        [InlineData(600, ScreenOrientation.Landscape)]
        public void StartAppliesTheSavedLanguageAndTheOrientation(int smallestWidth, ScreenOrientation orientation)
        {
            Host.SmallestWidthDp = smallestWidth;
            Start();
            Assert.Equal("My vignettes", Text(Resource.Id.labelVignettePartBottom));
            // German is saved, then Start runs again and must bring it back, which shows that the
            // saved language is applied on start.
            ChooseLanguage(1);
            Start();
            var main = Host.Run(() => Host.Top);
            Assert.IsType<MainActivity>(main);
            Assert.Equal(orientation, main.RequestedOrientation);
            Assert.Equal("Meine Vignetten", Text(Resource.Id.labelVignettePartBottom));
        }

        [Fact]
        public void TheListShowsEachStoredVignette()
        {
            Start();
            // The second vignette has no image stored (NULL).
            AddVignettes(Vignette(1, "LJ 123", "31.12.2099"), Vignette(2, "KR 7", "2020-01-01", "Car with trailer", "10/D").Replace(", '',", ", NULL,"));
            Assert.Equal(ViewStates.Visible, View<ListView>(Resource.Id.vignettes).Visibility);
            Assert.Equal("2", Text(Resource.Id.labelVignettePartCount));
            Host.Run(() =>
            {
                var valid = Row(0);
                Assert.Equal("LJ 123", valid.FindViewById<TextView>(Resource.Id.licensePlateTextView).Text);
                Assert.Equal("Austria", valid.FindViewById<TextView>(Resource.Id.countryNameTextView).Text);
                Assert.Equal("Car", valid.FindViewById<TextView>(Resource.Id.vignetteNameTextView).Text);
                // Dates stored as 1. 3. 2024 and 31.12.2099 show in the English layout, month
                // first.
                Assert.Equal("3/1/2024", valid.FindViewById<TextView>(Resource.Id.validFromTextView).Text);
                Assert.Equal("12/31/2099", valid.FindViewById<TextView>(Resource.Id.validToTextView).Text);
                // The &euro; entity is shown as the euro sign.
                Assert.Equal("€ 96,40", valid.FindViewById<TextView>(Resource.Id.priceTextView).Text);
                Assert.Equal(Resource.Drawable.ic_vignette_list, valid.FindViewById<ImageView>(Resource.Id.trailerOrCarImageView).ImageResource);
                Assert.Equal(ViewStates.Gone, valid.FindViewById(Resource.Id.expiredValidityView).Visibility);

                var expired = Row(1);
                // The Car with trailer row gets the caravan icon, and its past date gets the
                // expired mark and the inactive background.
                Assert.Equal(Resource.Drawable.ic_caravan_list, expired.FindViewById<ImageView>(Resource.Id.trailerOrCarImageView).ImageResource);
                Assert.Equal(ViewStates.Visible, expired.FindViewById(Resource.Id.expiredValidityView).Visibility);
                Assert.Equal("drawable/vignette_background_inactive", expired.FindViewById(Resource.Id.backgroundRelativeLayout).Background.Name);
            });
        }

        [Fact]
        public void EachValidityHasItsColour()
        {
            Start();
            // Rows are inserted in this order, so the expected colours pair with these short
            // names; 10/D and 7/D share one colour.
            AddVignettes(new[] { "1/Y", "30/D", "10/D", "365/D", "7/D" }.Select((s, i) => Vignette(i, "P" + i, "31.12.2099", shortName: s)).ToArray());
            var colours = Host.Run(() => Rows.Children.Select(r => ((GradientDrawable)r.FindViewById(Resource.Id.backgroundRelativeLayout).Background).Color).ToArray());
            Assert.Equal(new int[] { Color.Rgb(132, 184, 43), Color.Rgb(243, 153, 41), Color.Rgb(225, 0, 35), Color.Rgb(69, 136, 209), Color.Rgb(225, 0, 35) }, colours);
        }

        [Fact]
        public void WithoutVignettesThePanelShowsInstead()
        {
            Start();
            // With no rows stored, the list and its count hide and the noVignettes panel shows.
            Assert.Equal(ViewStates.Gone, View<ListView>(Resource.Id.vignettes).Visibility);
            Assert.Equal(ViewStates.Gone, View<TextView>(Resource.Id.labelVignettePartCount).Visibility);
            Assert.Equal(ViewStates.Visible, View<RelativeLayout>(Resource.Id.noVignettes).Visibility);
        }

        [Fact]
        public void TheDrawerOpensClosesAndActsOnceClosed()
        {
            Start();
            var drawer = View<DrawerLayout>(Resource.Id.drawer_layout);
            Tap(Resource.Id.btn_menu);
            Assert.True(drawer.IsDrawerOpen(0));
            // Back closes an open drawer instead of leaving the main screen.
            Host.Run(() => Host.Top.OnBackPressed());
            Settle();
            Assert.False(drawer.IsDrawerOpen(0));
            Assert.IsType<MainActivity>(Host.Top);
            Assert.Equal(new[] { "Buy vignette", "Add vignette", "Check validity", "Claim", "Issuer information", "Help", "Settings", "Exit" }, DrawerTitles());
            // Help opens the help page bundled in the app's assets in the web screen.
            Drawer("Help");
            WaitFor<WebActivity>();
            Assert.Equal("file:///android_asset/help.html", Web.Url);
        }

        [Fact]
        public void DeleteRemovesTheVignetteAndRefreshes()
        {
            Start();
            AddVignettes(Vignette(1, "LJ 1", "31.12.2099"), Vignette(2, "LJ 2", "31.12.2099"));
            // Item 1 deletes the first row; the list reloads, so the count drops to 1 and LJ 2
            // moves up.
            ContextItem(0, 1);
            Assert.Equal("1", Text(Resource.Id.labelVignettePartCount));
            Assert.Equal("LJ 2", Host.Run(() => Row(0).FindViewById<TextView>(Resource.Id.licensePlateTextView).Text));
        }

        [Fact]
        public void RenewIsOfferedForExpiredVignettesAndNeedsACountryCode()
        {
            Start();
            AddVignettes(Vignette(1, "LJ 1", "31.12.2099"), Vignette(2, "LJ 2", "01.01.2020", countryCode: "null"));
            // A valid vignette's menu has only items 0 and 1; renew, item 2, is offered on the
            // expired row.
            Host.Run(() => Row(0).FindViewById(Resource.Id.vignetteMenuButton).PerformClick());
            Assert.Equal(new[] { 0, 1 }, Host.ContextMenu.Items.Select(i => i.ItemId));
            // The expired row was stored with a SQL NULL country code, so renew shows the message,
            // and after OK no dialog is left.
            ContextItem(1, 2);
            Assert.Equal("This vignette cannot be bought again from here.", Dialog.Message);
            Press("OK");
            Assert.Null(Dialog);
        }

        [Fact]
        public void OkFromTheWebScreenRefreshesTheListAndBackDoesNot()
        {
            Start();
            OpenWeb();
            Insert(Vignette(1, "LJ 1", "31.12.2099"));
            // Back leaves the list stale, so the noVignettes panel still shows although a row was
            // stored.
            Host.Run(() => Host.Top.OnBackPressed());
            WaitFor<MainActivity>();
            Settle();
            Assert.Equal(ViewStates.Visible, View<RelativeLayout>(Resource.Id.noVignettes).Visibility);
            // AddVignettes with no rows just goes home through the bridge, which reloads the list
            // and finds the row stored earlier.
            AddVignettes();
            Assert.Equal("1", Text(Resource.Id.labelVignettePartCount));
        }

        [Fact]
        public void OkFromSettingsRecreatesTheMainScreenInTheNewLanguage()
        {
            Start();
            AddVignettes(Vignette(1, "LJ 1", "31.12.2099"));
            var before = Host.Run(() => Host.Top);
            ChooseLanguage(1);
            WaitFor<MainActivity>();
            // Saving settings replaces the main screen with a new activity rather than updating
            // the old one.
            Assert.NotSame(before, Host.Run(() => Host.Top));
            Assert.Equal("Meine Vignetten", Text(Resource.Id.labelVignettePartBottom));
            Assert.Equal("Vignette kaufen", DrawerTitles()[0]);
            // Rows now show in the new language: the DE country name and a German date layout.
            Assert.Equal("Österreich", Host.Run(() => Row(0).FindViewById<TextView>(Resource.Id.countryNameTextView).Text));
            Assert.Equal("01.03.2024", Host.Run(() => Row(0).FindViewById<TextView>(Resource.Id.validFromTextView).Text));
        }

        [Fact]
        public void ExitEndsTheApp()
        {
            Start();
            Drawer("Exit");
            // Exit finishes every activity, and the host then reports the app as no longer alive.
            Assert.True(Host.WaitFor(() => !Host.Alive));
            Assert.Empty(Host.Activities);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AGrantedPhoneStatePermissionOpensSettings(bool granted)
        {
            Start();
            Host.PermissionGranted = granted;
            // The permission answer follows Host.PermissionGranted, which is set after Start; only
            // a grant moves to the settings screen.
            Host.Run(() => ActivityCompat.RequestPermissions(Host.Top, new[] { global::Android.Manifest.Permission.ReadPhoneState }, 0));
            Settle();
            Assert.Equal(granted, Host.Top is SettingsActivity);
        }

        [Fact]
        public void SettingsSavesThePhoneNumberAndLanguageAndBackDoesNot()
        {
            Start();
            Drawer("Settings");
            WaitFor<SettingsActivity>();
            Host.Run(() => View<EditText>(Resource.Id.phoneNumber).Text = "+38640111222");
            // Back from settings discards the typed number, so the stored one stays empty.
            Host.Run(() => Host.Top.OnBackPressed());
            WaitFor<MainActivity>();
            var user = BraberexApplication.Container.Resolve<IUserService>();
            Assert.Equal("", user.GetUserInfo().PhoneNumber);

            Drawer("Settings");
            WaitFor<SettingsActivity>();
            Host.Run(() => View<EditText>(Resource.Id.phoneNumber).Text = "+38640111222");
            Host.Run(() => View<Spinner>(Resource.Id.language).PerformItemClick(null, 1, 1));
            Tap(Resource.Id.btnSave);
            WaitFor<MainActivity>();
            Assert.Equal("+38640111222", user.GetUserInfo().PhoneNumber);
            // Language position 1 is stored as country de.
            Assert.Equal("de", user.GetUserInfo().Country);

            // Settings now carries its German drawer title, and it reopens with the saved number
            // and language.
            Drawer("Einstellungen");
            WaitFor<SettingsActivity>();
            Assert.Equal("+38640111222", Text(Resource.Id.phoneNumber));
            Assert.Equal(1, View<Spinner>(Resource.Id.language).SelectedItemPosition);
        }

        [Fact]
        public void TheWebScreenShowsProgressWhileLoadingAndTheErrorPageWhenAPageFails()
        {
            Start();
            // Port 0 lets the system pick a free port. The listener accepts the connection but
            // never replies, so the page stays loading while the accepted client is held.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/";
            Host.Run(() => Host.Top.StartActivityForResult(new Intent(Host.Top, typeof(WebActivity)).PutExtra("url", url), 0));
            using (server.AcceptTcpClient())
            {
                Assert.Equal(url, Web.Url);
                Assert.True(Host.WaitFor(() => View<ProgressBar>(Resource.Id.webProgress).Visibility == ViewStates.Visible));
                Assert.IsType<brabeRex.Android.Core.NanoApps.JsInterface>(Bridge);
            }
            // Disposing the client and stopping the listener end the load with an error. The web
            // screen then shows the bundled error page and hides its progress bar.
            server.Stop();
            Assert.True(Host.WaitFor(() => Web.Url == "file:///android_asset/localerror.html" && Web.Page != null));
            Assert.Equal(ViewStates.Gone, View<ProgressBar>(Resource.Id.webProgress).Visibility);
        }
    }
}
