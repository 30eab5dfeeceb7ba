/* Stand-in for the IPP H.264 video decoding library (ippH264Decoder) that IppH264Native calls (as
   AlternativeH264IppDecoder uses it), handing on to Debian's libavcodec and libswscale (ippVideo.c).
   InitilizeH264DecoderEx takes the stream's parameter sets (Annex B), reads the picture size from the SPS and sets
   up one decoder, which each of its four handles then names; it returns 0, or -1 without an SPS or a decoder (the
   deinterlacing method is not applied: pictures come out as decoded). DecodeFrame decodes one access unit and
   returns 0 if the decoder took it, handing back the picture it gave, if any (NULL and 0 if none yet), as 32-bit
   BGRA at that size; the picture belongs to the decoder until its next call or FreeH264Decoder, which frees it and
   zeroes the handles. */
#include <stddef.h>
#include "../ippVideo/ippVideo.h"

static int se(ipp_bits_t *b) {
    unsigned k = ipp_bits_ue(b);
    return (k & 1) ? (int)((k + 1) / 2) : -(int)(k / 2);
}

/* The cropped picture size the first SPS in the parameter sets gives; 0 if there is none. */
static int sps_size(const uint8_t *data, unsigned size, int *width, int *height) {
    uint8_t rbsp[512];
    unsigned i, n = 0, zeros = 0;
    ipp_bits_t b;
    unsigned profile, chroma = 1, frame_mbs_only, map_units, j, count;
    for (i = 0; i + 3 < size; i++)
        if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1 && (data[i + 3] & 0x1F) == 7) break;
    if (i + 3 >= size) return 0;
    for (i += 4; i < size && n < sizeof rbsp; i++) {        /* the RBSP: emulation prevention bytes taken out */
        if (zeros >= 2 && data[i] == 3) { zeros = 0; continue; }
        if (zeros >= 2 && data[i] == 1) break;
        zeros = data[i] == 0 ? zeros + 1 : 0;
        rbsp[n++] = data[i];
    }
    b.data = rbsp;
    b.size = (int)n;
    b.pos = 0;
    profile = ipp_bits(&b, 8);
    ipp_bits(&b, 16);                                        /* constraint flags, level */
    ipp_bits_ue(&b);                                         /* seq_parameter_set_id */
    if (profile == 100 || profile == 110 || profile == 122 || profile == 244 || profile == 44 || profile == 83 ||
        profile == 86 || profile == 118 || profile == 128 || profile == 138 || profile == 139 || profile == 134 ||
        profile == 135) {
        chroma = ipp_bits_ue(&b);
        if (chroma == 3) ipp_bits(&b, 1);
        ipp_bits_ue(&b);
        ipp_bits_ue(&b);
        ipp_bits(&b, 1);
        if (ipp_bits(&b, 1))                                 /* seq_scaling_matrix_present_flag */
            for (j = 0; j < (chroma != 3 ? 8u : 12u); j++)
                if (ipp_bits(&b, 1)) {
                    int last = 8, next = 8, k;
                    for (k = 0; k < (j < 6 ? 16 : 64); k++) {
                        if (next != 0) next = (last + se(&b) + 256) % 256;
                        if (next != 0) last = next;
                    }
                }
    }
    ipp_bits_ue(&b);                                         /* log2_max_frame_num_minus4 */
    switch (ipp_bits_ue(&b)) {                               /* pic_order_cnt_type */
    case 0: ipp_bits_ue(&b); break;
    case 1:
        ipp_bits(&b, 1);
        se(&b);
        se(&b);
        for (count = ipp_bits_ue(&b), j = 0; j < count && j < 256; j++) se(&b);
        break;
    }
    ipp_bits_ue(&b);                                         /* max_num_ref_frames */
    ipp_bits(&b, 1);
    *width = (int)(ipp_bits_ue(&b) + 1) * 16;
    map_units = ipp_bits_ue(&b) + 1;
    frame_mbs_only = ipp_bits(&b, 1);
    *height = (int)((2 - frame_mbs_only) * map_units * 16);
    if (!frame_mbs_only) ipp_bits(&b, 1);
    ipp_bits(&b, 1);
    if (ipp_bits(&b, 1)) {                                   /* frame_cropping_flag */
        int unit_x = (chroma == 1 || chroma == 2) ? 2 : 1, unit_y = (chroma == 1 ? 2 : 1) * (2 - (int)frame_mbs_only);
        int left = (int)ipp_bits_ue(&b), right = (int)ipp_bits_ue(&b);
        int top = (int)ipp_bits_ue(&b), bottom = (int)ipp_bits_ue(&b);
        *width -= (left + right) * unit_x;
        *height -= (top + bottom) * unit_y;
    }
    return *width > 0 && *height > 0;
}

int InitilizeH264DecoderEx(const uint8_t *data, unsigned size, void **h1, void **h2, void **h3, void **h4,
                           int deinterlacing) {
    int width, height;
    ipp_video_t *v;
    if (!data || !sps_size(data, size, &width, &height)) return -1;
    v = ipp_video_open(AV_CODEC_ID_H264, data, (int)size, width, height);
    if (!v) return -1;
    *h1 = *h2 = *h3 = *h4 = v;
    return 0;
}

void FreeH264Decoder(void **h1, void **h2, void **h3, void **h4) {
    ipp_video_close(*h1);
    *h1 = *h2 = *h3 = *h4 = NULL;
}

int DecodeFrame(const uint8_t *data, unsigned size, void **h1, void **h2, void **h3, void **h4, uint8_t **picture,
                unsigned *length) {
    if (!*h1 || !data) return -1;
    return ipp_video_decode(*h1, data, (int)size, picture, length);
}

int GetFrameWidth(void **handle) { return *handle ? ((ipp_video_t *)*handle)->width : 0; }

int GetFrameHeight(void **handle) { return *handle ? ((ipp_video_t *)*handle)->height : 0; }
