// A content app's scenes (--content-app <appId>): its first scene runs the SDK's start with a
// GP_AppInfo asset; the scene it then loads holds only its title.
using Allavex.VRWARE.Cloud.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using static VRWARE.Cloud.Example.SceneKit;

namespace VRWARE.Cloud.Example
{
    internal static class ContentAppScenes
    {
        public static void Register(string appId)
        {
            var appInfo = ScriptableObject.CreateInstance<GP_AppInfo>().Set("appId", appId);
            SceneBuilders.Register("ContentInitialize", 0, () =>
                Go("InitializeController").AddComponent<Allavex.VRWARE.Cloud.SDK.GP_InitializeController>()
                    .Set("_appInfo", appInfo)
                    .Set("_initializedLoadScene", SceneRef("ContentMain")));
            SceneBuilders.Register("ContentMain", 1, () => Text(Go("ContentMain"), "Title", "ContentMain"));
        }
    }
}
