/*
 * Three reachability states: none, carrier data network, or Wi-Fi.
 */
namespace brabeRex.Core.Enums
{
    public enum NetworkStatus
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaWiFiNetwork
    }
}
