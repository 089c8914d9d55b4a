// Stand-in for UnityEngine.Device (Unity core): the device-simulator-aware facades, which in a player simply
// forward to UnityEngine.Application and SystemInfo.
namespace UnityEngine.Device
{
    public static class Application
    {
        public static string productName => UnityEngine.Application.productName;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => UnityEngine.SystemInfo.deviceUniqueIdentifier;
    }
}
