/* Stand-in for the IPP MPEG audio decoding library (ippMP3Decoder) that Mp3DecoderNative calls: one decoder a handle;
   decoder_getframe takes one whole MPEG audio frame (layer I, II or III, as its header says) and hands back its
   samples as interleaved 16-bit PCM with the frame's sample rate, channel count and bit rate, handing on to Debian's
   libavcodec. The output belongs to the handle and stays valid until its next call or finalize. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <libavcodec/avcodec.h>

typedef struct {
    AVCodecContext *ctx;
    enum AVCodecID codec_id;
    AVPacket *packet;
    AVFrame *frame;
    uint8_t *out;
    int capacity;
} mp3_decoder_t;

void *decoder_init(void) {
    mp3_decoder_t *d = calloc(1, sizeof(mp3_decoder_t));
    if (!d) return NULL;
    d->packet = av_packet_alloc();
    d->frame = av_frame_alloc();
    if (!d->packet || !d->frame) {
        av_packet_free(&d->packet);
        av_frame_free(&d->frame);
        free(d);
        return NULL;
    }
    return d;
}

/* The layer from the frame header's sync word and layer bits; none if the bytes start no MPEG audio frame. */
static enum AVCodecID codec_of(const uint8_t *input, int size) {
    if (size < 4 || input[0] != 0xFF || (input[1] & 0xE0) != 0xE0) return AV_CODEC_ID_NONE;
    switch ((input[1] >> 1) & 3) {
    case 3: return AV_CODEC_ID_MP1;
    case 2: return AV_CODEC_ID_MP2;
    case 1: return AV_CODEC_ID_MP3;
    default: return AV_CODEC_ID_NONE;
    }
}

static int open_for(mp3_decoder_t *d, enum AVCodecID id) {
    const AVCodec *codec;
    if (d->ctx && d->codec_id == id) return 0;
    avcodec_free_context(&d->ctx);
    codec = avcodec_find_decoder(id);
    if (!codec) return -1;
    d->ctx = avcodec_alloc_context3(codec);
    if (!d->ctx) return -1;
    d->ctx->request_sample_fmt = AV_SAMPLE_FMT_S16;
    if (avcodec_open2(d->ctx, codec, NULL) < 0) { avcodec_free_context(&d->ctx); return -1; }
    d->codec_id = id;
    return 0;
}

static int16_t to_s16(const AVFrame *frame, int channel, int index) {
    int channels = frame->ch_layout.nb_channels;
    float f;
    switch (frame->format) {
    case AV_SAMPLE_FMT_S16: return ((const int16_t *)frame->data[0])[index * channels + channel];
    case AV_SAMPLE_FMT_S16P: return ((const int16_t *)frame->data[channel])[index];
    case AV_SAMPLE_FMT_FLT: f = ((const float *)frame->data[0])[index * channels + channel]; break;
    case AV_SAMPLE_FMT_FLTP: f = ((const float *)frame->data[channel])[index]; break;
    default: return 0;
    }
    f *= 32768.0f;
    if (f > 32767.0f) f = 32767.0f;
    if (f < -32768.0f) f = -32768.0f;
    return (int16_t)(f < 0 ? f - 0.5f : f + 0.5f);
}

int decoder_getframe(void *handle, const uint8_t *input, int input_size, uint8_t **output, int *output_size,
                     int *frequency, int *channels, int *bitrate) {
    mp3_decoder_t *d = handle;
    int used = 0, ch, i;
    if (!d || !input) return -1;
    if (open_for(d, codec_of(input, input_size)) < 0) return -1;
    d->packet->data = (uint8_t *)input;
    d->packet->size = input_size;
    if (avcodec_send_packet(d->ctx, d->packet) < 0) return -1;
    while (avcodec_receive_frame(d->ctx, d->frame) == 0) {
        int count = d->frame->ch_layout.nb_channels;
        int size = d->frame->nb_samples * count * 2;
        if (used + size > d->capacity) {
            uint8_t *grown = realloc(d->out, used + size);
            if (!grown) { av_frame_unref(d->frame); return -1; }
            d->out = grown;
            d->capacity = used + size;
        }
        for (i = 0; i < d->frame->nb_samples; i++)
            for (ch = 0; ch < count; ch++)
                ((int16_t *)(d->out + used))[i * count + ch] = to_s16(d->frame, ch, i);
        used += size;
        *frequency = d->frame->sample_rate;
        *channels = count;
        av_frame_unref(d->frame);
    }
    if (used == 0) return -1;
    *bitrate = (int)d->ctx->bit_rate;
    *output = d->out;
    *output_size = used;
    return 0;
}

int decoder_finalize(void *handle) {
    mp3_decoder_t *d = handle;
    if (!d) return -1;
    avcodec_free_context(&d->ctx);
    av_packet_free(&d->packet);
    av_frame_free(&d->frame);
    free(d->out);
    free(d);
    return 0;
}
