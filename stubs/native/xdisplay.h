/* Stand-in part for the Windows DLLs user32 and gdi32 (see user32.c): the X display connection
 * that each of those libraries opens once (DISPLAY), guarded by a lock, with an error handler so a
 * bad window id makes the call fail instead of ending the program. */
#include <X11/Xlib.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>

#define API __attribute__((visibility("default")))

static Display *dpy;
static pthread_mutex_t xlock = PTHREAD_MUTEX_INITIALIZER;
static XErrorHandler xprev;

/* Errors on this library's own connection are ignored (the failing request returns 0); errors on
 * other connections (Mono's own) go to the handler that was there before. */
static int xerror(Display *d, XErrorEvent *e)
{
    if (d == dpy) return 0;
    return xprev ? xprev(d, e) : 0;
}

/* Locks and returns the display, or NULL (unlocked) when there is none (said once). */
static Display *xbegin(void)
{
    pthread_mutex_lock(&xlock);
    XErrorHandler h = XSetErrorHandler(xerror);
    if (h != xerror) xprev = h;
    static int told;
    if (!dpy && !(dpy = XOpenDisplay(NULL))) {
        if (!told++) fprintf(stderr, "itask stand-in: cannot open the X display (DISPLAY)\n");
        pthread_mutex_unlock(&xlock);
    }
    return dpy;
}

static void xend(void)
{
    XSync(dpy, False);
    pthread_mutex_unlock(&xlock);
}
