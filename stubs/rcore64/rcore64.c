/* Stands in for the vendor's native tracking library (rcore64) that 056_Tracking/src/NativeRcore.cs declares and
   ChannelInterop/TrackerChannel call: on each frame the pixels whose brightness differs from the background it has
   learned (the first frame, then the still pixels blended in) by more than the noise level (inside the motion zone,
   when one is set) are grouped into 8-connected boxes; boxes outside the channel's size limits are dropped; each box
   is given to the nearest live group (track) within the speed limit, else starts a new group; a group with no box for
   MaxMissed frames is handed out once more flagged Lost, then forgotten. Sizes, places and speeds are in 65000ths of
   the picture. Entry points keep the library's names. */
#include <stdlib.h>
#include <string.h>

enum { NoError = 0, Error = 1 };
enum { FlagLost = 1 << 0, FlagTrackClosed = 1 << 1 };
#define Scale 65000
#define MaxMissed 5
#define MaxBlobs 1000
#define NoiseLevel 10

typedef struct {
    int width, height, bgr24stride;
    double fullAnalyzeFPS;
    int isPresentMV, isShadowDetecting, IsDrawMovingRects, IsDebugWriting, isFullDecode, isNeedFullDecode,
        isMpeg4Optimized, isH264PartlyOptimized, isIndependentFrame;
    long long timeStamp;
    unsigned char *bgr24ForEachBlock, *yCbCrForEachBlock, *prevGrayFrameBytes;
    int yCbCrLength;
} DetectionInfo;

typedef struct { unsigned char *map; int mapWidth, mapHeight; float minObjWidth, minObjHeight, noiseLevel; } MDZoneInfo;
typedef struct { int IsNeedFullDecode, IsPresentMV, mdZonesCount; } MDResultInfo;
typedef struct { short *motionBlocks; int motionObjectsCount; } MDZoneDetectionInfo;
typedef struct { short *motionX, *motionY; int motionLenght; } MDObjectInfo;
enum { NoErrors = 0, NoData = 1 };
typedef struct { int channelNumber, width, height, internalImage, debugIface; } ChannelOptions;
typedef struct {
    int minWidth, minHeight, maxWidth, maxHeight, maxSpeedX, maxSpeedY, needDebugPaint, flags, imageWidth, imageHeight,
        trackerType;
} LibChannelParam;
typedef struct { int pyrNo, width, height; } ChannelBackParams;
typedef struct { int groupsCount, needCheckCallbackParams, intensityMode; long long firstTime; } GroupsCount;
typedef struct {
    int id, blobCount, fullRawBlobsCount, contourLenght, flags, motionObjectIndex;
    long long uniqueBlobID;
    unsigned short realX, realY, realW, realH;
} GroupDescription;
typedef struct { long long ID; unsigned short x, y, w, h; long long time; int flags; } Blob;

typedef struct {
    int id, missed, flags, updated, objectIndex;
    int count;
    Blob blobs[MaxBlobs]; /* the track's last MaxBlobs places, oldest first */
} Group;

typedef struct {
    LibChannelParam param;
    int hasParam;
    unsigned char *zoneMap; int zoneWidth, zoneHeight; float noiseLevel;
    Group **groups; int groupCount;
    int nextGroupId; long long nextBlobId; long long firstTime;
    int *queue; unsigned char *moving, *background; int size;
    int readCursor, contourCursor, currentGroup;
    /* the frame's motion: a label a pixel (object 1..objectCount), each object's pixels in xs/ys */
    short *blocks, *xs, *ys; int *objectStart; int objectCount, zoneCursor, objectCursor;
} Channel;

int f19(void) { return NoError; }

void f20(int code) { (void)code; }

int f21(Channel **handle, ChannelOptions *options)
{
    (void)options;
    *handle = calloc(1, sizeof(Channel));
    if (!*handle) return Error;
    (*handle)->noiseLevel = NoiseLevel;
    (*handle)->nextGroupId = 1;
    (*handle)->nextBlobId = 1;
    (*handle)->currentGroup = -1;
    return NoError;
}

int f22(Channel **handle)
{
    Channel *c = *handle;
    if (!c) return NoError;
    for (int i = 0; i < c->groupCount; i++) free(c->groups[i]);
    free(c->groups); free(c->zoneMap); free(c->queue); free(c->moving); free(c->background);
    free(c->blocks); free(c->xs); free(c->ys); free(c->objectStart);
    free(c);
    *handle = NULL;
    return NoError;
}

int f23(Channel **handle, ChannelBackParams *back)
{
    Channel *c = *handle;
    if (!c) return Error;
    back->width = c->param.imageWidth;
    back->height = c->param.imageHeight;
    return NoError;
}

int f24(Channel **handle, LibChannelParam *param)
{
    Channel *c = *handle;
    if (!c || param->minWidth > param->maxWidth || param->minHeight > param->maxHeight) return Error;
    c->param = *param;
    c->hasParam = 1;
    return NoError;
}

void f14(Channel **handle, MDZoneInfo *zone)
{
    Channel *c = *handle;
    size_t n = (size_t)zone->mapWidth * zone->mapHeight;
    free(c->zoneMap);
    c->zoneMap = malloc(n ? n : 1);
    memcpy(c->zoneMap, zone->map, n);
    c->zoneWidth = zone->mapWidth; c->zoneHeight = zone->mapHeight;
    if (zone->noiseLevel > 0) c->noiseLevel = zone->noiseLevel;
}

void f15(Channel **handle)
{
    Channel *c = *handle;
    free(c->zoneMap); c->zoneMap = NULL;
    c->noiseLevel = NoiseLevel;
}

static void add_blob(Channel *c, Group *g, int x, int y, int w, int h, long long time)
{
    if (g->count == MaxBlobs) { memmove(g->blobs, g->blobs + 1, sizeof(Blob) * (MaxBlobs - 1)); g->count--; }
    Blob *b = &g->blobs[g->count++];
    b->ID = c->nextBlobId++; b->x = x; b->y = y; b->w = w; b->h = h; b->time = time; b->flags = 0;
    g->missed = 0; g->updated = 1;
}

/* Gives a box to the nearest live group within the speed limit, or starts a group. */
static void take_box(Channel *c, int x, int y, int w, int h, long long time, int objectIndex)
{
    int cx = x + w / 2, cy = y + h / 2, best = -1;
    long long bestDistance = 0;
    for (int i = 0; i < c->groupCount; i++) {
        Group *g = c->groups[i];
        if (g->updated || (g->flags & FlagLost)) continue;
        Blob *last = &g->blobs[g->count - 1];
        long long dx = cx - (last->x + last->w / 2), dy = cy - (last->y + last->h / 2);
        if (llabs(dx) > c->param.maxSpeedX || llabs(dy) > c->param.maxSpeedY) continue;
        if (best < 0 || dx * dx + dy * dy < bestDistance) { best = i; bestDistance = dx * dx + dy * dy; }
    }
    if (best < 0) {
        c->groups = realloc(c->groups, sizeof(Group *) * (c->groupCount + 1));
        Group *g = calloc(1, sizeof(Group));
        g->id = c->nextGroupId++;
        c->groups[c->groupCount++] = g;
        best = c->groupCount - 1;
    }
    add_blob(c, c->groups[best], x, y, w, h, time);
    c->groups[best]->objectIndex = objectIndex;
}

/* Takes in one frame: finds the moving boxes and follows them. */
void f13(Channel **handle, DetectionInfo *info)
{
    Channel *c = *handle;
    int w = info->width, h = info->height, n = w * h;
    if (!c->hasParam || w <= 0 || h <= 0) return;
    if (!c->firstTime) c->firstTime = info->timeStamp;
    if (c->size != n) {
        free(c->queue); free(c->moving); free(c->background); free(c->blocks); free(c->xs); free(c->ys);
        c->queue = malloc(sizeof(int) * n); c->moving = malloc((size_t)n); c->size = n;
        c->blocks = malloc(sizeof(short) * n); c->xs = malloc(sizeof(short) * n); c->ys = malloc(sizeof(short) * n);
        c->background = malloc((size_t)n);
        memcpy(c->background, info->yCbCrForEachBlock, (size_t)n);
    }
    /* forget the groups handed out as lost on the last frame */
    int kept = 0;
    for (int i = 0; i < c->groupCount; i++) {
        if (c->groups[i]->flags & FlagLost) free(c->groups[i]);
        else { c->groups[kept] = c->groups[i]; c->groups[kept]->objectIndex = 0; c->groups[kept++]->updated = 0; }
    }
    c->groupCount = kept;
    memset(c->blocks, 0, sizeof(short) * n);
    c->objectCount = 0;
    c->objectStart = realloc(c->objectStart, sizeof(int));
    c->objectStart[0] = 0;
    int used = 0;
    const unsigned char *gray = info->yCbCrForEachBlock;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            int i = y * w + x, d = gray[i] - c->background[i];
            int inZone = !c->zoneMap || c->zoneMap[(y * c->zoneHeight / h) * c->zoneWidth + x * c->zoneWidth / w];
            c->moving[i] = inZone && (d < 0 ? -d : d) > c->noiseLevel;
            if (!c->moving[i]) c->background[i] = (unsigned char)((7 * c->background[i] + gray[i] + 4) / 8);
        }
    for (int start = 0; start < n; start++) {
        if (c->moving[start] != 1) continue;
        int head = 0, tail = 0, minX = w, minY = h, maxX = -1, maxY = -1;
        c->queue[tail++] = start; c->moving[start] = 2;
        while (head < tail) {
            int i = c->queue[head++], x = i % w, y = i / w;
            if (x < minX) minX = x;
            if (x > maxX) maxX = x;
            if (y < minY) minY = y;
            if (y > maxY) maxY = y;
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++) {
                    int nx = x + dx, ny = y + dy;
                    if (nx < 0 || ny < 0 || nx >= w || ny >= h || c->moving[ny * w + nx] != 1) continue;
                    c->moving[ny * w + nx] = 2;
                    c->queue[tail++] = ny * w + nx;
                }
        }
        int bx = (int)((long long)minX * Scale / w), by = (int)((long long)minY * Scale / h);
        int bw = (int)((long long)(maxX - minX + 1) * Scale / w), bh = (int)((long long)(maxY - minY + 1) * Scale / h);
        if (bw < c->param.minWidth || bh < c->param.minHeight || bw > c->param.maxWidth || bh > c->param.maxHeight)
            continue;
        /* the box is a motion object of the frame too */
        c->objectCount++;
        for (int k = 0; k < tail; k++) {
            int i = c->queue[k];
            c->xs[used] = (short)(i % w); c->ys[used] = (short)(i / w); used++;
            c->blocks[i] = (short)c->objectCount;
        }
        c->objectStart = realloc(c->objectStart, sizeof(int) * (c->objectCount + 1));
        c->objectStart[c->objectCount] = used;
        take_box(c, bx, by, bw, bh, info->timeStamp, c->objectCount);
    }
    for (int i = 0; i < c->groupCount; i++) {
        Group *g = c->groups[i];
        if (!g->updated && ++g->missed >= MaxMissed) g->flags |= FlagLost | FlagTrackClosed;
    }
    c->readCursor = 0;
    c->currentGroup = -1;
    c->zoneCursor = 0;
    c->objectCursor = 0;
}

/* The groups of the last frame: those given a box, and those lost on it. */
static int handed_out(Group *g) { return g->updated || (g->flags & FlagLost); }

void f2(Channel **handle, GroupsCount *count)
{
    Channel *c = *handle;
    int n = 0;
    for (int i = 0; i < c->groupCount; i++) if (handed_out(c->groups[i])) n++;
    count->groupsCount = n;
    count->intensityMode = 0;
    count->firstTime = c->firstTime;
    c->readCursor = 0;
}

/* The next group handed out (the index argument is not used: groups are read in turn). */
void f3(Channel **handle, GroupDescription *dsc, int index)
{
    Channel *c = *handle;
    (void)index;
    while (c->readCursor < c->groupCount && !handed_out(c->groups[c->readCursor])) c->readCursor++;
    if (c->readCursor >= c->groupCount) { memset(dsc, 0, sizeof(*dsc)); return; }
    c->currentGroup = c->readCursor++;
    c->contourCursor = 0;
    Group *g = c->groups[c->currentGroup];
    Blob *last = &g->blobs[g->count - 1];
    dsc->id = g->id;
    dsc->blobCount = g->count;
    dsc->fullRawBlobsCount = 1;
    dsc->contourLenght = 4;
    dsc->flags = g->flags;
    dsc->motionObjectIndex = g->objectIndex;
    dsc->uniqueBlobID = last->ID;
    dsc->realX = last->x; dsc->realY = last->y; dsc->realW = last->w; dsc->realH = last->h;
}

static Group *find_group(Channel *c, int id)
{
    for (int i = 0; i < c->groupCount; i++) if (c->groups[i]->id == id) return c->groups[i];
    return NULL;
}

void f4(Channel **handle, Blob *blob, int groupId, int index)
{
    Group *g = find_group(*handle, groupId);
    if (g && index >= 0 && index < g->count) *blob = g->blobs[index];
    else memset(blob, 0, sizeof(*blob));
}

/* The raw blob: the group's last box. */
void f5(Channel **handle, Blob *blob, int groupId, int index)
{
    Group *g = find_group(*handle, groupId);
    if (g && index == 0) *blob = g->blobs[g->count - 1];
    else memset(blob, 0, sizeof(*blob));
}

/* The next corner of the current group's last box, clockwise from its top left. */
void f6(Channel **handle, int *x, int *y)
{
    Channel *c = *handle;
    *x = *y = 0;
    if (c->currentGroup < 0) return;
    Group *g = c->groups[c->currentGroup];
    Blob *b = &g->blobs[g->count - 1];
    int k = c->contourCursor++ % 4;
    *x = b->x + (k == 1 || k == 2 ? b->w : 0);
    *y = b->y + (k >= 2 ? b->h : 0);
}

/* The motion of the last frame: one zone (the motion zone, or the whole picture). */
int f16(Channel **handle, MDResultInfo *info)
{
    Channel *c = *handle;
    info->IsNeedFullDecode = c->objectCount > 0;
    info->IsPresentMV = 0;
    info->mdZonesCount = 1;
    return NoErrors;
}

int f17(Channel **handle, MDZoneDetectionInfo *info)
{
    Channel *c = *handle;
    if (c->zoneCursor++ > 0 || c->objectCount == 0 || !c->blocks) return NoData;
    c->objectCursor = 0;
    info->motionBlocks = c->blocks;
    info->motionObjectsCount = c->objectCount;
    return NoErrors;
}

/* The next motion object's pixels. */
int f18(Channel **handle, MDObjectInfo *info)
{
    Channel *c = *handle;
    if (c->objectCursor >= c->objectCount) return NoData;
    int k = c->objectCursor++;
    info->motionX = c->xs + c->objectStart[k];
    info->motionY = c->ys + c->objectStart[k];
    info->motionLenght = c->objectStart[k + 1] - c->objectStart[k];
    return NoErrors;
}

/* The learned background (grey, 3 bytes a pixel) and which pixels are background (no motion). */
void f30(Channel **handle, unsigned char *background, int *mask)
{
    Channel *c = *handle;
    if (!c->background) return;
    for (int i = 0; i < c->size; i++) {
        background[3 * i] = background[3 * i + 1] = background[3 * i + 2] = c->background[i];
        mask[i] = c->blocks[i] == 0;
    }
}
