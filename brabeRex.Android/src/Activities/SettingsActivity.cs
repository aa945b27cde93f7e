/*
 * Settings screen for the stored phone number and preferred language. OnCreate fills the text
 * field and the spinner from IUserService.GetUserInfo. The Save button writes both values back,
 * returns Result.Ok and closes the screen.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Autofac;
using brabeRex.Core.Interfaces;

namespace brabeRex.Android.Activities
{
    /// <summary>
    /// The phone number that keys the environment lookup, and the preferred language.
    /// </summary>
    [Activity(Label = "SettingsActivity")]
    public class SettingsActivity : ActivityBase
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SettingsLayout);

            var userService = BraberexApplication.Container.Resolve<IUserService>();
            var userInfo = userService.GetUserInfo();

            var phoneNumber = FindViewById<EditText>(Resource.Id.phoneNumber);
            phoneNumber.Text = userInfo.PhoneNumber;

            // Only the languages the app has strings for, as ActivityBase applies the code as a
            // locale's Language.
            var languageCodes = Resources.GetStringArray(Resource.Array.language_codes);
            var language = FindViewById<Spinner>(Resource.Id.language);
            language.Adapter = new ArrayAdapter<string>(this, Resource.Layout.language_item, Resources.GetStringArray(Resource.Array.language_names));
            // The stored Country value is used as the language code; when it is empty, the device
            // locale's language is used instead. A code missing from language_codes gives IndexOf
            // -1, which Math.Max turns into position 0.
            var current = string.IsNullOrEmpty(userInfo.Country) ? Resources.Configuration.Locale.Language : userInfo.Country;
            language.SetSelection(Math.Max(0, Array.IndexOf(languageCodes, current)));

            FindViewById<Button>(Resource.Id.btnSave).Click += delegate
            {
                userService.SavePhoneNumber(phoneNumber.Text);
                // language_codes and language_names must list the same languages in the same
                // order, because the spinner position picks the code.
                userService.SavePrefferedLanguage(languageCodes[language.SelectedItemPosition]);
                SetResult(Result.Ok);
                Finish();
            };
        }
    }
}
