/*
 * Tests run the app against a local HTTP portal whose answers come from files in a shared temp
 * folder. The fixture starts one listener for the whole test class. Each test's constructor clears
 * that folder and writes the provider links and the flow flag. The tests then check environment
 * selection, page loading and fallbacks, and invoice and PDF opening.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Android.App;
using Android.Widget;
using Autofac;
using brabeRex.Android;
using brabeRex.Android.Activities;
using brabeRex.Core.Interfaces;
using Xunit;
using Resource = brabeRex.Android.Resource;

namespace brabeRex.Tests
{
    /// <summary>Starts the portal stand-in on this machine, on port 8888, for the tests that reach it.</summary>
    public sealed class PortalFixture : IDisposable
    {
        /// <summary>
        /// This fixed path is shared by every test in the class. The portal is started on it and
        /// the tests write its input files here.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "brabeRex.Portal");
        private readonly HttpListener listener;

        public PortalFixture()
        {
            Directory.CreateDirectory(Folder);
            listener = Portal.Start(Folder);
        }

        /// <summary>
        /// xUnit calls this once, after the last test of the class, so the listener stays open
        /// across all the tests.
        /// </summary>
        public void Dispose() => listener.Close();
    }

    /// <summary>The jobs that reach the environment-link providers and the portal.</summary>
    public class PortalTests : AppTest, IClassFixture<PortalFixture>
    {
        private const string Provider = "http://dev-provider.example:8888/";
        private const string Number = "+38640111222";
        private readonly string folder;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test while the
        /// fixture is reused. Only files are deleted, not directories, so each test starts from the
        /// same links, an empty documents folder and the flag set to true.
        /// </summary>
        public PortalTests(PortalFixture portal)
        {
            folder = portal.Folder;
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories)) File.Delete(file);
            Directory.CreateDirectory(Path.Combine(folder, "documents"));
            Links($"main-scm * {Provider}dev|Dev|False",
                $"main-scm {Number} {Provider}test-scm/EnvironmentLinkProviderService|x|True",
                $"test-scm {Number} {Provider}test|Test|False");
            Flow(true);
        }

        /// <summary>
        /// This replaces links.txt with exactly these rows. Called with no rows it writes an empty
        /// file, which TheDefaultPortalServesWhenNoProviderAnswers relies on to get the default
        /// link.
        /// </summary>
        private void Links(params string[] rows) => File.WriteAllLines(Path.Combine(folder, "links.txt"), rows);

        /// <summary>
        /// The flag is stored as lowercase text. Later bridge reads reflect the file as it is at
        /// that moment.
        /// </summary>
        private void Flow(bool value) => File.WriteAllText(Path.Combine(folder, "NewChangeVignetteFlow"), value ? "true" : "false");

        /// <summary>
        /// This is true when any row of the slider menu has a title equal to the given text.
        /// </summary>
        private static bool DrawerHas(string title) => Host.Run(() =>
            Host.Top.FindViewById<ListView>(Resource.Id.list_slidermenu).Children
                .Any(r => r.FindViewById<TextView>(Resource.Id.title).Text == title));

        [Fact]
        public void TheEnvironmentComesFromTheProvidersForThePhoneNumber()
        {
            Start();
            Assert.True(DrawerHas("Cancel vignette"));
            OpenWeb();
            // The version is "1.0" plus a space and the name from the matching links row, here the
            // catch-all row for main-scm.
            Assert.Equal("1.0 Dev", Bridge.getAppVersionSync());
            Assert.Equal(Provider + "dev", Bridge.getLinkForMobile());
            Assert.Equal("True", Bridge.getNewChangeVignetteFlowSync());

            // A new number is looked up anew: its provider redirects, and that environment's flag
            // takes the cancellation entry out of the drawer.
            BraberexApplication.Container.Resolve<IUserService>().SavePhoneNumber(Number);
            // This is written before going home, so the drawer rebuilt for MainActivity reads
            // false and leaves out the cancellation entry.
            Flow(false);
            Assert.Equal(Provider + "test", Bridge.getLinkForMobile());
            Assert.Equal("1.0 Test", Bridge.getAppVersionSync());
            Bridge.navigateHome();
            WaitFor<MainActivity>();
            Assert.False(DrawerHas("Cancel vignette"));
            Assert.True(DrawerHas("Help"));
        }

        [Fact]
        public void TheDefaultPortalServesWhenNoProviderAnswers()
        {
            Links();
            Start();
            OpenWeb();
            Assert.Equal("https://portal.example/scm/", Bridge.getLinkForMobile());
            // With no environment name the version keeps its trailing space.
            Assert.Equal("1.0 ", Bridge.getAppVersionSync());
        }

        [Fact]
        public void APageOpensWhenReachableElseTheErrorPageOrTheNoInternetDialog()
        {
            Start();
            Tap(Resource.Id.btnBuy);
            WaitFor<WebActivity>();
            Assert.True(Host.WaitFor(() => Web.Url == Provider + "dev/purchase/" && Web.Page.Contains("purchase")));
            Host.Run(() => Host.Top.OnBackPressed());
            WaitFor<MainActivity>();

            // This single row sends every number to an address the test expects to fail. The next
            // page should then load the bundled error page instead of a remote one.
            Links($"main-scm * http://127.0.0.1:9/down|Down|False");
            BraberexApplication.Container.Resolve<IUserService>().SavePhoneNumber(Number);
            Drawer("Check validity");
            WaitFor<WebActivity>();
            Assert.Equal("file:///android_asset/localerror.html", Web.Url);
            Host.Run(() => Host.Top.OnBackPressed());
            WaitFor<MainActivity>();

            // Clearing the connection makes the buy button raise the dialog without leaving
            // MainActivity.
            Host.Connection = null;
            Tap(Resource.Id.btnBuy);
            Assert.Equal("No internet connection", Dialog.Title);
            Press("Close");
            Assert.IsType<MainActivity>(Host.Top);
        }

        [Fact]
        public void TheInvoiceIsDownloadedCachedAndOpened()
        {
            // Documents are named as id, underscore and guid. Vignette 7 maps to guid-7.
            File.WriteAllText(Path.Combine(folder, "documents", "7_guid-7.pdf"), "%PDF-1.4 invoice");
            File.WriteAllText(Path.Combine(folder, "documents", "8_guid-8.pdf"), "%PDF-1.4 other");
            Start();
            AddVignettes(Vignette(7, "LJ 7", "31.12.2099"), Vignette(8, "LJ 8", "31.12.2099"));
            // The vignette at index 1 is opened first, so the second intent belongs to index 0,
            // vignette 7. Its file name in the files folder matches the content URI.
            ContextItem(1, 0);
            Assert.True(Host.WaitFor(() => Host.Intents.Count == 1));
            ContextItem(0, 0);
            Assert.True(Host.WaitFor(() => Host.Intents.Count == 2));
            var view = Host.Intents[1].ChosenIntent;
            Assert.Equal("content://com.braberex.fileprovider/files/Z3VpZC03.pdf", view.Data.ToString());
            Assert.Equal("application/pdf", view.Type);
            var files = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Assert.Equal("%PDF-1.4 invoice", File.ReadAllText(Path.Combine(files, "Z3VpZC03.pdf")));

            // With the source gone and no connection, a third intent still appears without a
            // dialog. This shows the copy already saved in the files folder is reused.
            File.Delete(Path.Combine(folder, "documents", "7_guid-7.pdf"));
            Host.Connection = null;
            ContextItem(0, 0);
            Assert.Equal(3, Host.Intents.Count);
            Assert.Null(Dialog);
        }

        [Fact]
        public void TheInvoiceOpensFromItsRecordedDocumentElseAlertsWhenExpiredOrOffline()
        {
            Start();
            OpenWeb();
            var token = Insert(Vignette(1, "LJ 1", "31.12.2099"), Vignette(2, "LJ 2", "01.01.2020"), Vignette(3, "LJ 3", "31.12.2099"));
            // The token from Insert is required by executeQuerySync. Vignette 3 gets a row with no
            // file name, and vignette 1 points at a file written next.
            Bridge.executeQuerySync(token, "create table braberexDocument (localID integer primary key, invoiceDocumentId integer, invoiceDocumentGuid text, fileName text)");
            Bridge.executeQuerySync(token, "insert into braberexDocument (invoiceDocumentId, invoiceDocumentGuid, fileName) values (3, 'guid-3', NULL), (1, 'guid-1', 'invoice-1.pdf')");
            File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "invoice-1.pdf"), "%PDF");
            Bridge.navigateHome();
            WaitFor<MainActivity>();

            ContextItem(0, 0);
            Assert.EndsWith("/files/invoice-1.pdf", Host.Intents.Single().ChosenIntent.Data.ToString());
            ContextItem(1, 0);
            Assert.Equal("The invoice of an expired vignette is no longer available.", Dialog.Message);
            Press("OK");
            Host.Connection = null;
            // Index 2 is vignette 3. It has no recorded file, so going offline produces the
            // no-internet dialog instead of an intent.
            ContextItem(2, 0);
            Assert.Equal("No internet connection", Dialog.Title);
        }

        [Fact]
        public void RenewOpensThePurchasePageForTheVignette()
        {
            Start();
            AddVignettes(Vignette(4, "LJ 4", "01.01.2020"));
            // The third menu item of the vignette's context menu is renew. The expected URL is
            // asserted exactly as built, including the double slash and the raw space.
            ContextItem(0, 2);
            WaitFor<WebActivity>();
            Assert.Equal(Provider + "dev/purchase//?vignetteId=4&licensePlateNumber=LJ 4", Web.Url);
            Assert.True(Host.WaitFor(() => Web.Page != null && Web.Page.Contains("vignetteId=4")));
        }

        [Fact]
        public void APdfIsDownloadedIntoTheFilesFolderAndOpened()
        {
            File.WriteAllText(Path.Combine(folder, "documents", "9_g9.pdf"), "%PDF-1.4 receipt");
            Start();
            OpenWeb();
            // The first argument becomes the saved file's name in the files folder, as the next
            // assertions check.
            Bridge.downloadPDF("receipt.pdf", Provider + "dev/carrie/GetDocument?id=9&guid=g9");
            Assert.True(Host.WaitFor(() => Host.Intents.Count == 1));
            Assert.Equal("content://com.braberex.fileprovider/files/receipt.pdf", Host.Intents[0].ChosenIntent.Data.ToString());
            Assert.Equal("%PDF-1.4 receipt", File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "receipt.pdf")));
        }
    }
}
