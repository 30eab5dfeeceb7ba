/* Stand-in for the vendor's JPEG decoding library (jpeglib.dll) that JpegNativeDecoder calls: j_create, j_header,
   j_output and j_free over one decompression state the caller owns, handing on to Debian's libjpeg (libjpeg62-turbo).
   j_header reads the frame's size and colour space; j_output decodes the frame into the caller's buffer as planar
   YUV 4:2:0 (a Y plane, then U and V planes of half width and half height, each chroma sample the mean of its 2x2
   block). A grayscale frame has no room for chroma in the buffer its caller sizes, so j_output refuses it.
   ConvertFrame (the library's picture conversion) converts and scales planes between libav pixel formats through
   Debian's libswscale. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <setjmp.h>
#include <jpeglib.h>
#include <libswscale/swscale.h>

enum { JcsUnknown, JcsGrayscale, JcsRgb, JcsYuvh2V2, JcsYuvh2V1, JcsIyuv };

/* The caller's structure, field for field (JpegNativeDecoder.JpegDecompressState). */
typedef struct {
    int struct_info_version;
    unsigned char *input;
    int input_size;
    unsigned char *output;
    int width;
    int height;
    int input_color_space;
    int output_color_space;
    double scale;
    signed char dct_method;
    signed char dither_mode;
    int strip_height;
    int marker_count;
    unsigned char reserved_bit_fields;
    int *quant_table;
    void *extra;
} JpegDecompressState;

typedef struct {
    struct jpeg_decompress_struct info;
    struct jpeg_error_mgr error;
    jmp_buf on_error;
    int has_header;
} decoder_t;

static void on_error_exit(j_common_ptr info) {
    decoder_t *decoder = (decoder_t *)info;
    longjmp(decoder->on_error, 1);
}

int j_create(JpegDecompressState *state) {
    decoder_t *decoder = calloc(1, sizeof(decoder_t));
    if (!decoder) return -1;
    decoder->info.err = jpeg_std_error(&decoder->error);
    decoder->error.error_exit = on_error_exit;
    if (setjmp(decoder->on_error)) { free(decoder); return -1; }
    jpeg_create_decompress(&decoder->info);
    state->extra = decoder;
    return 0;
}

int j_free(JpegDecompressState *state) {
    decoder_t *decoder = state->extra;
    if (!decoder) return -1;
    jpeg_destroy_decompress(&decoder->info);
    free(decoder);
    state->extra = NULL;
    return 0;
}

int j_header(JpegDecompressState *state) {
    decoder_t *decoder = state->extra;
    if (!decoder || !state->input || state->input_size <= 0) return -1;
    if (setjmp(decoder->on_error)) { jpeg_abort_decompress(&decoder->info); decoder->has_header = 0; return -1; }
    if (decoder->has_header) jpeg_abort_decompress(&decoder->info);
    jpeg_mem_src(&decoder->info, state->input, (unsigned long)state->input_size);
    jpeg_read_header(&decoder->info, TRUE);
    decoder->has_header = 1;
    state->width = (int)decoder->info.image_width;
    state->height = (int)decoder->info.image_height;
    switch (decoder->info.jpeg_color_space) {
    case JCS_GRAYSCALE: state->input_color_space = JcsGrayscale; break;
    case JCS_RGB: state->input_color_space = JcsRgb; break;
    case JCS_YCbCr:
        if (decoder->info.comp_info[0].h_samp_factor == 2 && decoder->info.comp_info[0].v_samp_factor == 2)
            state->input_color_space = JcsYuvh2V2;
        else if (decoder->info.comp_info[0].h_samp_factor == 2 && decoder->info.comp_info[0].v_samp_factor == 1)
            state->input_color_space = JcsYuvh2V1;
        else
            state->input_color_space = JcsRgb;
        break;
    default: state->input_color_space = JcsUnknown; break;
    }
    return 0;
}

int j_output(JpegDecompressState *state) {
    decoder_t *decoder = state->extra;
    JSAMPROW row = NULL;
    unsigned int *sums = NULL;
    int width, height, chroma_width, chroma_height, y, x;
    unsigned char *planes_y, *planes_u, *planes_v;
    if (!decoder || !decoder->has_header || !state->output) return -1;
    if (state->output_color_space != JcsYuvh2V2 || state->input_color_space == JcsGrayscale) return -1;
    width = state->width;
    height = state->height;
    /* The caller's buffer holds width * height * 3 / 2 bytes: a frame under 2x2 leaves no room for its chroma. */
    if (width < 2 || height < 2) return -1;
    chroma_width = width / 2;
    chroma_height = height / 2;
    if (setjmp(decoder->on_error)) {
        free(row); free(sums);
        jpeg_abort_decompress(&decoder->info);
        decoder->has_header = 0;
        return -1;
    }
    decoder->info.out_color_space = JCS_YCbCr;
    jpeg_start_decompress(&decoder->info);
    row = malloc((size_t)width * 3);
    sums = calloc((size_t)chroma_width * chroma_height * 2, sizeof(unsigned int));
    if (!row || !sums) { free(row); free(sums); jpeg_abort_decompress(&decoder->info); decoder->has_header = 0; return -1; }
    planes_y = state->output;
    planes_u = planes_y + (size_t)width * height;
    planes_v = planes_u + (size_t)chroma_width * chroma_height;
    for (y = 0; y < height; y++) {
        int cy = y / 2 < chroma_height ? y / 2 : chroma_height - 1;
        jpeg_read_scanlines(&decoder->info, &row, 1);
        for (x = 0; x < width; x++) {
            int cx = x / 2 < chroma_width ? x / 2 : chroma_width - 1;
            planes_y[(size_t)y * width + x] = row[3 * x];
            sums[2 * ((size_t)cy * chroma_width + cx)] += row[3 * x + 1];
            sums[2 * ((size_t)cy * chroma_width + cx) + 1] += row[3 * x + 2];
        }
    }
    for (y = 0; y < chroma_height; y++)
        for (x = 0; x < chroma_width; x++) {
            /* The pixels that fell into this chroma sample: 2x2, more at an odd last row or column. */
            int across = (x == chroma_width - 1 ? width - 2 * x : 2), down = (y == chroma_height - 1 ? height - 2 * y : 2);
            size_t i = (size_t)y * chroma_width + x;
            planes_u[i] = (unsigned char)((sums[2 * i] + across * down / 2) / (across * down));
            planes_v[i] = (unsigned char)((sums[2 * i + 1] + across * down / 2) / (across * down));
        }
    jpeg_finish_decompress(&decoder->info);
    decoder->has_header = 0;
    free(row);
    free(sums);
    return 0;
}

int ConvertFrame(const uint8_t *const *planes, const int *strides, int format, int width, int height,
                 uint8_t *const *out_planes, const int *out_strides, int out_format, int out_width, int out_height)
{
    struct SwsContext *sws = sws_getContext(width, height, format, out_width, out_height, out_format, SWS_BILINEAR,
                                            NULL, NULL, NULL);
    if (!sws)
        return -1;
    sws_scale(sws, planes, strides, 0, height, out_planes, out_strides);
    sws_freeContext(sws);
    return 0;
}
