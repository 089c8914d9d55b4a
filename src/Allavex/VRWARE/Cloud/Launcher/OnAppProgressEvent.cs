/*
 * Handler signature that receives an app id together with its AppProgress action.
 */
namespace Allavex.VRWARE.Cloud.Launcher
{
    public delegate void OnAppProgressEvent(string appId, AppProgress appProgress);
}
