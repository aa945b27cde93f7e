/*
 * Answers device questions for other services: IsTablet reads the screen_type boolean resource,
 * and TelephoneNumber returns the phone number stored through UserService.
 */
namespace brabeRex.Android.Core.Services
{
    #region Using
    using global::Android.App;
    using global::Android.Content;

    using brabeRex.Core.Interfaces;
    using brabeRex.Core.Models;

    using System;
    #endregion

    public class DeviceService : IDeviceService
    {
        #region Ctor
        public DeviceService(IUserService userService)
        {
            this.UserService = userService;
        }
        
        private IUserService UserService { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the device is a tablet.
        /// </summary>
        public bool IsTablet
        {
            get => Application.Context.Resources.GetBoolean(Resource.Boolean.screen_type);
        }

        /// <summary>
        /// Gets phone number.
        /// </summary>
        public string TelephoneNumber
        {
            get
            {
                UserInfo userInfo = this.UserService.GetUserInfo();
                // Null and empty both come back as String.Empty, so callers never receive null;
                // GetUserInfo already turns a missing preference into an empty string.
                return string.IsNullOrEmpty(userInfo.PhoneNumber) ? String.Empty : userInfo.PhoneNumber;
            }
        }

        #endregion
    }
}
