/* Stand-in for the Windows DLL gdi32 (libgdi32.so), for running itask under Mono on X (Xvfb):
 * GetPixel reads the screen. A device context is the X window id that user32's GetDC gives (the
 * root window for the whole screen); the pixel is read from the root window, so it is what the
 * screen shows there. */
#include "xdisplay.h"
#include <X11/Xutil.h>

#define CLR_INVALID 0xFFFFFFFFu

/* One colour channel of a pixel, scaled to 0..255. */
static unsigned channel(unsigned long pixel, unsigned long mask)
{
    if (!mask) return 0;
    int shift = __builtin_ctzl(mask), bits = __builtin_popcountl(mask);
    return ((pixel & mask) >> shift) * 255 / ((1ul << bits) - 1);
}

/* COLORREF 0x00BBGGRR, or CLR_INVALID outside the context's window or the screen. */
API uint32_t GetPixel(intptr_t hdc, int x, int y)
{
    XWindowAttributes a;
    Window child;
    uint32_t color = CLR_INVALID;
    int rx, ry;
    if (!hdc || !xbegin()) return CLR_INVALID;
    Window root = DefaultRootWindow(dpy);
    int screen = DefaultScreen(dpy);
    if (XGetWindowAttributes(dpy, hdc, &a) && x >= 0 && y >= 0 && x < a.width && y < a.height &&
        XTranslateCoordinates(dpy, hdc, root, x, y, &rx, &ry, &child) && rx >= 0 && ry >= 0 &&
        rx < DisplayWidth(dpy, screen) && ry < DisplayHeight(dpy, screen)) {
        XImage *image = XGetImage(dpy, root, rx, ry, 1, 1, AllPlanes, ZPixmap);
        if (image) {
            unsigned long p = XGetPixel(image, 0, 0);
            Visual *v = DefaultVisual(dpy, screen);
            color = channel(p, v->red_mask) | channel(p, v->green_mask) << 8 |
                    channel(p, v->blue_mask) << 16;
            XDestroyImage(image);
        }
    }
    xend();
    fprintf(stderr, "gdi32: GetPixel %d,%d -> 0x%06x\n", x, y, (unsigned)color);
    return color;
}
