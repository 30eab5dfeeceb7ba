/* Stands in for the vendor's native smoke detector (sfd64.dll) that 026_FireDetectorLogics/src/Managed.cs calls
   (NativeDetector: InitBigDetector, ProcessBigDetector, GetResultBigDetector, ClearBigDetector). The detector loads its
   classifier from the path it is given (the classifier file: one "name value" parameter a line) and learns the scene
   block by block (8x8 pixels: brightness and detail). A block turns smoky where it is greyish (low saturation) and has
   either brightened or lost detail against the learned scene; a block smoky for `persistence` frames in a row is smoke.
   The result is the score of the steadiest smoke (frames smoky / twice `persistence`, at most 1) and the box of the
   smoke blocks in fractions of the frame. Entry points and structures keep the library's names. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { unsigned char *Data; int Length; } BufferSpan;
typedef struct { unsigned char *Data; int Width, Height, Stride; } PixelBufferDescriptor;
typedef struct { double Score, X, Y, Width, Height; } DetectorResult;

typedef struct {
    int width, height, block, cols, rows, started;
    double maxSaturation, minBrightening, minDetailLoss, persistence;
    double *brightness, *detail;   /* the learned scene, per block */
    int *smoky;                    /* frames in a row each block was smoky */
} Detector;

static int load_classifier(Detector *d, const BufferSpan *path)
{
    char name[4096];
    if (!path || !path->Data || path->Length <= 0 || path->Length >= (int)sizeof(name))
        return 0;
    for (int i = 0; i < path->Length; i++)
        name[i] = path->Data[i] == '\\' ? '/' : (char)path->Data[i];
    name[path->Length] = 0;
    FILE *f = fopen(name, "r");
    if (!f)
        return 0;
    char line[256], key[128];
    double value;
    int found = 0;
    while (fgets(line, sizeof(line), f)) {
        if (line[0] == '#' || sscanf(line, "%127s %lf", key, &value) != 2)
            continue;
        found++;
        if (!strcmp(key, "block")) d->block = (int)value;
        else if (!strcmp(key, "max_saturation")) d->maxSaturation = value;
        else if (!strcmp(key, "min_brightening")) d->minBrightening = value;
        else if (!strcmp(key, "min_detail_loss")) d->minDetailLoss = value;
        else if (!strcmp(key, "persistence")) d->persistence = value;
        else found--;
    }
    fclose(f);
    return found == 5 && d->block > 0 && d->persistence > 0;
}

int InitBigDetector(Detector **detector, int width, int height, BufferSpan *parameters)
{
    *detector = NULL;
    if (width <= 0 || height <= 0)
        return 1;
    Detector *d = calloc(1, sizeof(Detector));
    if (!d)
        return 1;
    if (!load_classifier(d, parameters)) {
        free(d);
        return 2;
    }
    d->width = width;
    d->height = height;
    d->cols = width / d->block;
    d->rows = height / d->block;
    int n = d->cols * d->rows;
    d->brightness = calloc(n, sizeof(double));
    d->detail = calloc(n, sizeof(double));
    d->smoky = calloc(n, sizeof(int));
    if (n <= 0 || !d->brightness || !d->detail || !d->smoky) {
        free(d->brightness); free(d->detail); free(d->smoky); free(d);
        return 1;
    }
    *detector = d;
    return 0;
}

static double luma(const unsigned char *p)
{
    return 0.114 * p[0] + 0.587 * p[1] + 0.299 * p[2];
}

void ProcessBigDetector(Detector **detector, PixelBufferDescriptor *image)
{
    Detector *d = *detector;
    if (!d || !image->Data || image->Width < d->cols * d->block || image->Height < d->rows * d->block)
        return;
    int b = d->block;
    for (int by = 0; by < d->rows; by++) {
        for (int bx = 0; bx < d->cols; bx++) {
            double sumY = 0, sumS = 0, sumE = 0;
            for (int y = by * b; y < (by + 1) * b; y++) {
                const unsigned char *row = image->Data + (long)y * image->Stride;
                for (int x = bx * b; x < (bx + 1) * b; x++) {
                    const unsigned char *p = row + x * 3;
                    int max = p[0] > p[1] ? p[0] : p[1], min = p[0] < p[1] ? p[0] : p[1];
                    if (p[2] > max) max = p[2];
                    if (p[2] < min) min = p[2];
                    double y0 = luma(p);
                    sumY += y0;
                    sumS += max - min;
                    if (x + 1 < (bx + 1) * b)
                        sumE += y0 > luma(p + 3) ? y0 - luma(p + 3) : luma(p + 3) - y0;
                    if (y + 1 < (by + 1) * b) {
                        double below = luma(p + image->Stride);
                        sumE += y0 > below ? y0 - below : below - y0;
                    }
                }
            }
            int k = by * d->cols + bx;
            double meanY = sumY / (b * b), meanS = sumS / (b * b), meanE = sumE / (b * b);
            if (!d->started) {
                d->brightness[k] = meanY;
                d->detail[k] = meanE;
                continue;
            }
            int greyish = meanS <= d->maxSaturation;
            int brighter = meanY - d->brightness[k] >= d->minBrightening;
            int blurred = d->detail[k] > 1 && meanE <= d->detail[k] * (1 - d->minDetailLoss);
            if (greyish && (brighter || blurred)) {
                d->smoky[k]++;
            } else {
                d->smoky[k] = 0;
                d->brightness[k] += (meanY - d->brightness[k]) / 64;
                d->detail[k] += (meanE - d->detail[k]) / 64;
            }
        }
    }
    d->started = 1;
}

void GetResultBigDetector(Detector **detector, DetectorResult *output)
{
    Detector *d = *detector;
    memset(output, 0, sizeof(DetectorResult));
    if (!d)
        return;
    int x0 = d->cols, y0 = d->rows, x1 = -1, y1 = -1, steadiest = 0;
    for (int by = 0; by < d->rows; by++)
        for (int bx = 0; bx < d->cols; bx++) {
            int frames = d->smoky[by * d->cols + bx];
            if (frames > steadiest)
                steadiest = frames;
            if (frames < d->persistence)
                continue;
            if (bx < x0) x0 = bx;
            if (bx > x1) x1 = bx;
            if (by < y0) y0 = by;
            if (by > y1) y1 = by;
        }
    double score = steadiest / (2 * d->persistence);
    output->Score = score > 1 ? 1 : score;
    if (x1 < 0)
        return;
    output->X = (double)x0 * d->block / d->width;
    output->Y = (double)y0 * d->block / d->height;
    output->Width = (double)(x1 - x0 + 1) * d->block / d->width;
    output->Height = (double)(y1 - y0 + 1) * d->block / d->height;
}

void ClearBigDetector(Detector **detector)
{
    Detector *d = *detector;
    if (!d)
        return;
    free(d->brightness); free(d->detail); free(d->smoky); free(d);
    *detector = NULL;
}
