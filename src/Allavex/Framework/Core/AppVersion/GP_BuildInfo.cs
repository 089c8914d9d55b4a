namespace Allavex.Framework.Core.AppVersion
{
    public static class GP_BuildInfo
    {
        public static AppVersion AppVersion =>
#if APPVERSION_PRODUCTION
            AppVersion.Production;
#elif APPVERSION_INTERNAL
            AppVersion.Internal;
#elif APPVERSION_CLOSED
            AppVersion.Closed;
#else
            AppVersion.Unknown;
#endif
        
        public static string RemoteAppVersion => AppVersion.ToString().ToLower();
    }
}
