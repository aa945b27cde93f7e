/*
 * Exposes the current network reachability as a NetworkStatus value.
 */
using brabeRex.Core.Enums;

namespace brabeRex.Core.Interfaces
{
    public interface INetworkService
    {
        NetworkStatus Status { get; }
    }
}
