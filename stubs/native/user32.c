/* Stand-in for the Windows DLL user32 (libuser32.so), for running itask under Mono on X (Xvfb).
 * A window handle is an X window id. The program's windows are the top-level windows (children
 * of the root; there is no window manager under Xvfb); any handle stands for the top-level window
 * that holds it. Handles given out are those of Mono's WinForms: a Form's Handle is the one child
 * of its top-level window (its client area), so a top-level with exactly one child is given out
 * as that child. Cursor, buttons and keys go through XTest; keys are read with XQueryKeymap and
 * the key presses seen through the RECORD extension. */
#include "xdisplay.h"
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>
#include <X11/extensions/record.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <errno.h>

/* Sleeps ms, going on after the signals Mono's collector sends. */
static void sleep_ms(long ms)
{
    struct timespec t = { ms / 1000, (ms % 1000) * 1000000L };
    while (nanosleep(&t, &t) && errno == EINTR) {}
}

typedef struct { int left, top, right, bottom; } RECT;
typedef int (*EnumWindowsProc)(intptr_t hwnd, intptr_t lparam);

static Window root(void) { return DefaultRootWindow(dpy); }

/* The top-level window holding w, or 0 when w is the root or no window. */
static Window toplevel(Window w)
{
    Window r, parent, *kids;
    unsigned n;
    for (;;) {
        if (!w || !XQueryTree(dpy, w, &r, &parent, &kids, &n)) return 0;
        if (kids) XFree(kids);
        if (!parent) return 0;
        if (parent == r) return w;
        w = parent;
    }
}

static Window handle_of(Window top)
{
    Window r, parent, *kids, h = top;
    unsigned n;
    if (XQueryTree(dpy, top, &r, &parent, &kids, &n)) {
        if (n == 1) h = kids[0];
        if (kids) XFree(kids);
    }
    return h;
}

/* The top-level windows from the top of the stack down, as Windows lists them; free the result. */
static Window *toplevels(unsigned *n)
{
    Window r, parent, *kids, *list;
    if (!XQueryTree(dpy, root(), &r, &parent, &kids, n)) { *n = 0; return NULL; }
    list = malloc((*n + 1) * sizeof(Window));
    for (unsigned i = 0; i < *n; i++) list[i] = kids[*n - 1 - i];
    if (kids) XFree(kids);
    return list;
}

static int viewable(Window w)
{
    XWindowAttributes a;
    return w && XGetWindowAttributes(dpy, w, &a) && a.map_state == IsViewable;
}

/* The title (_NET_WM_NAME, else WM_NAME), UTF-8, malloc'd, or NULL. */
static char *title(Window w)
{
    Atom type;
    int format;
    unsigned long n, after;
    unsigned char *data = NULL;
    char *s = NULL;
    if (XGetWindowProperty(dpy, w, XInternAtom(dpy, "_NET_WM_NAME", False), 0, 4096, False,
                           XInternAtom(dpy, "UTF8_STRING", False), &type, &format, &n, &after,
                           &data) == Success && data && format == 8)
        s = strndup((char *)data, n);
    if (data) XFree(data);
    if (!s && XFetchName(dpy, w, (char **)&data) && data) {
        s = strdup((char *)data);
        XFree(data);
    }
    return s;
}

static int has_class(Window w, const char *cls)
{
    XClassHint hint = { 0 };
    int found = 0;
    if (XGetClassHint(dpy, w, &hint))
        found = (hint.res_name && !strcasecmp(hint.res_name, cls)) ||
                (hint.res_class && !strcasecmp(hint.res_class, cls));
    if (hint.res_name) XFree(hint.res_name);
    if (hint.res_class) XFree(hint.res_class);
    return found;
}

API intptr_t GetDC(intptr_t hwnd)
{
    XWindowAttributes a;
    intptr_t dc = 0;
    if (!xbegin()) return 0;
    if (!hwnd) dc = root();
    else if (XGetWindowAttributes(dpy, hwnd, &a)) dc = hwnd;
    xend();
    fprintf(stderr, "user32: GetDC %ld -> %ld\n", (long)hwnd, (long)dc);
    return dc;
}

API int ReleaseDC(intptr_t hwnd, intptr_t hdc)
{
    fprintf(stderr, "user32: ReleaseDC %ld\n", (long)hdc);
    return hdc != 0;
}

static int locked;

API int LockWorkStation(void)
{
    locked = 1;
    fprintf(stderr, "user32: LockWorkStation (workstation locked)\n");
    return 1;
}

API intptr_t GetForegroundWindow(void)
{
    Window focus, top = 0, r, child;
    int revert, rx, ry, x, y;
    unsigned mask;
    if (!xbegin()) return 0;
    XGetInputFocus(dpy, &focus, &revert);
    if (focus == PointerRoot || focus == None || focus == root()) {
        /* Focus follows the pointer: the window under it. */
        if (XQueryPointer(dpy, root(), &r, &child, &rx, &ry, &x, &y, &mask)) top = child;
    } else
        top = toplevel(focus);
    intptr_t h = viewable(top) ? (intptr_t)handle_of(top) : 0;
    xend();
    fprintf(stderr, "user32: GetForegroundWindow -> %ld\n", (long)h);
    return h;
}

API intptr_t FindWindow(const char *cls, const char *name)
{
    unsigned n;
    intptr_t found = 0;
    if (!xbegin()) return 0;
    Window *list = toplevels(&n);
    for (unsigned i = 0; i < n && !found; i++) {
        if (cls && *cls && !has_class(list[i], cls)) continue;
        if (name && *name) {
            char *t = title(list[i]);
            int same = t && !strcmp(t, name);
            free(t);
            if (!same) continue;
        }
        found = handle_of(list[i]);
    }
    free(list);
    xend();
    fprintf(stderr, "user32: FindWindow class \"%s\" title \"%s\" -> %ld\n", cls ? cls : "", name ? name : "", (long)found);
    return found;
}

API int EnumWindows(EnumWindowsProc proc, intptr_t lparam)
{
    unsigned n;
    if (!xbegin()) return 0;
    Window *list = toplevels(&n);
    for (unsigned i = 0; i < n; i++) list[i] = handle_of(list[i]);
    xend();
    fprintf(stderr, "user32: EnumWindows %u windows\n", n);
    /* The callback runs unlocked: it may call back into this library. */
    for (unsigned i = 0; i < n && proc((intptr_t)list[i], lparam); i++) ;
    free(list);
    return 1;
}

API int GetWindowText(intptr_t hwnd, char *buf, int max)
{
    int len = 0;
    if (!buf || max <= 0 || !xbegin()) return 0;
    Window top = toplevel(hwnd);
    char *t = top ? title(top) : NULL;
    if (t) {
        len = strlen(t);
        if (len > max - 1) {
            len = max - 1;
            while (len > 0 && ((unsigned char)t[len] & 0xC0) == 0x80) len--; /* whole characters */
        }
        memcpy(buf, t, len);
        free(t);
    }
    buf[len] = 0;
    xend();
    fprintf(stderr, "user32: GetWindowText %ld -> \"%s\"\n", (long)hwnd, buf);
    return len;
}

API int GetWindowRect(intptr_t hwnd, RECT *rect)
{
    XWindowAttributes a;
    Window child;
    int x, y, ok = 0;
    if (!rect || !xbegin()) return 0;
    Window top = toplevel(hwnd);
    if (top && XGetWindowAttributes(dpy, top, &a) &&
        XTranslateCoordinates(dpy, top, root(), 0, 0, &x, &y, &child)) {
        rect->left = x - a.border_width;
        rect->top = y - a.border_width;
        rect->right = rect->left + a.width + 2 * a.border_width;
        rect->bottom = rect->top + a.height + 2 * a.border_width;
        ok = 1;
        fprintf(stderr, "user32: GetWindowRect %ld -> %d,%d %dx%d\n", (long)hwnd, rect->left, rect->top,
                rect->right - rect->left, rect->bottom - rect->top);
    } else
        fprintf(stderr, "user32: GetWindowRect %ld -> no window\n", (long)hwnd);
    xend();
    return ok;
}

API int IsWindowVisible(intptr_t hwnd)
{
    if (!xbegin()) return 0;
    int v = viewable(toplevel(hwnd));
    xend();
    fprintf(stderr, "user32: IsWindowVisible %ld -> %d\n", (long)hwnd, v);
    return v;
}

static int has_wm(void)
{
    Atom type;
    int format;
    unsigned long n = 0, after;
    unsigned char *data = NULL;
    XGetWindowProperty(dpy, root(), XInternAtom(dpy, "_NET_SUPPORTING_WM_CHECK", False), 0, 1,
                       False, XA_WINDOW, &type, &format, &n, &after, &data);
    if (data) XFree(data);
    return n == 1;
}

static void activate(Window top)
{
    XMapRaised(dpy, top);
    XSync(dpy, False);
    if (viewable(top)) XSetInputFocus(dpy, top, RevertToPointerRoot, CurrentTime);
}

/* nCmdShow: 0 hide; 1, 9 normal (back from maximized); 4, 5, 8, 10 show; 2, 6, 7, 11 minimize
 * (iconify through a window manager, else unmap); 3 maximize (fill the screen; the old place is
 * kept in the window property _ITASK_RESTORE). Returns whether the window was visible. */
API int ShowWindow(intptr_t hwnd, int cmd)
{
    if (!xbegin()) return 0;
    Window top = toplevel(hwnd);
    int was = viewable(top);
    Atom restore = XInternAtom(dpy, "_ITASK_RESTORE", False);
    XWindowAttributes a;
    if (!top) cmd = -1;
    switch (cmd) {
    case 0:
        XUnmapWindow(dpy, top);
        break;
    case 2: case 6: case 7: case 11:
        if (has_wm()) XIconifyWindow(dpy, top, DefaultScreen(dpy));
        else XUnmapWindow(dpy, top);
        break;
    case 3:
        if (XGetWindowAttributes(dpy, top, &a)) {
            Window child;
            long place[4] = { 0, 0, a.width, a.height };
            int x, y;
            XTranslateCoordinates(dpy, top, root(), 0, 0, &x, &y, &child);
            place[0] = x - a.border_width, place[1] = y - a.border_width;
            XChangeProperty(dpy, top, restore, XA_INTEGER, 32, PropModeReplace,
                            (unsigned char *)place, 4);
            XMoveResizeWindow(dpy, top, 0, 0, DisplayWidth(dpy, DefaultScreen(dpy)),
                              DisplayHeight(dpy, DefaultScreen(dpy)));
        }
        activate(top);
        break;
    case 1: case 9: {
        Atom type;
        int format;
        unsigned long n, after;
        unsigned char *data = NULL;
        if (XGetWindowProperty(dpy, top, restore, 0, 4, True, XA_INTEGER, &type, &format, &n,
                               &after, &data) == Success && data && n == 4) {
            long *p = (long *)data;
            XMoveResizeWindow(dpy, top, p[0], p[1], p[2], p[3]);
        }
        if (data) XFree(data);
        activate(top);
        break;
    }
    case 4: case 5: case 8: case 10:
        XMapWindow(dpy, top);
        break;
    }
    xend();
    fprintf(stderr, "user32: ShowWindow %ld %d (was visible %d)\n", (long)hwnd, cmd, was);
    return was;
}

static int bring(intptr_t hwnd)
{
    if (!xbegin()) return 0;
    Window top = toplevel(hwnd);
    int ok = viewable(top);
    if (ok) activate(top);
    xend();
    return ok;
}

API int SetForegroundWindow(intptr_t hwnd)
{
    fprintf(stderr, "user32: SetForegroundWindow %ld\n", (long)hwnd);
    return bring(hwnd);
}

API int BringWindowToTop(intptr_t hwnd)
{
    fprintf(stderr, "user32: BringWindowToTop %ld\n", (long)hwnd);
    return bring(hwnd);
}

/* Takes dwTime ms, then shows the window (activated with AW_ACTIVATE) or hides it (AW_HIDE). It
 * fails, as on Windows, when the window is already in the state asked for. */
API int AnimateWindow(intptr_t hwnd, int time, int flags)
{
    const int AW_HIDE = 0x10000, AW_ACTIVATE = 0x20000;
    if (!xbegin()) return 0;
    Window top = toplevel(hwnd);
    int ok = top && viewable(top) == !!(flags & AW_HIDE);
    xend();
    fprintf(stderr, "user32: AnimateWindow %ld %d ms flags 0x%x -> %d\n", (long)hwnd, time, flags, ok);
    if (!ok) return 0;
    if (time > 0) sleep_ms(time);
    if (!xbegin()) return 0;
    if (flags & AW_HIDE) XUnmapWindow(dpy, top);
    else if (flags & AW_ACTIVATE) activate(top);
    else XMapWindow(dpy, top);
    xend();
    return 1;
}

API int SetCursorPos(int x, int y)
{
    if (!xbegin()) return 0;
    XTestFakeMotionEvent(dpy, -1, x, y, CurrentTime);
    xend();
    fprintf(stderr, "user32: SetCursorPos %d,%d\n", x, y);
    return 1;
}

/* Moves (0x1, relative or with 0x8000 absolute in 0..65535), then the buttons, then the wheel
 * (0x800, dwData 120 a notch forward, -120 back: X buttons 4 and 5). */
API void mouse_event(int flags, int dx, int dy, int data, int extra)
{
    static const int bits[][3] = { { 0x2, 1, True }, { 0x4, 1, False }, { 0x8, 3, True },
                                   { 0x10, 3, False }, { 0x20, 2, True }, { 0x40, 2, False } };
    if (!xbegin()) return;
    if (flags & 0x1) {
        if (flags & 0x8000)
            XTestFakeMotionEvent(dpy, -1, (long)dx * DisplayWidth(dpy, DefaultScreen(dpy)) / 65536,
                                 (long)dy * DisplayHeight(dpy, DefaultScreen(dpy)) / 65536, 0);
        else
            XTestFakeRelativeMotionEvent(dpy, dx, dy, 0);
    }
    for (int i = 0; i < 6; i++)
        if (flags & bits[i][0]) XTestFakeButtonEvent(dpy, bits[i][1], bits[i][2], 0);
    if ((flags & 0x800) && data) {
        int button = data > 0 ? 4 : 5, notches = abs(data) / 120;
        for (int i = 0; i < (notches ? notches : 1); i++) {
            XTestFakeButtonEvent(dpy, button, True, 0);
            XTestFakeButtonEvent(dpy, button, False, 0);
        }
    }
    xend();
    fprintf(stderr, "user32: mouse_event flags 0x%x data %d\n", flags, data);
}

/* Key presses (by X keycode) and button presses (by X button) counted since the first call of
 * GetAsyncKeyState, through the RECORD extension on a connection of its own. */
static unsigned presses[256], clicks[16];
static int recording; /* 0 not started, 1 running, -1 not available */
static pthread_mutex_t rec_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t rec_started = PTHREAD_COND_INITIALIZER;

static void record_event(XPointer p, XRecordInterceptData *d)
{
    if (d->category == XRecordStartOfData) {
        pthread_mutex_lock(&rec_lock);
        recording = 1;
        pthread_cond_signal(&rec_started);
        pthread_mutex_unlock(&rec_lock);
    } else if (d->category == XRecordFromServer && d->data) {
        int type = d->data[0] & 0x7F, code = d->data[1];
        if (type == KeyPress) __atomic_add_fetch(&presses[code], 1, __ATOMIC_SEQ_CST);
        if (type == ButtonPress && code < 16) __atomic_add_fetch(&clicks[code], 1, __ATOMIC_SEQ_CST);
    }
    XRecordFreeData(d);
}

static void *record_run(void *context)
{
    Display *data = XOpenDisplay(NULL);
    if (!data || !XRecordEnableContext(data, (XRecordContext)(uintptr_t)context, record_event, NULL)) {
        pthread_mutex_lock(&rec_lock);
        recording = -1;
        pthread_cond_signal(&rec_started);
        pthread_mutex_unlock(&rec_lock);
    }
    return NULL;
}

static void record_start(void)
{
    int major, minor;
    pthread_t thread;
    XRecordClientSpec all = XRecordAllClients;
    XRecordRange *range;
    if (!XRecordQueryVersion(dpy, &major, &minor) || !(range = XRecordAllocRange())) {
        recording = -1;
        return;
    }
    range->device_events.first = KeyPress;
    range->device_events.last = ButtonPress;
    XRecordContext context = XRecordCreateContext(dpy, 0, &all, 1, &range, 1);
    XFree(range);
    XSync(dpy, False);
    pthread_mutex_lock(&rec_lock);
    if (context && !pthread_create(&thread, NULL, record_run, (void *)(uintptr_t)context)) {
        pthread_detach(thread);
        struct timespec until;
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_sec += 2;
        while (!recording && !pthread_cond_timedwait(&rec_started, &rec_lock, &until)) ;
    }
    if (!recording) recording = -1;
    pthread_mutex_unlock(&rec_lock);
}

/* The X key symbols of a Windows virtual-key code (at most two), or the X button (negative). */
static int vk_keys(int vk, KeySym *ks)
{
    static const struct { int vk; KeySym a, b; } map[] = {
        { 0x01, -1 }, { 0x02, -3 }, { 0x04, -2 }, { 0x05, -8 }, { 0x06, -9 },
        { 0x08, XK_BackSpace }, { 0x09, XK_Tab }, { 0x0C, XK_Clear }, { 0x0D, XK_Return, XK_KP_Enter },
        { 0x10, XK_Shift_L, XK_Shift_R }, { 0x11, XK_Control_L, XK_Control_R },
        { 0x12, XK_Alt_L, XK_Alt_R }, { 0x13, XK_Pause }, { 0x14, XK_Caps_Lock },
        { 0x1B, XK_Escape }, { 0x20, XK_space }, { 0x21, XK_Prior }, { 0x22, XK_Next },
        { 0x23, XK_End }, { 0x24, XK_Home }, { 0x25, XK_Left }, { 0x26, XK_Up },
        { 0x27, XK_Right }, { 0x28, XK_Down }, { 0x2C, XK_Print }, { 0x2D, XK_Insert },
        { 0x2E, XK_Delete }, { 0x2F, XK_Help }, { 0x5B, XK_Super_L }, { 0x5C, XK_Super_R },
        { 0x5D, XK_Menu }, { 0x6A, XK_KP_Multiply }, { 0x6B, XK_KP_Add },
        { 0x6C, XK_KP_Separator }, { 0x6D, XK_KP_Subtract }, { 0x6E, XK_KP_Decimal },
        { 0x6F, XK_KP_Divide }, { 0x90, XK_Num_Lock }, { 0x91, XK_Scroll_Lock },
        { 0xA0, XK_Shift_L }, { 0xA1, XK_Shift_R }, { 0xA2, XK_Control_L },
        { 0xA3, XK_Control_R }, { 0xA4, XK_Alt_L }, { 0xA5, XK_Alt_R },
        { 0xBA, XK_semicolon }, { 0xBB, XK_equal }, { 0xBC, XK_comma }, { 0xBD, XK_minus },
        { 0xBE, XK_period }, { 0xBF, XK_slash }, { 0xC0, XK_grave }, { 0xDB, XK_bracketleft },
        { 0xDC, XK_backslash }, { 0xDD, XK_bracketright }, { 0xDE, XK_apostrophe },
    };
    ks[1] = 0;
    if (vk >= '0' && vk <= '9') return ks[0] = XK_0 + vk - '0', 1;
    if (vk >= 'A' && vk <= 'Z') return ks[0] = XK_a + vk - 'A', 1;
    if (vk >= 0x60 && vk <= 0x69) return ks[0] = XK_KP_0 + vk - 0x60, 1;
    if (vk >= 0x70 && vk <= 0x87) return ks[0] = XK_F1 + vk - 0x70, 1;
    for (unsigned i = 0; i < sizeof map / sizeof *map; i++)
        if (map[i].vk == vk) {
            ks[0] = map[i].a, ks[1] = map[i].b;
            return (long)ks[0] < 0 ? (int)ks[0] : 1 + (ks[1] != 0);
        }
    return 0;
}

/* Bit 0x8000: the key is down now; bit 1: it was pressed since the last call for this key. */
API short GetAsyncKeyState(int vk)
{
    static unsigned seen[256];
    static char was_down[256];
    KeySym ks[2];
    char keys[32];
    unsigned count = 0;
    int down = 0, n;
    if (vk <= 0 || vk > 255 || !(n = vk_keys(vk, ks)) || !xbegin()) return 0;
    if (!recording) record_start();
    if (n < 0) {
        Window r, c;
        int rx, ry, x, y;
        unsigned mask = 0;
        XQueryPointer(dpy, root(), &r, &c, &rx, &ry, &x, &y, &mask);
        down = -n <= 5 && (mask & (Button1Mask << (-n - 1)));
        count = __atomic_load_n(&clicks[-n], __ATOMIC_SEQ_CST);
    } else {
        XQueryKeymap(dpy, keys);
        for (int i = 0; i < n; i++) {
            KeyCode kc = XKeysymToKeycode(dpy, ks[i]);
            if (!kc) continue;
            down |= (keys[kc >> 3] >> (kc & 7)) & 1;
            count += __atomic_load_n(&presses[kc], __ATOMIC_SEQ_CST);
        }
    }
    int pressed = recording > 0 ? count != seen[vk] : down && !was_down[vk];
    seen[vk] = count;
    was_down[vk] = down;
    xend();
    /* The keyboard monitor asks for every key each second: only a key down or pressed is told. */
    if (down || pressed) fprintf(stderr, "user32: GetAsyncKeyState 0x%02x -> down %d pressed %d\n", vk, down, pressed);
    return (short)((down ? 0x8000 : 0) | pressed);
}
