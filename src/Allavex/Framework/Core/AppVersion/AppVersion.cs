/*
 * Lists the app build channels, and Unknown is zero, so it is the default value.
 */
namespace Allavex.Framework.Core.AppVersion
{
    public enum AppVersion
    {
        Unknown,
        Production,
        Closed,
        Internal
    }
}
