/* Stand-in for the one user32.dll call the grid makes, ScrollWindow, under Mono's X11 Windows
 * Forms. It moves no pixels: it has the X server repaint the clip rectangle of the control's
 * window, and the grid paints that area anew from its already-scrolled state. */
#include <X11/Xlib.h>

typedef struct { int left, top, right, bottom; } RECT;

static Display *display;

int ScrollWindow(void *hwnd, int dx, int dy, RECT *scroll, RECT *clip)
{
    if (!display)
        display = XOpenDisplay(NULL);
    if (!display)
        return 0;
    XClearArea(display, (Window)hwnd, clip->left, clip->top,
               clip->right - clip->left, clip->bottom - clip->top, True);
    XFlush(display);
    return 1;
}
