/* Stands in for Bricks.Invokators64, the analysis bricks' native library (043's NativeBricksMethods and NativeInvokers
   P/Invoke it): the processors 008's OpticalFlowAnalyzer and 107's HogHumanDetector create. The rotated rectangle
   extractor, the dense optical flow (block matching) and the flow across a line do their work; the HOG + SVM person
   classifier has no trained model (none is in the source) and finds no person. Structs as 043's (Pack = 8): each
   processor gets the payload of its pinned input block and fills the payload of its output block. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint8_t *Data; int32_t Width, Height, Stride; uint64_t Time; } Image;
typedef struct { float X, Y; } Vector2;
typedef struct { Vector2 Position, Velocity; } MotionVector;
typedef struct { int32_t Count; MotionVector *Target; } CountedRef;
typedef struct { double Score; MotionVector Rect; } NativeRectEntry;
typedef struct { float Width, Height; } Size2;
typedef struct { int32_t Columns, Rows; Size2 *Cells; } VectorGrid;

/* inputs: ElementFlagged, ColouredSpan, OwnerSegment, NodeRanking */
typedef struct { int32_t Node; Image Frame; uint8_t Flag; CountedRef Label; } ClassificationInput;
typedef struct { int32_t Node; Image Frame; int16_t CenterX, CenterY, Width, Height; double AngleDegrees; } RectExtractorInput;
typedef struct { int32_t Node; Image Frame; } FlowInput;
typedef struct { int32_t Id; VectorGrid *Grid; } FlowOutput; /* RegionEntry */
typedef struct { int32_t Node; FlowOutput Flow; Vector2 Point1, Point2; int32_t Count; } LineInput;
/* outputs: NativeContourArgs, SegmentContour, FloatCursor */
typedef struct { int32_t Id; int32_t Count; NativeRectEntry *Points; } ClassificationOutput;
typedef struct { int32_t Id; Image *Frame; } RectExtractorOutput;
typedef struct { int32_t Id; float *Data; int32_t Length; } LineOutput;
/* options: ScaledValue (the flow's filter threshold and sensitivity) */
typedef struct { int32_t Options; float Threshold; int32_t Index; float Sensitivity; } FlowOptions;

enum Kind { HogClassifier, RectExtractor, FlowCalculator, LineProcessor };
enum UpdateState { Preparing, Updating, Ready };

typedef struct {
    enum Kind kind;
    FlowOptions flow;
    float *previous;
    int width, height;
    VectorGrid grid;
} Brick;

static Brick *create(enum Kind kind)
{
    Brick *brick = calloc(1, sizeof(Brick));
    brick->kind = kind;
    return brick;
}

void CreateCVHogSvmHumanClassifier(intptr_t *handle, const void *options) { *handle = (intptr_t)create(HogClassifier); }
void CreateCVRectExtractor(intptr_t *handle, const void *options) { *handle = (intptr_t)create(RectExtractor); }
void CreateCVOpticalFlowLineProcessor(intptr_t *handle, const void *options) { *handle = (intptr_t)create(LineProcessor); }

void CreateCVDenseOpticalFlowCalculator(intptr_t *handle, const void *options)
{
    Brick *brick = create(FlowCalculator);
    memcpy(&brick->flow, options, sizeof(FlowOptions));
    *handle = (intptr_t)brick;
}

/* The picture's grey levels (the mean of a pixel's colour bytes), row after row. */
static float *to_grey(const Image *image)
{
    int width = image->Width > 0 ? image->Width : 1;
    int bpp = image->Stride / width;
    bpp = bpp < 1 ? 1 : bpp > 4 ? 4 : bpp;
    int colours = bpp < 3 ? bpp : 3;
    float *grey = malloc(sizeof(float) * image->Width * image->Height);
    for (int y = 0; y < image->Height; y++) {
        const uint8_t *row = image->Data + (long)y * image->Stride;
        for (int x = 0; x < image->Width; x++) {
            int sum = 0;
            for (int c = 0; c < colours; c++)
                sum += row[x * bpp + c];
            grey[y * image->Width + x] = sum / (float)colours;
        }
    }
    return grey;
}

/* Cuts the rectangle of the given size, centred on the given pixel and turned by the given angle, out of the picture
   as a grey picture of its own (its rows along the rectangle's width), sampling the nearest pixels. */
static void extract_rect(const RectExtractorInput *in, RectExtractorOutput *out)
{
    float *grey = to_grey(&in->Frame);
    int width = in->Width > 1 ? in->Width : 1, height = in->Height > 1 ? in->Height : 1;
    Image *frame = calloc(1, sizeof(Image));
    frame->Data = calloc((size_t)width * height, 1);
    frame->Width = frame->Stride = width;
    frame->Height = height;
    frame->Time = in->Frame.Time;
    double angle = in->AngleDegrees * M_PI / 180.0, c = cos(angle), s = sin(angle);
    for (int y = 0; y < height; y++)
        for (int x = 0; x < width; x++) {
            double u = x - width / 2.0, v = y - height / 2.0;
            int sx = (int)lround(in->CenterX + u * c - v * s), sy = (int)lround(in->CenterY + u * s + v * c);
            if (sx >= 0 && sy >= 0 && sx < in->Frame.Width && sy < in->Frame.Height)
                frame->Data[y * width + x] = (uint8_t)grey[sy * in->Frame.Width + sx];
        }
    free(grey);
    out->Frame = frame;
}

#define WINDOW 3
#define SEARCH_RADIUS 5
#define STEP 2

static int clamp(int value, int size) { return value < 0 ? 0 : value >= size ? size - 1 : value; }

/* How much the block around (x, y) of the current picture differs from the previous picture's shifted by (dx, dy). */
static float block_difference(const Brick *b, const float *current, int x, int y, int dx, int dy)
{
    float sum = 0;
    for (int wy = -WINDOW; wy <= WINDOW; wy++) {
        int cy = clamp(y + wy, b->height), py = clamp(y + wy + dy, b->height);
        for (int wx = -WINDOW; wx <= WINDOW; wx++) {
            int cx = clamp(x + wx, b->width), px = clamp(x + wx + dx, b->width);
            sum += fabsf(current[cy * b->width + cx] - b->previous[py * b->width + px]);
        }
    }
    return sum;
}

/* The dense flow between the last two pictures: each pixel's motion is the shift, within SEARCH_RADIUS pixels, that
   best matches the 7x7 block around it; where the block changed less than the noise level (from the sensitivity), or
   no shift matches clearly better than none, or the motion is under the options' threshold, there is none. Computed
   on every second pixel of every second row. */
static void compute_flow(Brick *b, const float *current)
{
    Size2 *cells = calloc((size_t)b->width * b->height, sizeof(Size2));
    float sensitivity = b->flow.Sensitivity < 0 ? 0 : b->flow.Sensitivity > 1 ? 1 : b->flow.Sensitivity;
    float noise = 2.0f + (1.0f - sensitivity) * 10.0f;
    int area = (2 * WINDOW + 1) * (2 * WINDOW + 1);
    for (int y = 0; y < b->height; y += STEP)
        for (int x = 0; x < b->width; x += STEP) {
            float still = block_difference(b, current, x, y, 0, 0);
            if (still / area < noise)
                continue;
            float best = still;
            int bestX = 0, bestY = 0;
            for (int dy = -SEARCH_RADIUS; dy <= SEARCH_RADIUS; dy++)
                for (int dx = -SEARCH_RADIUS; dx <= SEARCH_RADIUS; dx++) {
                    float difference = block_difference(b, current, x, y, dx, dy);
                    if (difference < best) {
                        best = difference;
                        bestX = dx;
                        bestY = dy;
                    }
                }
            if (best > still * 0.8f || sqrt(bestX * bestX + bestY * bestY) < b->flow.Threshold)
                continue;
            for (int fy = y; fy < y + STEP && fy < b->height; fy++)
                for (int fx = x; fx < x + STEP && fx < b->width; fx++) {
                    cells[fy * b->width + fx].Width = (float)-bestX;
                    cells[fy * b->width + fx].Height = (float)-bestY;
                }
        }
    free(b->grid.Cells);
    b->grid.Cells = cells;
    b->grid.Columns = b->width;
    b->grid.Rows = b->height;
}

/* The flow across a line: at each of the requested points along it, the mean flow of the 3x3 pixels there projected
   on the line's normal (positive to the left of the line's direction). */
static void line_flow(const LineInput *in, LineOutput *out)
{
    int count = in->Count > 0 ? in->Count : 0;
    float *values = calloc(count ? count : 1, sizeof(float));
    const VectorGrid *grid = in->Flow.Grid;
    out->Data = values;
    out->Length = count;
    if (grid == NULL || grid->Cells == NULL)
        return;
    double x1 = in->Point1.X * grid->Columns, y1 = in->Point1.Y * grid->Rows;
    double x2 = in->Point2.X * grid->Columns, y2 = in->Point2.Y * grid->Rows;
    double length = sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
    if (length == 0)
        return;
    double ux = (x2 - x1) / length, uy = (y2 - y1) / length;
    for (int i = 0; i < count; i++) {
        double t = count == 1 ? 0.5 : i / (double)(count - 1);
        int cx = (int)(x1 + (x2 - x1) * t), cy = (int)(y1 + (y2 - y1) * t), n = 0;
        double sumX = 0, sumY = 0;
        for (int y = cy - 1; y <= cy + 1; y++)
            for (int x = cx - 1; x <= cx + 1; x++) {
                if (x < 0 || y < 0 || x >= grid->Columns || y >= grid->Rows)
                    continue;
                sumX += grid->Cells[y * grid->Columns + x].Width;
                sumY += grid->Cells[y * grid->Columns + x].Height;
                n++;
            }
        if (n > 0)
            values[i] = (float)((ux * sumY - uy * sumX) / n);
    }
}

void Process(intptr_t self, const void *input, void *result)
{
    Brick *brick = (Brick *)self;
    switch (brick->kind) {
    case HogClassifier: {
        ClassificationOutput out = { 0 };
        out.Count = 0; /* no trained model: no person found */
        memcpy(result, &out, sizeof out);
        break;
    }
    case RectExtractor: {
        RectExtractorInput in;
        RectExtractorOutput out = { 0 };
        memcpy(&in, input, sizeof in);
        extract_rect(&in, &out);
        memcpy(result, &out, sizeof out);
        break;
    }
    case LineProcessor: {
        LineInput in;
        LineOutput out = { 0 };
        memcpy(&in, input, sizeof in);
        line_flow(&in, &out);
        memcpy(result, &out, sizeof out);
        break;
    }
    default:
        break;
    }
}

void DisposeResult(intptr_t self, const void *result)
{
    Brick *brick = (Brick *)self;
    if (brick->kind == RectExtractor) {
        RectExtractorOutput out;
        memcpy(&out, result, sizeof out);
        if (out.Frame != NULL) {
            free(out.Frame->Data);
            free(out.Frame);
        }
    } else if (brick->kind == LineProcessor) {
        LineOutput out;
        memcpy(&out, result, sizeof out);
        free(out.Data);
    } else if (brick->kind == HogClassifier) {
        ClassificationOutput out;
        memcpy(&out, result, sizeof out);
        free(out.Points);
    }
}

/* The flow calculator keeps the last picture; from the second picture of one size on, the flow is ready. */
int32_t Update(intptr_t self, const void *input)
{
    Brick *brick = (Brick *)self;
    FlowInput in;
    memcpy(&in, input, sizeof in);
    float *current = to_grey(&in.Frame);
    if (brick->previous == NULL || in.Frame.Width != brick->width || in.Frame.Height != brick->height) {
        free(brick->previous);
        brick->previous = current;
        brick->width = in.Frame.Width;
        brick->height = in.Frame.Height;
        return Preparing;
    }
    compute_flow(brick, current);
    free(brick->previous);
    brick->previous = current;
    return Ready;
}

void GetUpdateResult(intptr_t self, void *result)
{
    Brick *brick = (Brick *)self;
    FlowOutput out = { 0, &brick->grid };
    memcpy(result, &out, sizeof out);
}

void Dispose(intptr_t self)
{
    Brick *brick = (Brick *)self;
    if (brick == NULL)
        return;
    free(brick->previous);
    free(brick->grid.Cells);
    free(brick);
}
