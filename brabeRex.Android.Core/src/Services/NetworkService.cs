namespace brabeRex.Android.Core.Services
{
    #region Using
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Net;

    using brabeRex.Core.Enums;
    using brabeRex.Core.Interfaces;

    #endregion Using

    #region NetworkService

    public class NetworkService : INetworkService
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether device is connected to the internet
        /// </summary>
        public NetworkStatus Status
        {
            // Queried fresh on every read, so two reads in a row can differ.
            get
            {
                // ActiveNetworkInfo is null when no network is active, so the null check must come
                // before IsConnected.
                NetworkInfo netInfo = ((ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo;

                // Returns not reachable is network is not active or is not connected
                if (netInfo == null || !netInfo.IsConnected)
                {
                    return NetworkStatus.NotReachable;
                }

                // Checks selected network type
                else if (netInfo.Type == ConnectivityType.Wifi)
                {
                    return NetworkStatus.ReachableViaWiFiNetwork;
                }

                // This will catch any cellular network type
                else
                {
                    // Every connected type other than WiFi ends up here, not just mobile data.
                    return NetworkStatus.ReachableViaCarrierDataNetwork;
                }
            }
        }

        #endregion
    }

    #endregion NetworkService
}
