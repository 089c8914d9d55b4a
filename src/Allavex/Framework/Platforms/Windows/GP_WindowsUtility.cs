/*
 * Sets the active Windows player window's title, minimum tracking size and icon through user32.
 * The minimum size works by subclassing the window: the first Func_SetMinimumSize call swaps in a
 * managed window procedure that answers WM_GETMINMAXINFO with the stored size and hands every
 * other message to the previous procedure. Later calls only change the stored width and height.
 * Every call acts on whatever GetActiveWindow returns at that moment.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Allavex.Framework.Platforms.Windows
{
    // Windows 플레이어 창의 제목, 아이콘, 최소 크기를 user32로 설정
    public static class GP_WindowsUtility
    {
        private const int GWLP_WNDPROC = -4;
        private const uint WM_GETMINMAXINFO = 0x0024;
        private const uint WM_SETICON = 0x0080;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT { public int x; public int y; }

        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO { public POINT ptReserved, ptMaxSize, ptMaxPosition, ptMinTrackSize, ptMaxTrackSize; }

        private delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")] private static extern IntPtr GetActiveWindow();
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern bool SetWindowTextW(IntPtr hWnd, string text);
        [DllImport("user32.dll")] private static extern IntPtr CreateIcon(IntPtr hInstance, int width, int height, byte planes, byte bitsPixel, byte[] andBits, byte[] xorBits);
        [DllImport("user32.dll")] private static extern IntPtr SendMessageW(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")] private static extern IntPtr SetWindowLongPtrW(IntPtr hWnd, int index, WndProc newProc);
        [DllImport("user32.dll")] private static extern IntPtr CallWindowProcW(IntPtr prevProc, IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private static WndProc _wndProc; // GC 방지
        private static IntPtr _prevWndProc;
        private static int _minWidth, _minHeight;

        public static void Func_SetTitle(string title)
        {
            SetWindowTextW(GetActiveWindow(), title);
        }

        // 창 프로시저를 교체하여 WM_GETMINMAXINFO에 최소 크기를 응답
        public static void Func_SetMinimumSize(int width, int height)
        {
            _minWidth = width;
            _minHeight = height;
            // Only the first call subclasses; installing again would save this same procedure as
            // the previous one, so CallWindowProcW would call itself.
            if (_wndProc != null) return;

            _wndProc = Func_WndProc;
            _prevWndProc = SetWindowLongPtrW(GetActiveWindow(), GWLP_WNDPROC, _wndProc);
        }

        private static IntPtr Func_WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                var info = Marshal.PtrToStructure<MINMAXINFO>(lParam);
                // Only the minimum track size is replaced; the rest of what Windows filled in is
                // written back unchanged, and returning zero marks the message as handled.
                info.ptMinTrackSize = new POINT { x = _minWidth, y = _minHeight };
                Marshal.StructureToPtr(info, lParam, false);
                return IntPtr.Zero;
            }

            return CallWindowProcW(_prevWndProc, hWnd, msg, wParam, lParam);
        }

        // 텍스처 픽셀(BGRA, 아래에서 위로)로 아이콘을 만들어 창의 큰/작은 아이콘으로 지정
        public static void Func_SetIcon(Texture2D texture)
        {
            if (texture == null) return;

            int width = texture.width, height = texture.height;
            Color32[] pixels = texture.GetPixels32();
            byte[] xorBits = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Output row y takes source row height-1-y, because GetPixels32 starts at the
                    // bottom row; with 4 rows, output row 0 is source row 3. Channels go out as B,
                    // G, R, A.
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 4;
                    xorBits[i] = c.b; xorBits[i + 1] = c.g; xorBits[i + 2] = c.r; xorBits[i + 3] = c.a;
                }
            }
            // The AND mask has one bit per pixel, with each row padded to whole 32-bit words:
            // width 48 gives (48+31)/32 = 1 word = 4 bytes per row. It is left zero-filled.
            byte[] andBits = new byte[(width + 31) / 32 * 4 * height];

            IntPtr icon = CreateIcon(IntPtr.Zero, width, height, 1, 32, andBits, xorBits);
            IntPtr hWnd = GetActiveWindow();
            // wParam 0 sets the small icon and 1 sets the big icon, both to the same handle.
            SendMessageW(hWnd, WM_SETICON, (IntPtr)0, icon);
            SendMessageW(hWnd, WM_SETICON, (IntPtr)1, icon);
        }
    }
}
