/*
 * Lists the per-app states, from idle to busy, and None, the zero value, is the default.
 */
namespace Allavex.VRWARE.Cloud.Launcher
{
    public enum AppState
    {
        None,
        Latest,
        Install,
        Update,
        Downloading,
        Installing,
        Updating,
        Launching,
        Uninstalling
    }
}
