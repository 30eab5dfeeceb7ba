/* Stands in for the 3DiVi face SDK's native bridge (ThreeDiVi.Invoke.dll) that 080's engine calls: a capturer finds no
   faces of its own (a picture with any contrast is one face, the whole picture), a face's index is its grey levels over
   16x16 cells (normalized), and two indexes compare by their correlation taken to 0..1. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define CELLS 256

#pragma pack(push, 1)
typedef struct { int32_t x, y, width, height; } box_t;
typedef struct { box_t bounds; void *index; float score; } face_t;
#pragma pack(pop)

typedef struct { face_t face; } capturer_t;
typedef struct { float cells[CELLS]; } index_t;
typedef void *(*allocator_t)(int size);

uint32_t threedivi_init_service(const char *dll_path, const char *config_path) { return 0; }

void threedivi_remove_service(void) {}

uint32_t threedivi_create_capturer(const char *config_file, void **capturer)
{
    *capturer = calloc(1, sizeof(capturer_t));
    return *capturer ? 0 : 1;
}

void threedivi_remove_capturer(void *capturer) { free(capturer); }

/* The picture: rows of width * 3 bytes (B, G, R). */
uint32_t threedivi_analyse(void *capturer, const uint8_t *data, int width, int height, face_t **result, int *count, int still)
{
    capturer_t *c = capturer;
    float sums[CELLS] = {0};
    int counts[CELLS] = {0};
    if (width <= 0 || height <= 0)
        return 2;
    for (int y = 0; y < height; y++)
        for (int x = 0; x < width; x++) {
            const uint8_t *p = data + ((size_t)y * width + x) * 3;
            int cell = y * 16 / height * 16 + x * 16 / width;
            sums[cell] += (p[0] + p[1] + p[2]) / 3.0f;
            counts[cell]++;
        }
    float mean = 0, deviation = 0;
    for (int i = 0; i < CELLS; i++) {
        sums[i] = counts[i] ? sums[i] / counts[i] : 0;
        mean += sums[i] / CELLS;
    }
    for (int i = 0; i < CELLS; i++)
        deviation += (sums[i] - mean) * (sums[i] - mean) / CELLS;
    deviation = sqrtf(deviation);
    *result = &c->face;
    *count = 0;
    if (deviation < 1)
        return 0;
    index_t *index = malloc(sizeof(index_t));
    for (int i = 0; i < CELLS; i++)
        index->cells[i] = (sums[i] - mean) / deviation;
    c->face.bounds.x = 0;
    c->face.bounds.y = 0;
    c->face.bounds.width = width;
    c->face.bounds.height = height;
    c->face.index = index;
    c->face.score = 1;
    *count = 1;
    return 0;
}

void threedivi_remove_index(void *index) { free(index); }

uint32_t threedivi_load_index(const void *data, int size, void **index)
{
    if (size != sizeof(index_t))
        return 3;
    *index = malloc(sizeof(index_t));
    memcpy(*index, data, sizeof(index_t));
    return 0;
}

uint32_t threedivi_save_index(void *index, allocator_t allocate)
{
    void *buffer = allocate(sizeof(index_t));
    memcpy(buffer, index, sizeof(index_t));
    return 0;
}

uint32_t threedivi_compare_indexes(void *first, void *second, double *score)
{
    const index_t *a = first, *b = second;
    double sum = 0;
    for (int i = 0; i < CELLS; i++)
        sum += a->cells[i] * b->cells[i];
    *score = (sum / CELLS + 1) / 2;
    return 0;
}
