/*
 * Device facts: whether it is a tablet, and its telephone number.
 */
namespace brabeRex.Core.Interfaces
{
    public interface IDeviceService
    {
        bool IsTablet { get; }

        string TelephoneNumber { get; }
    }
}
