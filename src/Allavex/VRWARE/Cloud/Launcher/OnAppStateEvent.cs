/*
 * Handler signature that receives an app id together with its new AppState value.
 */
namespace Allavex.VRWARE.Cloud.Launcher
{
    public delegate void OnAppStateEvent(string appId, AppState appState);
}
