/* Stands in for fed64.dll, the fisheye dewarping library (FeCpp in 020_FishEye, DewarpNative in 048_FishEye).
 * A context per view kind (VPInit virtual PTZ, WPInit wall PTZ, WWPInit wall panorama, QVInit quad view,
 * DPInit double panorama, CPInit circular panorama); Process maps each output pixel to the fisheye picture
 * (equidistant lens of 180 degrees; the circle's centre and radius relative to the picture's width and height, as
 * the settings editor's circle selector sets them) and copies the nearest
 * pixel; ConvertCartesianToPolar gives the view angles (degrees) of a point of a PTZ view (0..1 of the view).
 * The parameters come by field order: theta, phi (degrees), zoom (horizontal field of view = 150 degrees x zoom),
 * radius, centre x, centre y (relative), camera position (0 ceiling, 1 floor, 2 wall). Bytes a pixel: the stride
 * over the width (1 to 4). */
#include <math.h>
#include <stdlib.h>
#include <string.h>

typedef struct { double theta, phi, zoom, radius, cx, cy; int position; } Params;
typedef struct { unsigned char *data; int width, height, stride; } Image;
typedef struct { float radius, angle; } Polar;
enum { VP, WP, WWP, QV, DP, CP };
typedef struct { int kind; Params p; } Context;

static const double Rad = M_PI / 180.0;

static void init(void **handle, int kind)
{
    Context *c = calloc(1, sizeof(Context));
    c->kind = kind;
    *handle = c;
}

void VPInit(void **h) { init(h, VP); }
void WPInit(void **h) { init(h, WP); }
void WWPInit(void **h) { init(h, WWP); }
void QVInit(void **h) { init(h, QV); }
void DPInit(void **h) { init(h, DP); }
void CPInit(void **h) { init(h, CP); }

void SetDewarpParams(void **h, Params *p)
{
    if (*h) ((Context *)*h)->p = *p;
}

void Dispose(void **h)
{
    free(*h);
    *h = NULL;
}

static double zoomOf(const Params *p) { return p->zoom > 0 ? p->zoom : 0.4; }

/* The ray of a view looking at (theta from the lens axis, phi around it), at u, v in -1..1 of the view. */
static void viewRay(double theta, double phi, double hfov, double aspect, double u, double v, double r[3])
{
    double t = theta * Rad, f = phi * Rad, k = tan(hfov * Rad / 2);
    double d[3] = { sin(t) * cos(f), sin(t) * sin(f), cos(t) };
    double right[3] = { -sin(f), cos(f), 0 };
    double up[3] = { d[1] * right[2] - d[2] * right[1], d[2] * right[0] - d[0] * right[2], d[0] * right[1] - d[1] * right[0] };
    double n;
    int i;
    for (i = 0; i < 3; i++) r[i] = d[i] + u * k * right[i] + v * k / aspect * up[i];
    n = sqrt(r[0] * r[0] + r[1] * r[1] + r[2] * r[2]);
    for (i = 0; i < 3; i++) r[i] /= n;
}

/* A wall camera's ray at longitude and latitude (degrees), in the lens's frame (axis z). */
static void wallRay(double lon, double lat, double r[3])
{
    r[0] = sin(lon * Rad) * cos(lat * Rad);
    r[1] = sin(lat * Rad);
    r[2] = cos(lon * Rad) * cos(lat * Rad);
}

/* Where a ray (lens frame) falls in the fisheye picture; 0 when outside the lens's half sphere. */
static int project(const Params *p, const Image *in, const double r[3], double *x, double *y)
{
    double a = acos(r[2] > 1 ? 1 : r[2] < -1 ? -1 : r[2]);
    double rho, az = atan2(r[1], r[0]);
    if (a > M_PI / 2) return 0;
    rho = p->radius * a / (M_PI / 2);
    *x = (p->cx + rho * cos(az)) * in->width;
    *y = (p->cy + rho * sin(az)) * in->height;
    return 1;
}

/* The ray of an output point (u, v in 0..1 of the whole output) for the context's view. */
static void rayOf(const Context *c, double aspect, double u, double v, double r[3])
{
    const Params *p = &c->p;
    double hfov = 150.0 * zoomOf(p), az, a;
    switch (c->kind) {
    case VP:
        viewRay(p->theta, p->phi, hfov, aspect, 2 * u - 1, 2 * v - 1, r);
        break;
    case WP: {
        double k = tan(hfov * Rad / 2), d[3], right[3], up[3], n;
        int i;
        wallRay(p->phi, p->theta, d);
        right[0] = cos(p->phi * Rad); right[1] = 0; right[2] = -sin(p->phi * Rad);
        up[0] = d[1] * right[2] - d[2] * right[1]; up[1] = d[2] * right[0] - d[0] * right[2]; up[2] = d[0] * right[1] - d[1] * right[0];
        for (i = 0; i < 3; i++) r[i] = d[i] + (2 * u - 1) * k * right[i] - (2 * v - 1) * k / aspect * up[i];
        n = sqrt(r[0] * r[0] + r[1] * r[1] + r[2] * r[2]);
        for (i = 0; i < 3; i++) r[i] /= n;
        break;
    }
    case WWP:
        wallRay(180 * u - 90, p->theta + 90 * (v - 0.5), r);
        break;
    case QV: {
        int q = (u >= 0.5) + 2 * (v >= 0.5);
        double theta = p->theta != 0 ? p->theta : 45;
        viewRay(theta, p->phi + 90 * q, hfov, aspect, 4 * fmod(u, 0.5) - 1, 4 * fmod(v, 0.5) - 1, r);
        break;
    }
    case DP:
        /* Two half panoramas, one over the other: azimuth across, from the circle's rim (top) to its centre. */
        az = (p->phi + 180 * u + (v >= 0.5 ? 180 : 0)) * Rad;
        a = (1 - 2 * fmod(v, 0.5)) * M_PI / 2;
        r[0] = sin(a) * cos(az); r[1] = sin(a) * sin(az); r[2] = cos(a);
        break;
    default: /* CP: the whole circle as one panorama */
        az = (p->phi + 360 * u) * Rad;
        a = (1 - v) * M_PI / 2;
        r[0] = sin(a) * cos(az); r[1] = sin(a) * sin(az); r[2] = cos(a);
        break;
    }
}

void Process(void **h, Image *in, Image *out, Params *p)
{
    Context *c = *h;
    int bin, bout, x, y, b;
    double r[3], sx, sy, aspect;
    if (!c || !in->data || !out->data || in->width <= 0 || out->width <= 0) return;
    c->p = *p;
    bin = in->stride / in->width; bout = out->stride / out->width;
    bin = bin < 1 ? 1 : bin > 4 ? 4 : bin; bout = bout < 1 ? 1 : bout > 4 ? 4 : bout;
    aspect = (double)out->width / out->height;
    for (y = 0; y < out->height; y++) {
        unsigned char *o = out->data + (size_t)y * out->stride;
        for (x = 0; x < out->width; x++, o += bout) {
            rayOf(c, aspect, (x + 0.5) / out->width, (y + 0.5) / out->height, r);
            if (project(&c->p, in, r, &sx, &sy) && sx >= 0 && sy >= 0 && sx < in->width && sy < in->height) {
                unsigned char *i = in->data + (size_t)(int)sy * in->stride + (size_t)(int)sx * bin;
                for (b = 0; b < bout; b++) o[b] = i[b < bin ? b : bin - 1];
            } else
                memset(o, 0, bout);
        }
    }
}

Polar ConvertCartesianToPolar(void **h, float x, float y)
{
    Context *c = *h;
    Polar result = { 0, 0 };
    double r[3];
    if (!c) return result;
    rayOf(c, 4.0 / 3.0, x, y, r);
    if (c->kind == WP || c->kind == WWP) {
        result.radius = (float)(asin(r[1]) / Rad);
        result.angle = (float)(atan2(r[0], r[2]) / Rad);
    } else {
        result.radius = (float)(acos(r[2]) / Rad);
        result.angle = (float)(atan2(r[1], r[0]) / Rad);
    }
    return result;
}
