// Stand-in for UnityEngine.Screen, Display and DisplayInfo (Unity core): one 1920x1080 monitor at 96 dpi; the
// window size set with SetResolution takes effect in the next frame, as in the player.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct DisplayInfo : System.IEquatable<DisplayInfo>
    {
        public ulong handle;
        public int width, height;
        public string name;
        public bool Equals(DisplayInfo o) => handle == o.handle && width == o.width && height == o.height && name == o.name;
        public override bool Equals(object o) => o is DisplayInfo d && Equals(d);
        public override int GetHashCode() => (int)handle ^ width ^ (height << 16);
    }

    public static class Screen
    {
        internal const int MonitorWidth = 1920, MonitorHeight = 1080;
        static int? s_pendingWidth, s_pendingHeight;

        public static int width { get; private set; } = MonitorWidth;
        public static int height { get; private set; } = MonitorHeight;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        // Settable by the host (as if the monitor's scaling changed).
        public static float dpi { get; set; } = 96f;

        public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo { handle = 1, width = MonitorWidth, height = MonitorHeight, name = "Display 1" };
        public static void GetDisplayLayout(List<DisplayInfo> displayLayout)
        {
            displayLayout.Clear();
            displayLayout.Add(mainWindowDisplayInfo);
        }

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            fullScreenMode = mode;
            // Every mode but Windowed ignores the requested size and takes the monitor's
            // 1920x1080, whereas in Unity a fullscreen SetResolution can set a smaller rendering
            // size that Screen.width and Screen.height then report.
            s_pendingWidth = mode == FullScreenMode.Windowed ? width : MonitorWidth;
            s_pendingHeight = mode == FullScreenMode.Windowed ? height : MonitorHeight;
        }

        // Called by the player loop: applies a requested size; the canvases' rects change with it.
        internal static void ApplyPending()
        {
            if (s_pendingWidth == null) return;
            bool changed = width != s_pendingWidth || height != s_pendingHeight;
            width = s_pendingWidth.Value;
            height = s_pendingHeight.Value;
            s_pendingWidth = s_pendingHeight = null;
            if (changed)
                foreach (var go in GameObject.AllGameObjects(false))
                    if (go.transform.parent == null) Lifecycle.DimensionsChanged(go);
        }
    }

    public class Display
    {
        public static Display[] displays { get; } = { new Display() };
        public int systemHeight => Screen.MonitorHeight;
    }
}
