/*
 * Lists the outcomes of a launch request, including Start and Exited, and Unknown is the default.
 */
namespace Allavex.VRWARE.Cloud.Launcher
{
    public enum AppLaunchResult
    {
        Unknown,
        NotFound,
        Start,
        Exited,
        AlreadyLaunching
    }
}
