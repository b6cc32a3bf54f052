/* Stand-in for the Windows DLL kernel32 (libkernel32.so), for running itask under Mono on Linux:
 * _lopen/CloseHandle open and close files, GetSystemPowerStatus reads /sys/class/power_supply (or
 * the folder named by ITASK_POWER_SUPPLY), and Beep is a device without sound that takes its time
 * and writes a line to standard error. */
#include <dirent.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <errno.h>
#include <time.h>

/* Sleeps ms, going on after the signals Mono's collector sends. */
static void sleep_ms(long ms)
{
    struct timespec t = { ms / 1000, (ms % 1000) * 1000000L };
    while (nanosleep(&t, &t) && errno == EINTR) {}
}

#define API __attribute__((visibility("default")))

/* The file opened for reading (0), writing (1) or both (2); share flags have no meaning here.
 * -1 (HFILE_ERROR) when it cannot be opened so, or is missing. An int, as Windows' HFILE is. */
API int _lopen(const char *path, int mode)
{
    static const int how[] = { O_RDONLY, O_WRONLY, O_RDWR, -1 };
    if (!path || how[mode & 3] < 0) return -1;
    return open(path, how[mode & 3] | O_CLOEXEC);
}

API int CloseHandle(intptr_t handle)
{
    return handle >= 0 && close((int)handle) == 0;
}

typedef struct {
    uint8_t ACLineStatus, BatteryFlag, BatteryLifePercent, Reserved1;
    int32_t BatteryLifeTime, BatteryFullLifeTime;
} SYSTEM_POWER_STATUS;

/* A number from the file NAME of a power supply folder, or -1. */
static long number(const char *dir, const char *name)
{
    char path[512], text[64] = "";
    snprintf(path, sizeof path, "%s/%s", dir, name);
    FILE *f = fopen(path, "r");
    if (!f) return -1;
    char *ok = fgets(text, sizeof text, f);
    fclose(f);
    return ok && *text >= '0' && *text <= '9' ? atol(text) : -1;
}

static int text_is(const char *dir, const char *name, const char *value)
{
    char path[512], text[64] = "";
    snprintf(path, sizeof path, "%s/%s", dir, name);
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    char *ok = fgets(text, sizeof text, f);
    fclose(f);
    return ok && !strncmp(text, value, strlen(value)) && (text[strlen(value)] == '\n' || !text[strlen(value)]);
}

/* Unknown is 255 for the bytes and -1 for the times; no battery is BatteryFlag 128. */
API int GetSystemPowerStatus(SYSTEM_POWER_STATUS *s)
{
    const char *base = getenv("ITASK_POWER_SUPPLY") ? getenv("ITASK_POWER_SUPPLY") : "/sys/class/power_supply";
    int mains = -1, battery = 0, percent = -1, charging = 0, discharging = 0, on_mains = 0;
    long left = -1, full = -1;
    char dir[512];
    struct dirent *e;
    DIR *d = opendir(base);
    while (d && (e = readdir(d))) {
        if (e->d_name[0] == '.') continue;
        snprintf(dir, sizeof dir, "%s/%s", base, e->d_name);
        if (text_is(dir, "type", "Mains") || text_is(dir, "type", "USB")) {
            if (mains < 1) mains = number(dir, "online") > 0;
        } else if (text_is(dir, "type", "Battery") && !battery && number(dir, "present") != 0) {
            battery = 1;
            percent = number(dir, "capacity");
            charging = text_is(dir, "status", "Charging");
            discharging = text_is(dir, "status", "Discharging");
            on_mains = charging || text_is(dir, "status", "Full") || text_is(dir, "status", "Not charging");
            long now = number(dir, "energy_now"), whole = number(dir, "energy_full"), rate = number(dir, "power_now");
            if (now < 0) now = number(dir, "charge_now"), whole = number(dir, "charge_full"), rate = number(dir, "current_now");
            if (percent < 0 && now >= 0 && whole > 0) percent = now * 100 / whole;
            if (discharging && rate > 0 && now >= 0) left = now * 3600 / rate;
            if (discharging && rate > 0 && whole > 0) full = whole * 3600 / rate;
        }
    }
    if (d) closedir(d);
    if (mains < 0 && (on_mains || discharging)) mains = on_mains;
    if (percent > 100) percent = 100;
    s->ACLineStatus = mains < 0 ? 255 : mains;
    s->BatteryLifePercent = percent < 0 ? 255 : percent;
    s->BatteryFlag = !battery ? 128 : percent < 0 ? 255
                   : (percent > 66) | (percent < 33) << 1 | (percent < 5) << 2 | charging << 3;
    s->Reserved1 = 0;
    s->BatteryLifeTime = left;
    s->BatteryFullLifeTime = full;
    return 1;
}

/* The frequency must be 37..32767 Hz, as on Windows; the call lasts the duration. */
API int Beep(int frequency, int ms)
{
    static long beeps;
    if (frequency < 37 || frequency > 32767) {
        fprintf(stderr, "kernel32: Beep %d Hz %d ms: frequency out of range\n", frequency, ms);
        return 0;
    }
    fprintf(stderr, "kernel32: Beep %d Hz %d ms (beep %ld)\n", frequency, ms, ++beeps);
    if (ms > 0) sleep_ms(ms);
    return 1;
}
