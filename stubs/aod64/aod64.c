/* Stands in for the vendor's native abandoned-object detector (aod64.dll) that 061_part/src/AodNativeMethods.cs calls
   for each zone of the abandoned object analyst. It learns the scene's background (grey levels) from the first frame and
   adapts it where nothing stands in front of it; pixels that differ from it by more than the margin and keep their
   value from frame to frame are static foreground. Every `Mode` frames the static foreground is grouped into
   4-connected objects, those outside the minimum and maximum object size are dropped, and each is matched to an object
   already followed (their boxes overlap). An object followed for the warning time raises a warning (only in the mode
   with warnings), for the alarm time an alert; an object that is gone after a warning or an alert is reported deleted.
   Times are the frames' own (TimestampTicks, 100 ns). Entry points and structures keep the library's names. */
#include <stdlib.h>
#include <string.h>

typedef struct { double Width, Height; } ObjectSizeKoef;
typedef struct {
    int FrameWidth, FrameHeight;
    ObjectSizeKoef MinObjectSize, MaxObjectSize;
    double Margin;
    int Mode, Scene, ZoneMode, WarningSeconds, AlarmSeconds;
} AodStartParams;
typedef struct {
    int BitsPerPixel, Width, Height, Stride, Padding;
    long long TimestampTicks;
    unsigned char *DataPointer, *SecondaryPointer, *AuxiliaryPointer;
} AodFrameData;
typedef struct { int ObjectCount; int *BoundingBoxes; long long *Durations; unsigned char *ObjectIdBytes; int *EventTypes; } AodResult;
typedef struct { double MeasuredValue; int ProcessedFrames, ActiveObjects; } AodDebugInfo;

enum { EventDeleted = 0, EventWarning = 1, EventAlert = 2 };
enum { Outdoor = 1 };
#define TicksPerSecond 10000000LL
#define MaxObjects 64

typedef struct {
    int x, y, w, h;
    long long appeared;    /* the frame time it was first seen */
    int state;             /* 0 followed, 1 warned, 2 alerted */
    int seen;              /* matched by the last search */
    unsigned char id[16];
} Object;

typedef struct {
    int started, width, height, frames;
    AodStartParams params;
    float *background;
    unsigned char *previous, *gray, *stat;
    int *stack;
    Object objects[MaxObjects];
    int objectCount;
    /* the events of the last Process */
    int eventCount;
    int boxes[MaxObjects * 4 * 2];
    long long times[MaxObjects * 2];
    unsigned char ids[MaxObjects * 16 * 2];
    int types[MaxObjects * 2];
    unsigned int seed;
} Detector;

static void release_buffers(Detector *d)
{
    free(d->background); free(d->previous); free(d->gray); free(d->stat); free(d->stack);
    d->background = NULL; d->previous = d->gray = d->stat = NULL; d->stack = NULL;
}

int InitAOD(Detector **detector)
{
    Detector *d = calloc(1, sizeof(Detector));
    if (!d)
        return 1;
    d->seed = (unsigned int)(size_t)d;
    *detector = d;
    return 0;
}

int SetStartParams(Detector **detector, AodStartParams *params)
{
    Detector *d = *detector;
    if (!d || params->FrameWidth <= 0 || params->FrameHeight <= 0)
        return 1;
    release_buffers(d);
    d->params = *params;
    d->width = params->FrameWidth;
    d->height = params->FrameHeight;
    int n = d->width * d->height;
    d->background = malloc(n * sizeof(float));
    d->previous = malloc(n);
    d->gray = malloc(n);
    d->stat = malloc(n);
    d->stack = malloc(n * sizeof(int));
    d->started = 0;
    d->frames = 0;
    d->objectCount = 0;
    d->eventCount = 0;
    return d->background && d->previous && d->gray && d->stat && d->stack ? 0 : 1;
}

static void add_event(Detector *d, const Object *o, int type)
{
    int k = d->eventCount++;
    d->boxes[k * 4] = o->x; d->boxes[k * 4 + 1] = o->y; d->boxes[k * 4 + 2] = o->w; d->boxes[k * 4 + 3] = o->h;
    d->times[k] = o->appeared;
    memcpy(d->ids + k * 16, o->id, 16);
    d->types[k] = type;
}

static int overlaps(const Object *o, int x, int y, int w, int h)
{
    return o->x < x + w && x < o->x + o->w && o->y < y + h && y < o->y + o->h;
}

/* The static foreground grouped into objects of the allowed size, each matched to a followed object or followed anew. */
static void find_objects(Detector *d, long long now)
{
    int w = d->width, h = d->height;
    int minW = (int)(d->params.MinObjectSize.Width * w), minH = (int)(d->params.MinObjectSize.Height * h);
    int maxW = (int)(d->params.MaxObjectSize.Width * w + 0.5), maxH = (int)(d->params.MaxObjectSize.Height * h + 0.5);
    for (int i = 0; i < d->objectCount; i++)
        d->objects[i].seen = 0;
    for (int start = 0; start < w * h; start++) {
        if (d->stat[start] != 1)
            continue;
        int top = 0, x0 = w, y0 = h, x1 = -1, y1 = -1;
        d->stack[top++] = start;
        d->stat[start] = 2;
        while (top > 0) {
            int p = d->stack[--top], x = p % w, y = p / w;
            if (x < x0) x0 = x;
            if (x > x1) x1 = x;
            if (y < y0) y0 = y;
            if (y > y1) y1 = y;
            int next[4] = { x > 0 ? p - 1 : -1, x < w - 1 ? p + 1 : -1, y > 0 ? p - w : -1, y < h - 1 ? p + w : -1 };
            for (int k = 0; k < 4; k++)
                if (next[k] >= 0 && d->stat[next[k]] == 1) {
                    d->stat[next[k]] = 2;
                    d->stack[top++] = next[k];
                }
        }
        int bw = x1 - x0 + 1, bh = y1 - y0 + 1;
        if (bw < minW || bh < minH || bw > maxW || bh > maxH)
            continue;
        Object *match = NULL;
        for (int i = 0; i < d->objectCount && !match; i++)
            if (!d->objects[i].seen && overlaps(&d->objects[i], x0, y0, bw, bh))
                match = &d->objects[i];
        if (!match) {
            if (d->objectCount == MaxObjects)
                continue;
            match = &d->objects[d->objectCount++];
            memset(match, 0, sizeof(Object));
            match->appeared = now;
            for (int k = 0; k < 16; k++) {
                d->seed = d->seed * 1103515245u + 12345u;
                match->id[k] = (unsigned char)(d->seed >> 16);
            }
        }
        match->x = x0; match->y = y0; match->w = bw; match->h = bh;
        match->seen = 1;
    }
}

int Process(Detector **detector, AodFrameData *frame)
{
    Detector *d = *detector;
    if (!d || !d->background || !frame->DataPointer || frame->Width != d->width || frame->Height != d->height)
        return 1;
    int w = d->width, h = d->height, bytes = frame->BitsPerPixel == 32 ? 4 : 3;
    long long now = frame->TimestampTicks;
    for (int y = 0; y < h; y++) {
        const unsigned char *row = frame->DataPointer + (long)y * frame->Stride;
        for (int x = 0; x < w; x++) {
            const unsigned char *px = row + x * bytes;
            d->gray[y * w + x] = (unsigned char)((114 * px[0] + 587 * px[1] + 299 * px[2] + 500) / 1000);
        }
    }
    d->eventCount = 0;
    if (!d->started) {
        for (int i = 0; i < w * h; i++)
            d->background[i] = d->gray[i];
        memcpy(d->previous, d->gray, w * h);
        d->started = 1;
        d->frames = 1;
        return 0;
    }
    double margin = d->params.Margin > 0 ? d->params.Margin : 10;
    float rate = d->params.Scene == Outdoor ? 1.0f / 8 : 1.0f / 32;
    for (int i = 0; i < w * h; i++) {
        float g = d->gray[i];
        int foreground = g - d->background[i] > margin || d->background[i] - g > margin;
        int still = abs((int)d->gray[i] - (int)d->previous[i]) <= margin;
        d->stat[i] = foreground && still ? 1 : 0;
        if (!foreground)
            d->background[i] += (g - d->background[i]) * rate;
    }
    memcpy(d->previous, d->gray, w * h);
    d->frames++;
    if (d->params.Mode > 1 && d->frames % d->params.Mode != 0)
        return 0;

    find_objects(d, now);
    for (int i = 0; i < d->objectCount; i++) {
        Object *o = &d->objects[i];
        if (!o->seen) {
            if (o->state > 0)
                add_event(d, o, EventDeleted);
            d->objects[i--] = d->objects[--d->objectCount];
            continue;
        }
        long long standing = now - o->appeared;
        if (d->params.ZoneMode == 1 && o->state < 1 && standing >= d->params.WarningSeconds * TicksPerSecond) {
            o->state = 1;
            add_event(d, o, EventWarning);
        }
        if (o->state < 2 && standing >= d->params.AlarmSeconds * TicksPerSecond) {
            o->state = 2;
            add_event(d, o, EventAlert);
        }
    }
    return 0;
}

int GetAODResult(Detector **detector, AodResult *result)
{
    Detector *d = *detector;
    if (!d)
        return 1;
    result->ObjectCount = d->eventCount;
    result->BoundingBoxes = d->boxes;
    result->Durations = d->times;
    result->ObjectIdBytes = d->ids;
    result->EventTypes = d->types;
    return 0;
}

void ClearAODResult(Detector **detector, AodResult *result)
{
    if (*detector)
        (*detector)->eventCount = 0;
    memset(result, 0, sizeof(AodResult));
}

void Dispose(Detector **detector)
{
    Detector *d = *detector;
    if (!d)
        return;
    release_buffers(d);
    free(d);
    *detector = NULL;
}

int GetDebugInfo(Detector **detector, AodDebugInfo *info)
{
    Detector *d = *detector;
    if (!d)
        return 1;
    info->MeasuredValue = d->params.Margin;
    info->ProcessedFrames = d->frames;
    info->ActiveObjects = d->objectCount;
    return 0;
}
