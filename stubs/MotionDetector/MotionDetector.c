/* Stands in for the vendor's native motion-detector library (MotionDetector) that 092_part/src/MotionDetectorCs.cs
   calls: per zone, the pixels whose brightness changed since the previous frame by more than the zone's noise level
   are grouped into 8-connected objects; objects smaller than the zone's minimum size are dropped. Also keeps a
   background picture (the pixels without motion). Entry points keep the library's names (h11..h35). */
#include <stdlib.h>
#include <string.h>

enum { NoErrors = 0, NoData = 1, InternalError = 2 };

typedef struct {
    int width, height, bgr24stride;
    double fullAnalyzeFPS;
    int isPresentMV, isShadowDetecting, IsDrawMovingRects, IsDebugWriting, isFullDecode, isNeedFullDecode,
        isMpeg4Optimized, isH264PartlyOptimized, isIndependentFrame;
    long long timeStamp;
    unsigned char *bgr24ForEachBlock, *yCbCrForEachBlock, *prevGrayFrameBytes;
    int yCbCrLength;
} DetectionInfo;

typedef struct { int IsNeedFullDecode, IsPresentMV, mdZonesCount; } MDResultInfo;
typedef struct { unsigned char *map; int mapWidth, mapHeight; float minObjWidth, minObjHeight, noiseLevel; } MDZoneInfo;
typedef struct { short *motionBlocks; int motionObjectsCount; } MDZoneDetectionInfo;
typedef struct { short *motionX, *motionY; int motionLenght; } MDObjectInfo;

typedef struct {
    unsigned char *map; int mapWidth, mapHeight; float minObjWidth, minObjHeight, noiseLevel;
    short *blocks;              /* width*height labels, 1..objectCount, 0 = no motion */
    int objectCount;
    int *objectStart;           /* object k's pixels: xs/ys[objectStart[k] .. objectStart[k+1]) */
    short *xs, *ys;
} Zone;

typedef struct {
    int width, height;
    int zoneCount; Zone *zones;
    int zoneCursor, objectCursor;
    int anyMotion;
    int backgroundUpdate, hasBackground;
    unsigned char *background; int *isBackground;
    int *queue;
} Detector;

static void free_zone_result(Zone *z)
{
    free(z->blocks); free(z->objectStart); free(z->xs); free(z->ys);
    z->blocks = NULL; z->objectStart = NULL; z->xs = NULL; z->ys = NULL; z->objectCount = 0;
}

static void clear_zones(Detector *d)
{
    for (int i = 0; i < d->zoneCount; i++) { free_zone_result(&d->zones[i]); free(d->zones[i].map); }
    free(d->zones); d->zones = NULL; d->zoneCount = 0;
}

static void set_size(Detector *d, int width, int height)
{
    if (d->width == width && d->height == height && d->background) return;
    d->width = width; d->height = height;
    free(d->background); free(d->isBackground); free(d->queue);
    d->background = calloc((size_t)width * height * 3, 1);
    d->isBackground = calloc((size_t)width * height, sizeof(int));
    d->queue = malloc((size_t)width * height * sizeof(int));
    d->hasBackground = 0;
}

int h16(void) { return NoErrors; }

int h15(Detector **handle)
{
    *handle = calloc(1, sizeof(Detector));
    return *handle ? NoErrors : InternalError;
}

void h14(Detector **handle)
{
    Detector *d = *handle;
    if (!d) return;
    clear_zones(d);
    free(d->background); free(d->isBackground); free(d->queue);
    free(d);
    *handle = NULL;
}

void h11(Detector **handle) { clear_zones(*handle); }

void h12(Detector **handle, MDZoneInfo *info)
{
    Detector *d = *handle;
    d->zones = realloc(d->zones, sizeof(Zone) * (d->zoneCount + 1));
    Zone *z = &d->zones[d->zoneCount++];
    memset(z, 0, sizeof(Zone));
    size_t mapSize = (size_t)info->mapWidth * info->mapHeight;
    z->map = malloc(mapSize ? mapSize : 1);
    memcpy(z->map, info->map, mapSize);
    z->mapWidth = info->mapWidth; z->mapHeight = info->mapHeight;
    z->minObjWidth = info->minObjWidth; z->minObjHeight = info->minObjHeight; z->noiseLevel = info->noiseLevel;
}

void h34(Detector **handle, int width, int height) { set_size(*handle, width, height); }

void h35(Detector **handle, int enabled) { (*handle)->backgroundUpdate = enabled != 0; }

/* Groups the changed pixels inside zone z into objects. */
static void detect_zone(Detector *d, Zone *z, const unsigned char *gray, const unsigned char *prev)
{
    int w = d->width, h = d->height, n = w * h;
    free_zone_result(z);
    z->blocks = calloc((size_t)n, sizeof(short));
    z->objectStart = malloc(sizeof(int));
    z->objectStart[0] = 0;
    z->xs = malloc((size_t)n * sizeof(short));
    z->ys = malloc((size_t)n * sizeof(short));
    unsigned char *moving = calloc((size_t)n, 1);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            int i = y * w + x;
            if (!z->map[(y * z->mapHeight / h) * z->mapWidth + x * z->mapWidth / w]) continue;
            int diff = gray[i] - prev[i];
            if (diff < 0) diff = -diff;
            moving[i] = diff > z->noiseLevel;
        }
    int used = 0;
    for (int start = 0; start < n; start++) {
        if (moving[start] != 1) continue;
        int head = 0, tail = 0, first = used;
        int minX = w, minY = h, maxX = -1, maxY = -1;
        d->queue[tail++] = start; moving[start] = 2;
        while (head < tail) {
            int i = d->queue[head++], x = i % w, y = i / w;
            z->xs[used] = (short)x; z->ys[used] = (short)y; used++;
            if (x < minX) minX = x;
            if (x > maxX) maxX = x;
            if (y < minY) minY = y;
            if (y > maxY) maxY = y;
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++) {
                    int nx = x + dx, ny = y + dy;
                    if (nx < 0 || ny < 0 || nx >= w || ny >= h || moving[ny * w + nx] != 1) continue;
                    moving[ny * w + nx] = 2;
                    d->queue[tail++] = ny * w + nx;
                }
        }
        if (maxX - minX + 1 < z->minObjWidth * w || maxY - minY + 1 < z->minObjHeight * h) { used = first; continue; }
        z->objectCount++;
        z->objectStart = realloc(z->objectStart, sizeof(int) * (z->objectCount + 1));
        z->objectStart[z->objectCount] = used;
        for (int k = first; k < used; k++) z->blocks[z->ys[k] * w + z->xs[k]] = (short)z->objectCount;
    }
    free(moving);
}

/* Takes in one frame: finds the motion of every zone and updates the background. */
void h13(Detector **handle, DetectionInfo *info)
{
    Detector *d = *handle;
    set_size(d, info->width, info->height);
    int w = d->width, h = d->height;
    const unsigned char *gray = info->yCbCrForEachBlock, *prev = info->prevGrayFrameBytes;
    d->anyMotion = 0;
    for (int i = 0; i < d->zoneCount; i++) {
        detect_zone(d, &d->zones[i], gray, prev);
        if (d->zones[i].objectCount > 0) d->anyMotion = 1;
    }
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            int i = y * w + x, still = 1;
            for (int k = 0; k < d->zoneCount; k++) if (d->zones[k].blocks[i]) still = 0;
            const unsigned char *pixel = info->bgr24ForEachBlock + y * info->bgr24stride + 3 * x;
            unsigned char *bg = d->background + 3 * i;
            if (!d->hasBackground) memcpy(bg, pixel, 3);
            else if (d->backgroundUpdate && still)
                for (int c = 0; c < 3; c++) bg[c] = (unsigned char)((7 * bg[c] + pixel[c] + 4) / 8);
            d->isBackground[i] = still;
        }
    d->hasBackground = 1;
    d->zoneCursor = 0;
    d->objectCursor = 0;
}

int h17(Detector **handle, MDResultInfo *info)
{
    Detector *d = *handle;
    if (!d) return InternalError;
    info->IsNeedFullDecode = d->anyMotion;
    info->IsPresentMV = 0;
    info->mdZonesCount = d->zoneCount;
    return NoErrors;
}

/* The next zone's result; NoData when the zone has no motion. */
int h19(Detector **handle, MDZoneDetectionInfo *info)
{
    Detector *d = *handle;
    if (d->zoneCursor >= d->zoneCount) return NoData;
    Zone *z = &d->zones[d->zoneCursor++];
    d->objectCursor = 0;
    if (!z->blocks || z->objectCount == 0) return NoData;
    info->motionBlocks = z->blocks;
    info->motionObjectsCount = z->objectCount;
    return NoErrors;
}

/* The next object of the zone last read by h19. */
int h18(Detector **handle, MDObjectInfo *info)
{
    Detector *d = *handle;
    if (d->zoneCursor == 0) return NoData;
    Zone *z = &d->zones[d->zoneCursor - 1];
    if (d->objectCursor >= z->objectCount) return NoData;
    int k = d->objectCursor++;
    info->motionX = z->xs + z->objectStart[k];
    info->motionY = z->ys + z->objectStart[k];
    info->motionLenght = z->objectStart[k + 1] - z->objectStart[k];
    return NoErrors;
}

void h20(const void *source, void *destination, int byteCount) { memcpy(destination, source, (size_t)byteCount); }

void h33(Detector **handle, unsigned char *background, int *mask)
{
    Detector *d = *handle;
    if (!d->background) return;
    memcpy(background, d->background, (size_t)d->width * d->height * 3);
    memcpy(mask, d->isBackground, (size_t)d->width * d->height * sizeof(int));
}
