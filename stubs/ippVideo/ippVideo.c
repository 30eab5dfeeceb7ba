/* Shared part of the stand-ins for the IPP video decoding libraries (ippMpeg4Decoder, ippH264Decoder): see
   ippVideo.h. */
#include <stdlib.h>
#include <string.h>
#include <libswscale/swscale.h>
#include "ippVideo.h"

/* The next n bits (n <= 32), most significant first; zeros past the end. */
unsigned ipp_bits(ipp_bits_t *b, int n) {
    unsigned value = 0;
    while (n-- > 0) {
        long byte = b->pos >> 3;
        int bit = byte < b->size ? (b->data[byte] >> (7 - (b->pos & 7))) & 1 : 0;
        value = (value << 1) | bit;
        b->pos++;
    }
    return value;
}

/* An unsigned Exp-Golomb code. */
unsigned ipp_bits_ue(ipp_bits_t *b) {
    int zeros = 0;
    while (ipp_bits(b, 1) == 0 && zeros < 31 && (b->pos >> 3) < b->size) zeros++;
    return ((1u << zeros) - 1) + ipp_bits(b, zeros);
}

/* The decoder with the stream's headers as its extradata, putting out width x height pictures. */
ipp_video_t *ipp_video_open(enum AVCodecID id, const uint8_t *config, int size, int width, int height) {
    const AVCodec *codec = avcodec_find_decoder(id);
    ipp_video_t *v;
    if (!codec || width <= 0 || height <= 0) return NULL;
    v = calloc(1, sizeof(ipp_video_t));
    if (!v) return NULL;
    v->width = width;
    v->height = height;
    v->ctx = avcodec_alloc_context3(codec);
    v->packet = av_packet_alloc();
    v->frame = av_frame_alloc();
    v->out = malloc((size_t)width * height * 4);
    if (!v->ctx || !v->packet || !v->frame || !v->out) { ipp_video_close(v); return NULL; }
    if (config && size > 0) {
        v->ctx->extradata = av_mallocz(size + AV_INPUT_BUFFER_PADDING_SIZE);
        if (!v->ctx->extradata) { ipp_video_close(v); return NULL; }
        memcpy(v->ctx->extradata, config, size);
        v->ctx->extradata_size = size;
    }
    if (avcodec_open2(v->ctx, codec, NULL) < 0) { ipp_video_close(v); return NULL; }
    return v;
}

/* Decodes one packet: 0 if the decoder took it, with the last picture it gave (NULL if none yet) as BGRA. */
int ipp_video_decode(ipp_video_t *v, const uint8_t *data, int size, uint8_t **picture, unsigned *length) {
    int got = 0;
    *picture = NULL;
    *length = 0;
    v->packet->data = (uint8_t *)data;
    v->packet->size = size;
    if (avcodec_send_packet(v->ctx, v->packet) < 0) return -1;
    while (avcodec_receive_frame(v->ctx, v->frame) == 0) {
        uint8_t *planes[4] = { v->out, NULL, NULL, NULL };
        int strides[4] = { v->width * 4, 0, 0, 0 };
        v->sws = sws_getCachedContext(v->sws, v->frame->width, v->frame->height, v->frame->format, v->width, v->height,
                                      AV_PIX_FMT_BGRA, SWS_BILINEAR, NULL, NULL, NULL);
        if (v->sws && sws_scale(v->sws, (const uint8_t *const *)v->frame->data, v->frame->linesize, 0,
                                v->frame->height, planes, strides) > 0)
            got = 1;
        av_frame_unref(v->frame);
    }
    if (got) {
        *picture = v->out;
        *length = (unsigned)v->width * v->height * 4;
    }
    return 0;
}

void ipp_video_close(ipp_video_t *v) {
    if (!v) return;
    avcodec_free_context(&v->ctx);
    av_packet_free(&v->packet);
    av_frame_free(&v->frame);
    sws_freeContext(v->sws);
    free(v->out);
    free(v);
}
