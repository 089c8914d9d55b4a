/* Stand-in for the Windows user32.dll calls of GP_WindowsUtility: each prints what it was asked.
 * Build: gcc -shared -fPIC -o stubs/user32/libuser32.so stubs/user32/user32.c
 * Mono loads it for DllImport("user32.dll") when stubs/user32 is on LD_LIBRARY_PATH.
 *
 * C API (Windows' names and signatures, x64):
 *   void*    GetActiveWindow(void);                                   fake non-null window handle
 *   int      SetWindowTextW(void* hwnd, const uint16_t* title);       prints [user32] SetWindowText "<title>"
 *   void*    CreateIcon(void* hInstance, int width, int height, unsigned char planes, unsigned char bitsPixel,
 *                       const unsigned char* andBits, const unsigned char* xorBits);   icon handle, prints nothing
 *   intptr_t SendMessageW(void* hwnd, unsigned int msg, uintptr_t wParam, intptr_t lParam);
 *            WM_SETICON (0x0080) with lParam = a CreateIcon handle prints [user32] SetIcon <w>x<h>
 *   intptr_t SetWindowLongPtrW(void* hwnd, int index, intptr_t value);
 *            GWLP_WNDPROC (-4): value is the new window procedure
 *            intptr_t (*)(void* hwnd, unsigned int msg, uintptr_t wParam, intptr_t lParam);
 *            it gets one WM_GETMINMAXINFO (0x0024) with lParam = MINMAXINFO* (5 POINTs of two ints:
 *            ptReserved, ptMaxSize, ptMaxPosition, ptMinTrackSize, ptMaxTrackSize), as when the window is
 *            resized; prints [user32] minimum size <x>x<y> from ptMinTrackSize; returns the old procedure
 *            (a default one that answers 0).
 *   intptr_t CallWindowProcW(void* prevProc, void* hwnd, unsigned int msg, uintptr_t wParam, intptr_t lParam);  returns 0
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef intptr_t (*WNDPROC)(void*, unsigned int, uintptr_t, intptr_t);
typedef struct { int x, y; } POINT;
typedef struct { POINT ptReserved, ptMaxSize, ptMaxPosition, ptMinTrackSize, ptMaxTrackSize; } MINMAXINFO;
typedef struct { int width, height; } ICON;

static int window;

static intptr_t DefaultProc(void* hwnd, unsigned int msg, uintptr_t wParam, intptr_t lParam) { return 0; }

void* GetActiveWindow(void) { return &window; }

int SetWindowTextW(void* hwnd, const uint16_t* title)
{
    printf("[user32] SetWindowText \"");
    for (const uint16_t* p = title; p && *p; p++) {
        uint32_t c = *p;
        if (c >= 0xD800 && c < 0xDC00 && p[1] >= 0xDC00 && p[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++p - 0xDC00);
        if (c < 0x80) putchar(c);
        else if (c < 0x800) printf("%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
        else if (c < 0x10000) printf("%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
        else printf("%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 0x3F), 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
    }
    printf("\"\n");
    fflush(stdout);
    return 1;
}

void* CreateIcon(void* hInstance, int width, int height, unsigned char planes, unsigned char bitsPixel,
                 const unsigned char* andBits, const unsigned char* xorBits)
{
    ICON* icon = malloc(sizeof(ICON));
    icon->width = width;
    icon->height = height;
    return icon;
}

intptr_t SendMessageW(void* hwnd, unsigned int msg, uintptr_t wParam, intptr_t lParam)
{
    if (msg == 0x0080 && lParam) {
        ICON* icon = (ICON*)lParam;
        printf("[user32] SetIcon %dx%d\n", icon->width, icon->height);
        fflush(stdout);
    }
    return 0;
}

intptr_t SetWindowLongPtrW(void* hwnd, int index, intptr_t value)
{
    if (index != -4 || !value) return 0;
    MINMAXINFO info = { { 0, 0 }, { 1920, 1080 }, { 0, 0 }, { 136, 39 }, { 1920, 1080 } };
    ((WNDPROC)value)(hwnd, 0x0024, 0, (intptr_t)&info);
    printf("[user32] minimum size %dx%d\n", info.ptMinTrackSize.x, info.ptMinTrackSize.y);
    fflush(stdout);
    return (intptr_t)DefaultProc;
}

intptr_t CallWindowProcW(void* prevProc, void* hwnd, unsigned int msg, uintptr_t wParam, intptr_t lParam) { return 0; }
