/*
 * Lists the play, pause and cancel actions on an app task, and None is the default.
 */
namespace Allavex.VRWARE.Cloud.Launcher
{
    public enum AppProgress
    {
        None,
        Play,
        Pause,
        Cancel
    }
}
