/*
 * Lists the outcomes of an install request, and Unknown, the zero value, is the default.
 */
namespace Allavex.VRWARE.Cloud.Launcher
{
    public enum AppInstallResult
    {
        Unknown,
        NotFound,
        Success,
        Failed,
        AlreadyInstalling
    }
}
