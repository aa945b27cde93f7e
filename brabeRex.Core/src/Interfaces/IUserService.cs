/*
 * Saves the user's phone number, email, preferred language and change-vignette flow flag, and
 * reads back user info and that flag.
 */
using brabeRex.Core.Models;

namespace brabeRex.Core.Interfaces
{
    public interface IUserService
    {
        void SavePhoneNumber(string phoneNumber);

        void SaveUserMail(string email);

        void SavePrefferedLanguage(string langCode);

        UserInfo GetUserInfo();

        void SaveNewChangeVignetteFlow(bool newChangeVignetteFlow);

        bool GetNewChangeVignetteFlow();
    }
}
