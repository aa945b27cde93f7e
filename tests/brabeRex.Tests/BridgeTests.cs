/*
 * Each test starts the app, opens the web screen and calls the bridge's methods directly, as a
 * page would. It then checks the answer, the dialog or activity that follows, or the script the
 * app sends back. Scripts sent back are javascript: URLs that the web view records, and LastScript
 * reads the newest of them, or null if none was sent. Where the app answers later, the tests wait
 * for the result with Host.WaitFor.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using Autofac;
using brabeRex.Android;
using brabeRex.Android.Activities;
using brabeRex.Core.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;
using Resource = brabeRex.Android.Resource;

namespace brabeRex.Tests
{
    /// <summary>
    /// What a page does through the bridge that the web screen gives it.
    /// </summary>
    public class BridgeTests : AppTest
    {
        private static string LastScript() => Host.Run(() => Web.Scripts.LastOrDefault());

        [Fact]
        public void DeviceAndAppFacts()
        {
            Start();
            OpenWeb();
            // These answers follow the defaults AppTest sets: Wifi gives Reachable, and a smallest
            // width of 411 dp gives phone. The app version comes back with a trailing space.
            Assert.Equal("9", Bridge.GetOSVersionSync());
            Assert.Equal("EN", Bridge.GetOSLanguageSync());
            Assert.Equal("False", Bridge.getNewChangeVignetteFlowSync());
            Assert.Equal("phone", Bridge.getDeviceCategory());
            Assert.Equal("Reachable", Bridge.getConnectionStatusSync());
            Assert.Equal("1.0 ", Bridge.getAppVersionSync());
            Assert.Equal("0", Bridge.getErrorNumberSync());
            Assert.Equal("0", Bridge.getVersionSync());
            // The connection status is read at each call, so clearing Host.Connection changes the
            // next answer without reopening the screen.
            Host.Connection = null;
            Assert.Equal("NotReachable", Bridge.getConnectionStatusSync());
            Assert.Equal("", Bridge.getLinkForMobile());
        }

        [Fact]
        public void TheLanguageAndTheDeviceCategoryFollowTheSettings()
        {
            // A smallest width of 720 dp makes the device a tablet, where the default 411 gives
            // phone.
            Host.SmallestWidthDp = 720;
            Start();
            ChooseLanguage(1);
            // Saving the language returns to the main screen, whose message button OpenWeb then
            // taps.
            WaitFor<MainActivity>();
            OpenWeb();
            Assert.Equal("DE", Bridge.GetOSLanguageSync());
            Assert.Equal("tablet", Bridge.getDeviceCategory());
        }

        /// <summary>
        /// The first number comes back as stored, while the second comes back blank in getUserInfo.
        /// </summary>
        [Theory]
        [InlineData("+38640111222", "+38640111222")]
        [InlineData("+5551113332227772", "")]
        public void UserInfoBlanksTheTestNumbers(string number, string shown)
        {
            Start();
            BraberexApplication.Container.Resolve<IUserService>().SavePhoneNumber(number);
            OpenWeb();
            Bridge.saveUserEmail("ana@example.com");
            var user = JObject.Parse(Bridge.getUserInfo());
            Assert.Equal(shown, (string)user["phoneNumber"]);
            Assert.Equal("ana@example.com", (string)user["email"]);
        }

        [Fact]
        public void AlertsShowAndAModalOneWithTheFinishCallbackGoesHome()
        {
            Start();
            OpenWeb();
            Bridge.showAlert("Saved", "Your vignette is stored.");
            Settle();
            Assert.Equal("Your vignette is stored.", Dialog.Message);
            Press("OK");
            // After OK, a modal alert leaves the web screen open unless its third argument is
            // isFinishCallback.
            Bridge.showAlertModal("Paid", "Thank you.", "other");
            Settle();
            Press("OK");
            Assert.IsType<WebActivity>(Host.Top);
            Bridge.showAlertModal("Paid", "Thank you.", "isFinishCallback");
            Settle();
            Press("OK");
            WaitFor<MainActivity>();
        }

        [Theory]
        [InlineData("OK", "javascript:(accept())")]
        [InlineData("Cancel", "javascript:(reject())")]
        public void ConfirmationAnswersThePageWithTheChosenCallback(string button, string script)
        {
            Start();
            OpenWeb();
            // Markup is stripped from the title and message, and &nbsp; becomes U+00A0, as the
            // next two assertions show.
            Bridge.confirmationAlert("<b>Delete</b>", "Delete <i>LJ&nbsp;123</i>?", "accept", "reject");
            Assert.True(Host.WaitFor(() => Host.Dialogs.Count == 1));
            Assert.Equal("Delete", Dialog.Title);
            Assert.Equal("Delete LJ\u00a0123?", Dialog.Message);
            // The button chosen decides which of the two callback names is sent back as a script.
            Press(button);
            Assert.True(Host.WaitFor(() => Web.Scripts.LastOrDefault() == script));
        }

        [Fact]
        public void TheLocalDatabaseAnswersTheToken()
        {
            Start();
            OpenWeb();
            var token = Bridge.connectSync();
            // Asking again gives the same token.
            Assert.Equal(token, Bridge.connectSync());
            Assert.Equal("OK", Bridge.executeQuerySync(token, "create table notes (id integer, text text)"));
            Assert.Equal("OK", Bridge.executeQuerySync(token, "insert into notes values (1, 'a'), (2, 'say \"hi\"')"));
            // A failing statement answers with the database's error text instead of throwing.
            Assert.Contains("no such table: missing", Bridge.executeQuerySync(token, "insert into missing values (1)"));
            Assert.Equal("Token is invalid", Bridge.executeQuerySync("nope", "delete from notes"));
            // Every value comes back as a JSON string, so id 1 gives "1", and a quote inside a
            // value is escaped.
            Assert.Equal("[{\"id\": \"1\",\"text\": \"a\"},{\"id\": \"2\",\"text\": \"say \\\"hi\\\"\"}]", Bridge.executeSelectQuerySync(token, "select * from notes"));
            Assert.Equal("Token is invalid", Bridge.executeSelectQuerySync("nope", "select * from notes"));
            // Unlike executeQuerySync, a failing select gives a fixed message instead of the error
            // text.
            Assert.Equal("Query is invalid", Bridge.executeSelectQuerySync(token, "select * from missing"));
        }

        /// <summary>
        /// With the extension off, the answer is hidden whatever the full-feature flag is. The
        /// flags are set after the screen has opened, so they are read at each call.
        /// </summary>
        [Theory]
        [InlineData(false, false, "hidden")]
        [InlineData(true, false, "false")]
        [InlineData(true, true, "true")]
        public void TheExtensionFlagFollowsTheSettings(bool extension, bool fullFeature, string answer)
        {
            Start();
            OpenWeb();
            var settings = BraberexApplication.Container.Resolve<IApplicationSettingsService>();
            settings.ExtensionEnabled = extension;
            settings.FullFeatureEnabled = fullFeature;
            Assert.Equal(answer, Bridge.fullCarrieExtension());
        }

        [Fact]
        public void ProgressShowsAndHides()
        {
            Start();
            OpenWeb();
            Bridge.showProgressDialogSync("Wait", "Loading");
            // The bridge's progress calls toggle the web screen's progress bar between Visible and
            // Gone.
            Assert.True(Host.WaitFor(() => View<ProgressBar>(Resource.Id.webProgress).Visibility == ViewStates.Visible));
            Bridge.dismissProgressDialogSync();
            Assert.True(Host.WaitFor(() => View<ProgressBar>(Resource.Id.webProgress).Visibility == ViewStates.Gone));
        }

        /// <summary>
        /// Each row gives a date in one culture's format, and the answer comes back in that format
        /// as the helper writes it. A chosen 20 March comes back as 20. 03. 2024 for the 5. 3. 2024
        /// style. In the last row, 20 April lies past the 3/31/2024 maximum, so the answer is the
        /// maximum.
        /// </summary>
        [Theory]
        [InlineData("05.03.2024", "01.03.2024", "31.03.2024", "2024-03-20", "20.03.2024")]
        [InlineData("5. 3. 2024", "1. 3. 2024", "31. 3. 2024", "2024-03-20", "20. 03. 2024")]
        [InlineData("2024-03-05", "2024-03-01", "2024-03-31", "2024-03-20", "2024-03-20")]
        [InlineData("2024.03.05.", "2024.03.01.", "2024.03.31.", "2024-03-20", "2024.03.20.")]
        [InlineData("3/5/2024", "3/1/2024", "3/31/2024", "2024-04-20", "3/31/2024")]
        public void TheDatePickerAnswersInTheCultureOfTheGivenDate(string date, string min, string max, string chosen, string answer)
        {
            Start();
            OpenWeb();
            Bridge.showDatePicker(date, min, max, "setDate");
            Assert.True(Host.WaitFor(() => Host.DatePicker != null));
            // The picker opens on the given date whatever its format.
            Assert.Equal(new DateTime(2024, 3, 5), Host.DatePicker.Selected);
            var day = DateTime.Parse(chosen);
            // The month is passed zero-based, as Android's date picker counts months, and the
            // listener is then fired to deliver the choice.
            Host.Run(() => { Host.DatePicker.OnDayOfMonthSelected(day.Year, day.Month - 1, day.Day); Host.DatePicker.NotifyOnDateListener(); });
            Assert.True(Host.WaitFor(() => LastScript() == $"javascript:(setDate('{answer}'))"));
        }

        [Fact]
        public void CancellingTheDatePickerAnswersTheOriginalDate()
        {
            Start();
            OpenWeb();
            Bridge.showDatePicker("5. 3. 2024", "1. 3. 2024", "31. 3. 2024", "setDate");
            Assert.True(Host.WaitFor(() => Host.DatePicker != null));
            Host.Run(() => Host.DatePicker.Cancel());
            // The unpadded original date comes back rewritten with a padded day and month.
            Assert.True(Host.WaitFor(() => LastScript() == "javascript:(setDate('05. 03. 2024'))"));
        }

        [Fact]
        public void OfflineAPdfOpensFromTheKeptCopyOrIsUnavailable()
        {
            Start();
            OpenWeb();
            // Offline, a file already in the personal folder opens through a chooser as a file:
            // URL with the PDF type.
            Host.Connection = null;
            var files = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            File.WriteAllText(Path.Combine(files, "kept.pdf"), "%PDF-1.4");
            Bridge.downloadPDF("kept.pdf", "http://dev-provider.example:8888/kept.pdf");
            Assert.True(Host.WaitFor(() => Host.Intents.Count == 1));
            var view = Host.Intents[0].ChosenIntent;
            Assert.Equal("file://" + Path.Combine(files, "kept.pdf"), view.Data.ToString());
            Assert.Equal("application/pdf", view.Type);

            // Offline, a file that has not been kept gives the Download unavailable dialog
            // instead.
            Bridge.downloadPDF("other.pdf", "http://dev-provider.example:8888/other.pdf");
            Assert.True(Host.WaitFor(() => Host.Dialogs.Count == 1));
            Assert.Equal("Download unavailable", Dialog.Title);

            // A name that reaches outside the folder opens nothing and shows no dialog, so the
            // intent and dialog counts both stay at one.
            Bridge.downloadPDF("../kept.pdf", "http://dev-provider.example:8888/kept.pdf");
            Settle();
            Assert.Single(Host.Intents);
            Assert.Single(Host.Dialogs);
        }
    }
}
