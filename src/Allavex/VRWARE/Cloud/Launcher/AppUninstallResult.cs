/*
 * Lists the outcomes of an uninstall request, and Unknown, the zero value, is the default.
 */
namespace Allavex.VRWARE.Cloud.Launcher
{
    public enum AppUninstallResult
    {
        Unknown,
        NotFound,
        Success,
        Failed,
        AlreadyUninstalling
    }
}
