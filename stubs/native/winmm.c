/* Stand-in for the Windows DLL winmm (libwinmm.so), for running itask under Mono on Linux: the
 * wave output volume, MCI (mciSendString on MP3 files) and one MIDI output device, all as devices
 * without sound. Each keeps its state (volume; open/playing/paused/stopped with a position that
 * runs with the clock while playing and a length read from the MP3's frame headers; the notes
 * sounding and programs of each MIDI channel) and writes one line a call to standard error. */
#include <ctype.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define API __attribute__((visibility("default")))

enum { MMSYSERR_BADDEVICEID = 2, MMSYSERR_ALLOCATED = 4, MMSYSERR_INVALHANDLE = 5, MMSYSERR_INVALPARAM = 11 };
enum { MCIERR_UNRECOGNIZED_KEYWORD = 259, MCIERR_UNRECOGNIZED_COMMAND = 261,
       MCIERR_INVALID_DEVICE_NAME = 263, MCIERR_OUT_OF_MEMORY = 264, MCIERR_FILE_NOT_FOUND = 275,
       MCIERR_DUPLICATE_ALIAS = 289, MCIERR_INVALID_FILE = 296 };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Volume: low word left, high word right. */
static uint32_t volume = 0xFFFFFFFF;

API int waveOutGetVolume(intptr_t hwo, uint32_t *v)
{
    if (!v) return MMSYSERR_INVALPARAM;
    pthread_mutex_lock(&lock);
    *v = volume;
    pthread_mutex_unlock(&lock);
    fprintf(stderr, "winmm: waveOutGetVolume 0x%08x\n", *v);
    return 0;
}

API int waveOutSetVolume(intptr_t hwo, uint32_t v)
{
    pthread_mutex_lock(&lock);
    volume = v;
    pthread_mutex_unlock(&lock);
    fprintf(stderr, "winmm: waveOutSetVolume 0x%08x\n", v);
    return 0;
}

/* One MPEG audio frame header at h: its length in bytes, samples and sample rate; 0 if none. */
static int frame(const unsigned char *h, int *len, int *samples, int *rate)
{
    static const int rates[4][3] = { { 11025, 12000, 8000 }, { 0 }, { 22050, 24000, 16000 },
                                     { 44100, 48000, 32000 } };
    static const short kbps[2][3][15] = {
        { { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
          { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },
          { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 } },
        { { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
          { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 },
          { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 } } };
    int ver = h[1] >> 3 & 3, layer = 4 - (h[1] >> 1 & 3), index = h[2] >> 4, sr = h[2] >> 2 & 3;
    if (h[0] != 0xFF || (h[1] & 0xE0) != 0xE0 || ver == 1 || layer == 4 || !index || index == 15 || sr == 3)
        return 0;
    int bitrate = kbps[ver != 3][layer - 1][index] * 1000, pad = h[2] >> 1 & 1;
    *rate = rates[ver][sr];
    *samples = layer == 1 ? 384 : layer == 3 && ver != 3 ? 576 : 1152;
    *len = layer == 1 ? (12 * bitrate / *rate + pad) * 4 : *samples / 8 * bitrate / *rate + pad;
    return 1;
}

/* The play time in ms of an MP3 file: the sum over its audio frames (after an ID3v2 tag, without
 * a Xing/Info/VBRI header frame); -1 if it cannot be read or has no frame. */
static long mp3_length(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return -1;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    unsigned char *b = size > 0 ? malloc(size) : NULL;
    rewind(f);
    if (b && fread(b, 1, size, f) != (size_t)size) size = 0;
    fclose(f);
    long pos = 0, frames = 0;
    double ms = 0;
    int synced = 0, len, samples, rate, next[3];
    if (size >= 10 && !memcmp(b, "ID3", 3))
        pos = 10 + (b[6] << 21 | b[7] << 14 | b[8] << 7 | b[9]) + (b[5] & 0x10 ? 10 : 0);
    while (b && pos + 4 <= size) {
        /* A frame found after a loss of sync must be followed by another one, or by the end. */
        if (!frame(b + pos, &len, &samples, &rate) || pos + len > size ||
            (!synced && pos + len + 4 <= size && !frame(b + pos + len, next, next + 1, next + 2))) {
            synced = 0;
            pos++;
            continue;
        }
        int side = (b[pos + 1] >> 3 & 3) == 3 ? ((b[pos + 3] >> 6) == 3 ? 17 : 32)
                                               : ((b[pos + 3] >> 6) == 3 ? 9 : 17);
        const unsigned char *tag = b + pos + 4 + side;
        int header = !frames && (b[pos + 1] >> 1 & 3) == 1 && len >= 4 + side + 4 &&
                     (!memcmp(tag, "Xing", 4) || !memcmp(tag, "Info", 4) ||
                      (len >= 40 && !memcmp(b + pos + 36, "VBRI", 4)));
        if (!header) ms += samples * 1000.0 / rate, frames++;
        synced = 1;
        pos += len;
    }
    free(b);
    return frames ? (long)ms : -1;
}

enum { STOPPED, PLAYING, PAUSED };
static const char *modes[] = { "stopped", "playing", "paused" };
static struct device { char alias[128]; int used, mode; long length, base; double since; } devices[8];

static double now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000.0 + t.tv_nsec / 1e6;
}

/* The position in ms; a device that plays to the end stops there. */
static long position(struct device *d)
{
    if (d->mode == PLAYING) {
        long p = d->base + (long)(now_ms() - d->since);
        if (p < d->length) return p;
        d->base = d->length, d->mode = STOPPED;
    }
    return d->base;
}

static struct device *find(const char *alias)
{
    for (int i = 0; i < 8; i++)
        if (devices[i].used && !strcasecmp(devices[i].alias, alias)) return &devices[i];
    return NULL;
}

static int mci(char **t, int n, char *ret, int size)
{
    struct device *d = n > 1 ? find(t[1]) : NULL;
    if (n < 2) return MCIERR_UNRECOGNIZED_COMMAND;
    if (!strcasecmp(t[0], "open")) {
        const char *alias = t[1];
        for (int i = 2; i + 1 < n; i++)
            if (!strcasecmp(t[i], "alias")) alias = t[++i];
            else if (!strcasecmp(t[i], "type")) i++;
        if (find(alias)) return MCIERR_DUPLICATE_ALIAS;
        FILE *f = fopen(t[1], "rb");
        if (!f) return MCIERR_FILE_NOT_FOUND;
        fclose(f);
        long length = mp3_length(t[1]);
        if (length < 0) return MCIERR_INVALID_FILE;
        for (int i = 0; i < 8; i++)
            if (!devices[i].used) {
                devices[i] = (struct device){ .used = 1, .mode = STOPPED, .length = length };
                snprintf(devices[i].alias, sizeof devices[i].alias, "%s", alias);
                return 0;
            }
        return MCIERR_OUT_OF_MEMORY;
    }
    if (!strcasecmp(t[0], "close") && !strcasecmp(t[1], "all")) {
        memset(devices, 0, sizeof devices);
        return 0;
    }
    if (!d) return MCIERR_INVALID_DEVICE_NAME;
    long p = position(d);
    if (!strcasecmp(t[0], "close")) d->used = 0;
    else if (!strcasecmp(t[0], "play")) {
        if (p < d->length) d->mode = PLAYING, d->since = now_ms();
    } else if (!strcasecmp(t[0], "pause")) {
        if (d->mode == PLAYING) d->mode = PAUSED, d->base = p;
    } else if (!strcasecmp(t[0], "resume")) {
        if (d->mode == PAUSED) d->mode = PLAYING, d->since = now_ms();
    } else if (!strcasecmp(t[0], "stop"))
        d->mode = STOPPED, d->base = p;
    else if (!strcasecmp(t[0], "status") && n > 2) {
        char text[32];
        if (!strcasecmp(t[2], "length")) snprintf(text, sizeof text, "%ld", d->length);
        else if (!strcasecmp(t[2], "position")) snprintf(text, sizeof text, "%ld", p);
        else if (!strcasecmp(t[2], "mode")) snprintf(text, sizeof text, "%s", modes[d->mode]);
        else return MCIERR_UNRECOGNIZED_KEYWORD;
        if (ret && size > 0) snprintf(ret, size, "%s", text);
    } else
        return MCIERR_UNRECOGNIZED_COMMAND;
    return 0;
}

/* Commands: open "FILE" [type T] [alias A], play A, pause A, resume A, stop A, close A|all,
 * status A length|position|mode (ms). */
API int mciSendString(const char *command, char *ret, int size, intptr_t callback)
{
    char *copy = strdup(command ? command : ""), *t[16], *p = copy;
    int n = 0, res;
    if (ret && size > 0) *ret = 0;
    while (n < 16) {
        while (isspace((unsigned char)*p)) p++;
        if (!*p) break;
        char quote = *p == '"' ? *p++ : 0;
        t[n++] = p;
        while (*p && (quote ? *p != '"' : !isspace((unsigned char)*p))) p++;
        if (*p) *p++ = 0;
    }
    pthread_mutex_lock(&lock);
    res = n ? mci(t, n, ret, size) : MCIERR_UNRECOGNIZED_COMMAND;
    pthread_mutex_unlock(&lock);
    fprintf(stderr, "winmm: mciSendString %s -> %d%s%s\n", command ? command : "", res,
            ret && size > 0 && *ret ? " " : "", ret && size > 0 ? ret : "");
    free(copy);
    return res;
}

/* MIDI: one output device, 0 (the mapper, -1, is the same device). */
typedef struct {
    uint16_t wMid, wPid;
    uint32_t vDriverVersion;
    char szPname[32];
    uint16_t wTechnology, wVoices, wNotes, wChannelMask;
    uint32_t dwSupport;
} MIDIOUTCAPS;

static struct midi { int open; unsigned char program[16], sounding[16][128]; } midis[4];

static struct midi *midi(intptr_t h)
{
    for (int i = 0; i < 4; i++)
        if (h == (intptr_t)&midis[i] && midis[i].open) return &midis[i];
    return NULL;
}

static int sounding(struct midi *m)
{
    int n = 0;
    for (int c = 0; c < 16; c++)
        for (int k = 0; k < 128; k++) n += m->sounding[c][k];
    return n;
}

API int midiOutGetNumDevs(void)
{
    fprintf(stderr, "winmm: midiOutGetNumDevs 1\n");
    return 1;
}

API int midiOutGetDevCaps(int id, MIDIOUTCAPS *caps, int size)
{
    MIDIOUTCAPS c = { 0xFF, 1, 0x100, "itask silent MIDI out", 7 /* MOD_SWSYNTH */, 32, 32, 0xFFFF, 1 };
    if (id != 0 && id != -1) return MMSYSERR_BADDEVICEID;
    if (!caps || size <= 0) return MMSYSERR_INVALPARAM;
    memcpy(caps, &c, size < (int)sizeof c ? size : (int)sizeof c);
    fprintf(stderr, "winmm: midiOutGetDevCaps %d \"%s\"\n", id, c.szPname);
    return 0;
}

API int midiOutOpen(intptr_t *h, int id, intptr_t callback, intptr_t instance, int flags)
{
    int res = MMSYSERR_BADDEVICEID;
    if (!h) return MMSYSERR_INVALPARAM;
    *h = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < 4 && (id == 0 || id == -1) && !*h; i++)
        if (!midis[i].open) {
            memset(&midis[i], 0, sizeof midis[i]);
            midis[i].open = 1;
            *h = (intptr_t)&midis[i];
            res = 0;
        }
    if (!*h && (id == 0 || id == -1)) res = MMSYSERR_ALLOCATED;
    pthread_mutex_unlock(&lock);
    fprintf(stderr, "winmm: midiOutOpen %d -> %d handle %#lx\n", id, res, (long)*h);
    return res;
}

/* msg: status | data1 << 8 | data2 << 16. Note on/off, program change and the controllers all
 * notes off (123) / all sound off (120) change the state. */
API int midiOutShortMsg(intptr_t h, int msg)
{
    int status = msg & 0xFF, ch = msg & 0x0F, d1 = msg >> 8 & 0x7F, d2 = msg >> 16 & 0x7F;
    char what[64] = "";
    pthread_mutex_lock(&lock);
    struct midi *m = midi(h);
    if (m && status >= 0x80) {
        switch (status & 0xF0) {
        case 0x90:
            m->sounding[ch][d1] = d2 > 0;
            snprintf(what, sizeof what, ": note %s ch %d key %d vel %d", d2 ? "on" : "off", ch + 1, d1, d2);
            break;
        case 0x80:
            m->sounding[ch][d1] = 0;
            snprintf(what, sizeof what, ": note off ch %d key %d", ch + 1, d1);
            break;
        case 0xC0:
            m->program[ch] = d1;
            snprintf(what, sizeof what, ": program ch %d = %d", ch + 1, d1);
            break;
        case 0xB0:
            if (d1 == 120 || d1 == 123) memset(m->sounding[ch], 0, 128);
            snprintf(what, sizeof what, ": control ch %d #%d = %d", ch + 1, d1, d2);
            break;
        }
    }
    int res = !m ? MMSYSERR_INVALHANDLE : status < 0x80 ? MMSYSERR_INVALPARAM : 0;
    int n = m ? sounding(m) : 0;
    pthread_mutex_unlock(&lock);
    fprintf(stderr, "winmm: midiOutShortMsg %#x -> %d%s (%d sounding)\n", msg, res, what, n);
    return res;
}

API int midiOutReset(intptr_t h)
{
    pthread_mutex_lock(&lock);
    struct midi *m = midi(h);
    if (m) memset(m->sounding, 0, sizeof m->sounding);
    pthread_mutex_unlock(&lock);
    fprintf(stderr, "winmm: midiOutReset -> %d (all notes off)\n", m ? 0 : MMSYSERR_INVALHANDLE);
    return m ? 0 : MMSYSERR_INVALHANDLE;
}

API int midiOutClose(intptr_t h)
{
    pthread_mutex_lock(&lock);
    struct midi *m = midi(h);
    if (m) m->open = 0;
    pthread_mutex_unlock(&lock);
    fprintf(stderr, "winmm: midiOutClose -> %d\n", m ? 0 : MMSYSERR_INVALHANDLE);
    return m ? 0 : MMSYSERR_INVALHANDLE;
}
