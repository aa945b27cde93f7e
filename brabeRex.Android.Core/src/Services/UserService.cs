/*
 * Stores and reads user data in the app's default SharedPreferences. Each Save method opens an
 * editor, writes one key and commits synchronously, so a later GetUserInfo or
 * GetNewChangeVignetteFlow call reads the new value. The key strings written here must stay
 * identical to the ones read back.
 */
namespace brabeRex.Android.Core.Services
{
    #region Using
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Preferences;

    using brabeRex.Core.Interfaces;
    using brabeRex.Core.Models;

    #endregion

    public class UserService : IUserService
    {
        /// <summary>
        /// The number saved here is what DeviceService.TelephoneNumber and JsInterface.getUserInfo
        /// later read through GetUserInfo.
        /// </summary>
        public void SavePhoneNumber(string phoneNumber)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit();
            editor.PutString("TelephoneNumber", phoneNumber);
            editor.Commit();
        }

        public void SaveUserMail(string email)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit();
            editor.PutString("Email", email);
            editor.Commit();
        }

        public void SavePrefferedLanguage(string langCode)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit();
            editor.PutString("PrefferedLanguage", langCode);
            editor.Commit();
        }

        public UserInfo GetUserInfo()
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            // A new object is built on every call. Missing keys become empty strings, and the
            // preferred-language code is returned as Country.
            var userInfo = new UserInfo()
            {
                Email = preferences.GetString("Email", string.Empty),
                PhoneNumber = preferences.GetString("TelephoneNumber", string.Empty),
                Country = preferences.GetString("PrefferedLanguage", string.Empty)
            };
            return userInfo;
        }

        public void SaveNewChangeVignetteFlow(bool newChangeVignetteFlow)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit();
            editor.PutBoolean("NewChangeVignetteFlow", newChangeVignetteFlow);
            editor.Commit();
        }

        public bool GetNewChangeVignetteFlow()
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            // Answers false until SaveNewChangeVignetteFlow has stored a value.
            return preferences.GetBoolean("NewChangeVignetteFlow", false);
        }
    }
}
