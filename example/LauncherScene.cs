// The Addressables scene "launcher": each part of it is built by its own file (LauncherScene.*.cs);
// the assets shared across scenes (broadcasters) live in SharedAssets.
using System.Collections.Generic;
using Allavex.Framework.Core.UI;
using Allavex.VRWARE.Cloud.Launcher;
using UnityEngine;
using static VRWARE.Cloud.Example.SceneKit;

namespace VRWARE.Cloud.Example
{
    // What the parts of the launcher scene hand each other (the references a scene file would hold).
    internal sealed class LauncherParts
    {
        public GameObject Canvas;
        public GP_View TopView, SideView, AppView, MetatreeView;   // shown by the licence validators' events
        public GP_AppInfoObserver AppInfoObserver;
        public readonly Dictionary<string, GameObject> MyPages = new Dictionary<string, GameObject>();   // each licence type's, removed by its validator on another type
    }

    internal static partial class LauncherScenes
    {
        private static void BuildLauncher()
        {
            BuildPopup();
            var parts = new LauncherParts { Canvas = Go("Canvas") };
            BuildAppCatalogue(parts);
            BuildDiscovery(parts);
            BuildMyPageAndSide(parts);
            BuildLicence(parts);
        }

        static partial void BuildAppCatalogue(LauncherParts parts);   // issues 7 and 8
        static partial void BuildDiscovery(LauncherParts parts);      // issue 9
        static partial void BuildMyPageAndSide(LauncherParts parts);  // issue 10
        static partial void BuildLicence(LauncherParts parts);        // issue 6
    }
}
