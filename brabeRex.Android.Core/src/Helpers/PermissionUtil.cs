namespace brabeRex.Android.Core.Helpers
{
    #region Using

    using System.Linq;

    using global::Android.Content.PM;

    #endregion Using

    public static class PermissionUtil
    {
        /// <summary>
        /// True when there is at least one result and every one is granted.
        /// </summary>
        public static bool VerifyPermissions(Permission[] grantResults)
        {
            return grantResults.Length > 0 && grantResults.All(result => result == Permission.Granted);
        }
    }
}
