/* Stand-in for the IPP MPEG-4 part 2 video decoding library (ippMpeg4Decoder) that Mpeg4DecoderInterop calls (as
   Mpeg4IppDecoder uses it), handing on to Debian's libavcodec and libswscale (ippVideo.c). InitilizeMpeg4Decoder
   takes the stream's headers (VOS/VO/VOL), reads the picture size from the VOL and sets up one decoder, which every
   one of its six handles then names (the callers ask the size and bytes per pixel through different ones); it
   returns 0, or -1 without a rectangular VOL or a decoder. DecodeFrame decodes one VOP and hands back the picture as
   32-bit BGRA (Format32bppArgb) at that size, 0 with a picture, -1 without; the field mode and the optional outputs
   (time stamp, frame type flags) are not used by the built callers and are left alone. The picture belongs to the
   decoder until its next call or FreeMpeg4Decoder, which frees it and zeroes the handles. */
#include <stddef.h>
#include "../ippVideo/ippVideo.h"

/* The width and height of the first rectangular video object layer in the headers; 0 if there is none. */
static int vol_size(const uint8_t *data, unsigned size, int *width, int *height) {
    unsigned i;
    for (i = 0; i + 4 < size; i++) {
        ipp_bits_t b;
        unsigned verid = 1, shape, resolution, bits;
        if (data[i] != 0 || data[i + 1] != 0 || data[i + 2] != 1 || (data[i + 3] & 0xF0) != 0x20) continue;
        b.data = data + i + 4;
        b.size = (int)(size - i - 4);
        b.pos = 0;
        ipp_bits(&b, 9);                                  /* random_accessible_vol, video_object_type_indication */
        if (ipp_bits(&b, 1)) { verid = ipp_bits(&b, 4); ipp_bits(&b, 3); }
        if (ipp_bits(&b, 4) == 15) ipp_bits(&b, 16);      /* aspect_ratio_info, extended PAR */
        if (ipp_bits(&b, 1)) {                            /* vol_control_parameters */
            ipp_bits(&b, 3);                              /* chroma_format, low_delay */
            if (ipp_bits(&b, 1)) { ipp_bits(&b, 25); ipp_bits(&b, 25); ipp_bits(&b, 25); ipp_bits(&b, 4); }
        }
        shape = ipp_bits(&b, 2);
        if (shape == 3 && verid != 1) ipp_bits(&b, 4);
        ipp_bits(&b, 1);
        resolution = ipp_bits(&b, 16);
        ipp_bits(&b, 1);
        if (ipp_bits(&b, 1)) {                            /* fixed_vop_rate */
            for (bits = 1; bits < 16 && (1u << bits) < resolution; bits++) ;
            ipp_bits(&b, bits);
        }
        if (shape != 0) return 0;
        ipp_bits(&b, 1);
        *width = (int)ipp_bits(&b, 13);
        ipp_bits(&b, 1);
        *height = (int)ipp_bits(&b, 13);
        return *width > 0 && *height > 0;
    }
    return 0;
}

int InitilizeMpeg4Decoder(const uint8_t *data, unsigned size, void **h1, void **h2, void **h3, void **h4, void **h5,
                          void **h6) {
    int width, height;
    ipp_video_t *v;
    if (!data || !vol_size(data, size, &width, &height)) return -1;
    v = ipp_video_open(AV_CODEC_ID_MPEG4, data, (int)size, width, height);
    if (!v) return -1;
    *h1 = *h2 = *h3 = *h4 = *h5 = *h6 = v;
    return 0;
}

void FreeMpeg4Decoder(void **h1, void **h2, void **h3, void **h4, void **h5, void **h6) {
    ipp_video_close(*h1);
    *h1 = *h2 = *h3 = *h4 = *h5 = *h6 = NULL;
}

int DecodeFrame(const uint8_t *data, unsigned size, void **h1, void **h2, void **h3, void **h4, void **h5,
                uint8_t **picture, unsigned *length, int mode, short *time_stamp, uint8_t *is_i_frame,
                uint8_t *is_next_i_frame, uint8_t *pic_struct) {
    if (!*h1 || !data || ipp_video_decode(*h1, data, (int)size, picture, length) != 0 || !*picture) return -1;
    return 0;
}

int GetFrameWidth(void **handle) { return *handle ? ((ipp_video_t *)*handle)->width : 0; }

int GetFrameHeight(void **handle) { return *handle ? ((ipp_video_t *)*handle)->height : 0; }

int GetRenderBytesPerPixel(void **handle) { return 4; }
