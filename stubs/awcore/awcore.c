/*
 * Stands in for the NanEye board and its native driver library awcore.dll (loaded by Mono as
 * libawcore.so). Each manager is one board connection with its own state: sensor settings,
 * source, FPGA values, pipe configuration and file destinations. Frames are 10-bit Bayer (GBRG:
 * even rows G B, odd rows R G), one every 1/30 s on a clock shared by all managers, 250x250
 * unless the sensor id given to SetSensor is one the providers size otherwise: 160x160 for ids
 * 1 and 4, 100x100 for id 5. File sources and destinations have the manager's frame size.
 * Sources: a synthetic scene whose level follows exposure and gain, a named test pattern, or a
 * raw video file (the format Ralveto.Media.AwRawVideo writes, with 16-bit samples high byte first
 * as the frame processing hands them to it). A file destination records the frames handed out in
 * that same format. The FPGA bin file name is kept; its content is not
 * read, as there is no FPGA. Calls return 0 or an error index whose text GetErrorText gives.
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define AW_VERSION 0x03000000
#define AW_DEVICES 2
#define AW_W 250
#define AW_H 250
#define AW_PIXELS (AW_W * AW_H) /* the largest frame */
#define AW_FPS 30
#define AW_MAGIC 0xA2E0CE52u
#define AW_BLACK 16
#define AW_MAX_DEST 8
#define AW_MAX_FPGA 256

enum { SRC_SENSOR = 0, SRC_FILE = 1, SRC_PATTERN = 2 };
enum { PAT_WHITE, PAT_BLUE, PAT_GREEN, PAT_RED, PAT_WHITEBPR, PAT_RUNNINGLINE };
enum {
    E_OK, E_NOT_INIT, E_BAD_MANAGER, E_NO_SOURCE, E_SOURCE_TYPE, E_PATTERN, E_OPEN, E_FORMAT,
    E_NOT_PAUSABLE, E_SEEK, E_DEST_TYPE, E_DEST_HANDLE, E_DEST_FULL, E_WRITE, E_FPGA_FULL,
    E_READ, E_COUNT
};
static const char *errors[E_COUNT] = {
    "No error",
    "The manager is not initialised (ManagerInit was not called, or ManagerDeInit was)",
    "No NanEye board for this manager index",
    "No source is set on this manager",
    "Unknown source type",
    "Bad pattern name (expected width:height:White|Blue|Green|Red|WhiteBpr|RunningLine)",
    "The file cannot be opened",
    "The file is not a raw video file of the sensor's frame size",
    "The source cannot be paused or seeked",
    "Seek past the end of the file",
    "Unknown destination type",
    "No such destination on this manager",
    "Too many destinations on this manager",
    "Writing the destination file failed",
    "Too many FPGA registers written",
    "Reading the source file failed",
};

/* Layouts of the structs as CppInterface declares them (LayoutKind.Sequential). */
typedef struct { int Type; const char *SourceName; } SourceConfig;
typedef struct { int Pauseable, Seekable, Fps, FrameCount, Current; } SourceInfo;
typedef struct { int Type; const char *DestinationName; } DestinationConfig;
typedef struct { int FrameCount; } DestinationInfo;
typedef struct {
    int Gain, Offset, Exposure;
    double DigiPot;
    int vref_cds, vrst_pixel, UpdateRegister, UpdateDigipot, Address, LedValue, LedState,
        DoLineCorrectionChange;
    double DAC_DREG0, DAC_DREG1, DAC_DREG2;
    int DAC_DREGEN_REG;
    double DAC_DSTEP1, DAC_DSTEP2;
    int ADCGain, VrstPixDAC, CVCCurrent, ADCMode, LVDSCurrent, Exposure3A, DelayProg, MCLK_DIV;
} Sensor;
typedef struct {
    int BadPixelReplacementThreshold, BadPixelReplacement, BlackLevelCorrection, DeMosaic;
    double PixelAdjustRed, PixelAdjustGreen1, PixelAdjustGreen2, PixelAdjustBlue;
    double RedMatrixCol0, RedMatrixCol1, RedMatrixCol2;
    double GreenMatrixCol0, GreenMatrixCol1, GreenMatrixCol2;
    double BlueMatrixCol0, BlueMatrixCol1, BlueMatrixCol2;
    int Brightness;
} PipeConfig;
typedef void (*RetryBoardEvent)(void);

typedef struct { FILE *f; int used, open, frames; } Dest;
typedef struct {
    int init, sensorId, w, h, debug, correction, lineCorrection, pipeSet;
    char binFile[1024];
    Sensor sensor;
    PipeConfig pipe;
    /* source */
    int srcSet, srcType, running, paused, pattern, patW, patH;
    FILE *file;
    int fileFrames, current;
    /* frames */
    long long lastSlot;
    unsigned char counter;
    unsigned int noise;
    RetryBoardEvent handler;
    unsigned int fpgaAddr[AW_MAX_FPGA], fpgaVal[AW_MAX_FPGA];
    int fpgaCount;
    Dest dest[AW_MAX_DEST];
} Manager;

static Manager mgr[AW_DEVICES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static double clockStart = -1;

static double now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000.0 + t.tv_nsec / 1e6;
}

/* Locks and checks the manager index; the caller unlocks. */
static int enter(int m)
{
    pthread_mutex_lock(&lock);
    if (m < 0 || m >= AW_DEVICES)
        return E_BAD_MANAGER;
    return mgr[m].init ? E_OK : E_NOT_INIT;
}

static int leave(int e)
{
    pthread_mutex_unlock(&lock);
    return e;
}

static void be32(unsigned char *p, unsigned int v)
{
    p[0] = v >> 24; p[1] = v >> 16; p[2] = v >> 8; p[3] = v;
}

static unsigned int rd32(const unsigned char *p)
{
    return (unsigned)p[0] << 24 | (unsigned)p[1] << 16 | (unsigned)p[2] << 8 | p[3];
}

static void close_source(Manager *s)
{
    if (s->file)
        fclose(s->file);
    s->file = NULL;
    s->srcSet = s->running = s->paused = 0;
}

const char *GetErrorText(int code)
{
    return code >= 0 && code < E_COUNT ? errors[code] : "Unknown error";
}

int GetDllVersion(void) { return AW_VERSION; }

int NumberDevices(void) { return AW_DEVICES; }

int ManagerInit(int m)
{
    int e = enter(m);
    if (e == E_BAD_MANAGER)
        return leave(e);
    if (e == E_OK) { /* initialised again: what was open is closed first */
        close_source(&mgr[m]);
        for (int i = 0; i < AW_MAX_DEST; i++)
            if (mgr[m].dest[i].open)
                fclose(mgr[m].dest[i].f);
    }
    memset(&mgr[m], 0, sizeof(Manager));
    mgr[m].init = 1;
    mgr[m].w = AW_W, mgr[m].h = AW_H;
    mgr[m].lastSlot = -1;
    mgr[m].noise = 12345u + m;
    if (clockStart < 0)
        clockStart = now_ms();
    return leave(E_OK);
}

int FinishDestination(int handle, int m);

/* Taking down a manager that is already down is no error: Dispose and the finalizer both do. */
int ManagerDeInit(int m)
{
    int e = enter(m);
    if (e)
        return leave(e == E_NOT_INIT ? E_OK : e);
    leave(E_OK);
    for (int i = 0; i < AW_MAX_DEST; i++)
        if (mgr[m].dest[i].open)
            FinishDestination(i, m);
    pthread_mutex_lock(&lock);
    close_source(&mgr[m]);
    mgr[m].init = 0;
    return leave(E_OK);
}

static int parse_pattern(const char *name, int *w, int *h)
{
    static const char *names[] = { "White", "Blue", "Green", "Red", "WhiteBpr", "RunningLine" };
    char kind[32];
    if (!name || sscanf(name, "%d:%d:%31s", w, h, kind) != 3 || *w <= 0 || *h <= 0)
        return -1;
    for (int i = 0; i < 6; i++)
        if (strcmp(kind, names[i]) == 0)
            return i;
    return -1;
}

int SetSource(const SourceConfig *c, int m)
{
    int e = enter(m);
    if (e)
        return leave(e);
    Manager *s = &mgr[m];
    if (c->Type == SRC_PATTERN) {
        int w, h, p = parse_pattern(c->SourceName, &w, &h);
        if (p < 0)
            return leave(E_PATTERN);
        close_source(s);
        s->pattern = p;
        s->patW = w < s->w ? w : s->w;
        s->patH = h < s->h ? h : s->h;
    } else if (c->Type == SRC_FILE) {
        unsigned char hd[16];
        FILE *f = c->SourceName ? fopen(c->SourceName, "rb") : NULL;
        if (!f)
            return leave(E_OPEN);
        if (fread(hd, 1, 16, f) != 16 || rd32(hd) != AW_MAGIC || rd32(hd + 8) != (unsigned)s->w
            || rd32(hd + 12) != (unsigned)s->h) {
            fclose(f);
            return leave(E_FORMAT);
        }
        close_source(s);
        s->file = f;
        s->fileFrames = (int)rd32(hd + 4);
        if (s->fileFrames == 0) { /* never finished: count what is there */
            fseek(f, 0, SEEK_END);
            s->fileFrames = (int)((ftell(f) - 16) / (s->w * s->h * 2));
        }
        s->current = 0;
    } else if (c->Type == SRC_SENSOR) {
        close_source(s);
    } else {
        return leave(E_SOURCE_TYPE);
    }
    s->srcType = c->Type;
    s->srcSet = 1;
    return leave(E_OK);
}

int Start(int m)
{
    int e = enter(m);
    if (!e && !mgr[m].srcSet)
        e = E_NO_SOURCE;
    if (!e)
        mgr[m].running = 1, mgr[m].paused = 0;
    return leave(e);
}

int Stop(int m)
{
    int e = enter(m);
    if (!e && !mgr[m].srcSet)
        e = E_NO_SOURCE;
    if (!e) {
        mgr[m].running = mgr[m].paused = 0;
        mgr[m].current = 0;
    }
    return leave(e);
}

int Pause(int m)
{
    int e = enter(m);
    if (!e && !mgr[m].srcSet)
        e = E_NO_SOURCE;
    if (!e && mgr[m].srcType != SRC_FILE)
        e = E_NOT_PAUSABLE;
    if (!e)
        mgr[m].paused = 1;
    return leave(e);
}

int Seek(int frame, int m)
{
    int e = enter(m);
    if (!e && !mgr[m].srcSet)
        e = E_NO_SOURCE;
    if (!e && mgr[m].srcType != SRC_FILE)
        e = E_NOT_PAUSABLE;
    if (!e && (frame < 0 || frame >= mgr[m].fileFrames))
        e = E_SEEK;
    if (!e)
        mgr[m].current = frame;
    return leave(e);
}

int GetSourceInfo(SourceInfo *info, int m)
{
    int e = enter(m);
    if (!e && !mgr[m].srcSet)
        e = E_NO_SOURCE;
    if (!e) {
        int file = mgr[m].srcType == SRC_FILE;
        info->Pauseable = info->Seekable = file;
        info->Fps = AW_FPS;
        info->FrameCount = file ? mgr[m].fileFrames : 0;
        info->Current = mgr[m].current;
    }
    return leave(e);
}

int SetEventHandler(int m, RetryBoardEvent handler)
{
    int e = enter(m);
    if (!e)
        mgr[m].handler = handler;
    return leave(e);
}

int SetBinFile(const char *file, int m)
{
    int e = enter(m);
    if (!e)
        snprintf(mgr[m].binFile, sizeof mgr[m].binFile, "%s", file ? file : "");
    return leave(e);
}

int IsDebug(int debug, int m)
{
    int e = enter(m);
    if (!e)
        mgr[m].debug = debug;
    return leave(e);
}

int ActivateCorrectionMode(unsigned int value, int m)
{
    int e = enter(m);
    if (!e)
        mgr[m].correction = value != 0;
    return leave(e);
}

int SetSensor(int id, int m)
{
    int e = enter(m);
    if (!e)
        mgr[m].sensorId = id, mgr[m].w = mgr[m].h = id == 1 || id == 4 ? 160 : id == 5 ? 100 : AW_W;
    return leave(e);
}

int SetFPGAData(unsigned int address, unsigned int value, int m)
{
    int e = enter(m), i;
    if (e)
        return leave(e);
    Manager *s = &mgr[m];
    for (i = 0; i < s->fpgaCount && s->fpgaAddr[i] != address; i++)
        ;
    if (i == AW_MAX_FPGA)
        return leave(E_FPGA_FULL);
    s->fpgaAddr[i] = address;
    s->fpgaVal[i] = value;
    if (i == s->fpgaCount)
        s->fpgaCount++;
    return leave(E_OK);
}

/* The board id the manager's sensor sits on; a negative error index when there is none. */
int GetFpgaSensorAddress(int m)
{
    int e = enter(m);
    return leave(e ? -e : m);
}

/* Line correction is kept as a state; the stand-in sensor has no line noise to correct. */
int SetLineCorrection(const Sensor *sensor, int state, int m)
{
    int e = enter(m);
    (void)sensor;
    if (!e)
        mgr[m].lineCorrection = state;
    return leave(e);
}

int ConfigureSensor(const Sensor *sensor, int m)
{
    int e = enter(m);
    if (!e)
        mgr[m].sensor = *sensor;
    return leave(e);
}

int SetPipeConfig(const PipeConfig *pipe, int m)
{
    int e = enter(m);
    if (!e)
        mgr[m].pipe = *pipe, mgr[m].pipeSet = 1;
    return leave(e);
}

int AddDestination(int *handle, const DestinationConfig *c, int m)
{
    int e = enter(m), i;
    *handle = -1;
    if (e)
        return leave(e);
    if (c->Type != 0)
        return leave(E_DEST_TYPE);
    for (i = 0; i < AW_MAX_DEST && mgr[m].dest[i].used; i++)
        ;
    if (i == AW_MAX_DEST)
        return leave(E_DEST_FULL);
    FILE *f = c->DestinationName ? fopen(c->DestinationName, "wb") : NULL;
    unsigned char hd[16];
    be32(hd, AW_MAGIC); /* the count slot (4..7) is filled in when the destination finishes */
    be32(hd + 4, 0);
    be32(hd + 8, mgr[m].w);
    be32(hd + 12, mgr[m].h);
    if (!f || fwrite(hd, 1, 16, f) != 16) {
        if (f)
            fclose(f);
        return leave(E_OPEN);
    }
    mgr[m].dest[i] = (Dest){ f, 1, 1, 0 };
    *handle = i;
    return leave(E_OK);
}

int FinishDestination(int handle, int m)
{
    int e = enter(m);
    if (e)
        return leave(e);
    if (handle < 0 || handle >= AW_MAX_DEST || !mgr[m].dest[handle].used)
        return leave(E_DEST_HANDLE);
    Dest *d = &mgr[m].dest[handle];
    if (d->open) {
        unsigned char n[4];
        be32(n, (unsigned)d->frames);
        int ok = fseek(d->f, 4, SEEK_SET) == 0 && fwrite(n, 1, 4, d->f) == 4;
        ok = fclose(d->f) == 0 && ok;
        d->open = 0;
        if (!ok)
            return leave(E_WRITE);
    }
    return leave(E_OK);
}

int GetDestinationInfo(int handle, DestinationInfo *info, int m)
{
    int e = enter(m);
    if (!e && (handle < 0 || handle >= AW_MAX_DEST || !mgr[m].dest[handle].used))
        e = E_DEST_HANDLE;
    if (!e)
        info->FrameCount = mgr[m].dest[handle].frames;
    return leave(e);
}

int GetFrameDimensions(int *width, int *height, int m)
{
    int e = enter(m);
    if (!e)
        *width = mgr[m].w, *height = mgr[m].h;
    return leave(e);
}

static int clamp(int v, int lo, int hi) { return v < lo ? lo : v > hi ? hi : v; }

/* 0 = G, 1 = B, 2 = R, 3 = G on the GBRG mosaic. */
static int site(int x, int y) { return (y & 1) * 2 + (x & 1); }

static void sensor_frame(Manager *s, uint16_t *raw)
{
    static const double tint[4] = { 1.0, 0.75, 0.9, 1.0 };
    double exposure = (250 - clamp(s->sensor.Exposure, 0, 249)) / 250.0;
    double gain = 1.0 + 0.5 * clamp(s->sensor.Gain, 0, 6);
    int black = AW_BLACK + 4 * clamp(s->sensor.Offset, 0, 32), W = s->w, H = s->h;
    for (int y = 0; y < H; y++)
        for (int x = 0; x < W; x++) {
            double dx = (x - W / 2.0) / (W / 2.0), dy = (y - H / 2.0) / (H / 2.0);
            double scene = 0.2 + 0.6 * fmax(0.0, 1.0 - (dx * dx + dy * dy) / 2.0) + 0.2 * x / W;
            s->noise = s->noise * 1103515245u + 12345u;
            int n = (int)((s->noise >> 16) % 7) - 3;
            raw[y * W + x] = (uint16_t)clamp(black + (int)(scene * tint[site(x, y)] * exposure
                                                             * gain * 400.0) + n, 0, 1023);
        }
}

static void pattern_frame(Manager *s, long long slot, uint16_t *raw)
{
    int line = (int)(slot % s->patH);
    for (int y = 0; y < s->h; y++)
        for (int x = 0; x < s->w; x++) {
            int c = site(x, y), v = 0;
            if (x < s->patW && y < s->patH)
                switch (s->pattern) {
                case PAT_WHITE: v = 1023; break;
                case PAT_BLUE: v = c == 1 ? 1023 : 0; break;
                case PAT_GREEN: v = c == 0 || c == 3 ? 1023 : 0; break;
                case PAT_RED: v = c == 2 ? 1023 : 0; break;
                /* white with a bad pixel every 16 pixels: dead and hot in turn */
                case PAT_WHITEBPR:
                    v = x % 16 == 7 && y % 16 == 7 ? 0 : x % 16 == 15 && y % 16 == 15 ? 1023 : 700;
                    break;
                case PAT_RUNNINGLINE: v = y == line ? 1023 : 64; break;
                }
            raw[y * s->w + x] = (uint16_t)v;
        }
}

static unsigned char bytes[AW_PIXELS * 2]; /* used under the lock only */

static int file_frame(Manager *s, uint16_t *raw)
{
    unsigned char *b = bytes;
    int n = s->w * s->h;
    if (s->current >= s->fileFrames)
        s->current = 0; /* plays in a loop */
    if (fseek(s->file, 16L + (long)s->current * n * 2, SEEK_SET) != 0
        || fread(b, 1, 2 * n, s->file) != (size_t)(2 * n))
        return E_READ;
    for (int i = 0; i < n; i++)
        raw[i] = (uint16_t)(b[2 * i] << 8 | b[2 * i + 1]);
    s->current++;
    return E_OK;
}

/* Pipe configuration applied on the way to ARGB: black level, bad pixels, demosaic, colour. */
static void to_argb(Manager *s, const uint16_t *raw, int *argb)
{
    static int v[AW_PIXELS];
    PipeConfig p = s->pipe;
    int W = s->w, H = s->h;
    if (!s->pipeSet)
        memset(&p, 0, sizeof p), p.DeMosaic = 1;
    for (int i = 0; i < W * H; i++)
        v[i] = p.BlackLevelCorrection ? (raw[i] > AW_BLACK ? raw[i] - AW_BLACK : 0) : raw[i];
    if (p.BadPixelReplacement)
        for (int y = 2; y < H - 2; y++)
            for (int x = 2; x < W - 2; x++) {
                int i = y * W + x;
                int mean = (v[i - 2] + v[i + 2] + v[i - 2 * W] + v[i + 2 * W]) / 4;
                if (abs(v[i] - mean) > p.BadPixelReplacementThreshold)
                    v[i] = mean;
            }
    double adjust[4] = { p.PixelAdjustGreen1, p.PixelAdjustBlue, p.PixelAdjustRed,
                         p.PixelAdjustGreen2 };
    double mat[9] = { p.RedMatrixCol0, p.RedMatrixCol1, p.RedMatrixCol2,
                      p.GreenMatrixCol0, p.GreenMatrixCol1, p.GreenMatrixCol2,
                      p.BlueMatrixCol0, p.BlueMatrixCol1, p.BlueMatrixCol2 };
    int useMatrix = 0;
    for (int k = 0; k < 9; k++)
        useMatrix |= mat[k] != 0.0;
    for (int y = 0; y < H; y++)
        for (int x = 0; x < W; x++) {
            double rgb[3];
            if (p.DeMosaic) { /* the 2x2 cell holding the pixel gives its colour */
                int bx = x & ~1, by = y & ~1, px[4];
                for (int k = 0; k < 4; k++) {
                    px[k] = v[(by + k / 2) * W + bx + k % 2];
                    if (adjust[k] != 0.0)
                        px[k] = (int)(px[k] * adjust[k]);
                }
                rgb[0] = px[2];
                rgb[1] = (px[0] + px[3]) / 2.0;
                rgb[2] = px[1];
                if (useMatrix) {
                    double r = rgb[0], g = rgb[1], b = rgb[2];
                    for (int k = 0; k < 3; k++)
                        rgb[k] = mat[3 * k] * r + mat[3 * k + 1] * g + mat[3 * k + 2] * b;
                }
            } else {
                rgb[0] = rgb[1] = rgb[2] = v[y * W + x];
            }
            int c[3];
            for (int k = 0; k < 3; k++)
                c[k] = clamp((int)(rgb[k] / 4.0) + p.Brightness, 0, 255);
            argb[y * W + x] = (int)(0xFF000000u | c[0] << 16 | c[1] << 8 | c[2]);
        }
}

int GetNextFrame(int *argb, uint16_t *raw, uint64_t *time, unsigned char *rawBytes,
                 unsigned char *counter, unsigned char *pushButton, int *valid, int m)
{
    static uint16_t frame[AW_PIXELS];
    int e = enter(m);
    *valid = 0;
    *time = 0;
    *counter = *pushButton = 0;
    if (e)
        return leave(e);
    Manager *s = &mgr[m];
    int n = s->w * s->h;
    double t = now_ms() - clockStart;
    long long slot = (long long)(t * AW_FPS / 1000.0);
    if (!s->srcSet || !s->running || s->paused || slot <= s->lastSlot) {
        *counter = s->counter;
        return leave(E_OK);
    }
    s->lastSlot = slot;
    RetryBoardEvent report = NULL;
    if (s->srcType == SRC_SENSOR)
        sensor_frame(s, frame);
    else if (s->srcType == SRC_PATTERN)
        pattern_frame(s, slot, frame);
    else if (file_frame(s, frame) != E_OK) {
        report = s->handler;
        e = E_READ;
    }
    if (!e) {
        s->counter++;
        *valid = 1;
        *time = (uint64_t)(slot * 1000 / AW_FPS);
        *counter = s->counter;
        if (raw)
            memcpy(raw, frame, n * sizeof *frame);
        for (int i = 0; i < n; i++)
            bytes[2 * i] = frame[i] >> 8, bytes[2 * i + 1] = frame[i] & 0xFF;
        if (rawBytes)
            memcpy(rawBytes, bytes, 2 * n);
        if (argb)
            to_argb(s, frame, argb);
        for (int i = 0; i < AW_MAX_DEST; i++) {
            Dest *d = &s->dest[i];
            if (!d->open)
                continue;
            if (fwrite(bytes, 1, 2 * n, d->f) == (size_t)(2 * n))
                d->frames++;
            else
                e = E_WRITE;
        }
    }
    leave(e);
    if (report) /* outside the lock: the handler calls back into the board */
        report();
    return e;
}
