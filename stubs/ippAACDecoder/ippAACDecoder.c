/* Stand-in for the IPP AAC library (ippAACDecoder) that AacCodecNative calls, on its decoding side: a decoder is
   opened for the stream's parameters (profile, sample rate, channels), reads the raw AAC access units of that stream
   and hands back interleaved 16-bit PCM, handing on to Debian's libavcodec; decoder_config_to_format reads a stream's
   AudioSpecificConfig (the two bytes an SDP's config field gives) into the parameters, and decoder_parse_rtp finds
   the first access unit of an RTP payload by its AU headers (RFC 3640). Its encoder side takes interleaved 16-bit
   PCM in blocks of the size encoder_init gives (1024 samples a channel) and hands back raw AAC LC access units (none
   while the encoder fills its delay). The output belongs to the handle and stays valid until its next call or
   finalize. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <libavcodec/avcodec.h>
#include <libavutil/log.h>

/* AACFormat, field for field. */
typedef struct { int profile, bitrate, bitspersample, samplerate, channels; } aac_format_t;
/* AACSDPFields, field for field. */
typedef struct { int sizeLength, indexLength, indexDeltaLength; } aac_sdp_t;

typedef struct {
    AVCodecContext *ctx;
    AVPacket *packet;
    AVFrame *frame;
    uint8_t *out;
    int capacity;
} aac_decoder_t;

static const int rates[13] = { 96000, 88200, 64000, 48000, 44100, 32000, 24000, 22050, 16000, 12000, 11025, 8000, 7350 };

static int rate_index(int rate) {
    int i;
    for (i = 0; i < 13; i++) if (rates[i] == rate) return i;
    return -1;
}

static void free_decoder(aac_decoder_t *d) {
    avcodec_free_context(&d->ctx);
    av_packet_free(&d->packet);
    av_frame_free(&d->frame);
    free(d->out);
    free(d);
}

void *decoder_init(aac_format_t *format) {
    const AVCodec *codec = avcodec_find_decoder(AV_CODEC_ID_AAC);
    aac_decoder_t *d;
    int index = format ? rate_index(format->samplerate) : -1;
    uint16_t config;
    if (!codec || index < 0 || format->profile < 1 || format->profile > 31 || format->channels < 1 || format->channels > 7) return NULL;
    d = calloc(1, sizeof(aac_decoder_t));
    if (!d) return NULL;
    d->ctx = avcodec_alloc_context3(codec);
    d->packet = av_packet_alloc();
    d->frame = av_frame_alloc();
    if (!d->ctx || !d->packet || !d->frame) { free_decoder(d); return NULL; }
    /* The stream's AudioSpecificConfig: object type (5 bits), rate index (4), channel configuration (4). */
    config = (uint16_t)((format->profile << 11) | (index << 7) | (format->channels << 3));
    d->ctx->extradata = av_mallocz(2 + AV_INPUT_BUFFER_PADDING_SIZE);
    if (!d->ctx->extradata) { free_decoder(d); return NULL; }
    d->ctx->extradata[0] = (uint8_t)(config >> 8);
    d->ctx->extradata[1] = (uint8_t)config;
    d->ctx->extradata_size = 2;
    if (avcodec_open2(d->ctx, codec, NULL) < 0) { free_decoder(d); return NULL; }
    return d;
}

void decoder_config_to_format(aac_format_t *format, int config) {
    int index = (config >> 7) & 0x0F;
    if (!format) return;
    format->profile = (config >> 11) & 0x1F;
    format->samplerate = index < 13 ? rates[index] : 0;
    format->channels = (config >> 3) & 0x0F;
    format->bitspersample = 16;
}

/* Reads bits one by one, most significant first. */
static int read_bits(const uint8_t *in, int bit, int count) {
    int value = 0;
    while (count-- > 0) { value = (value << 1) | ((in[bit >> 3] >> (7 - (bit & 7))) & 1); bit++; }
    return value;
}

int decoder_parse_rtp(const uint8_t *in, int size, int *out_offset, int *out_size, aac_sdp_t *sdp) {
    int headers_bits, headers_bytes, au_size;
    if (!in || !sdp || size < 2 || sdp->sizeLength <= 0) return -1;
    headers_bits = (in[0] << 8) | in[1];
    headers_bytes = (headers_bits + 7) / 8;
    if (headers_bits < sdp->sizeLength || 2 + headers_bytes > size) return -1;
    au_size = read_bits(in + 2, 0, sdp->sizeLength);
    if (2 + headers_bytes + au_size > size) return -1;
    *out_offset = 2 + headers_bytes;
    *out_size = au_size;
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

int decoder_getframe(void *handle, const uint8_t *input, int input_size, uint8_t **output, int *output_size) {
    aac_decoder_t *d = handle;
    int used = 0, ch, i;
    if (!d || !input || input_size <= 0) return -1;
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
        av_frame_unref(d->frame);
    }
    if (used == 0) return -1;
    *output = d->out;
    *output_size = used;
    return 0;
}

int decoder_finalize(void *handle) {
    if (!handle) return -1;
    free_decoder(handle);
    return 0;
}

typedef struct {
    AVCodecContext *ctx;
    AVPacket *packet;
    AVFrame *frame;
    uint8_t *out;
    int capacity;
} aac_encoder_t;

static void free_encoder(aac_encoder_t *e) {
    avcodec_free_context(&e->ctx);
    av_packet_free(&e->packet);
    av_frame_free(&e->frame);
    free(e->out);
    free(e);
}

void *encoder_init(aac_format_t *format, int *in_framesize) {
    const AVCodec *codec = avcodec_find_encoder(AV_CODEC_ID_AAC);
    aac_encoder_t *e;
    if (!codec || !format || rate_index(format->samplerate) < 0 || format->channels < 1 || format->channels > 2) return NULL;
    /* libavcodec's own notes (its encoder's statistics on closing) stay out of the host's console. */
    av_log_set_level(AV_LOG_ERROR);
    e = calloc(1, sizeof(aac_encoder_t));
    if (!e) return NULL;
    e->ctx = avcodec_alloc_context3(codec);
    e->packet = av_packet_alloc();
    e->frame = av_frame_alloc();
    if (!e->ctx || !e->packet || !e->frame) { free_encoder(e); return NULL; }
    e->ctx->sample_rate = format->samplerate;
    e->ctx->bit_rate = format->bitrate;
    e->ctx->sample_fmt = AV_SAMPLE_FMT_FLTP;
    e->ctx->profile = FF_PROFILE_AAC_LOW;
    av_channel_layout_default(&e->ctx->ch_layout, format->channels);
    if (avcodec_open2(e->ctx, codec, NULL) < 0) { free_encoder(e); return NULL; }
    e->frame->nb_samples = e->ctx->frame_size;
    e->frame->format = AV_SAMPLE_FMT_FLTP;
    e->frame->sample_rate = format->samplerate;
    if (av_channel_layout_copy(&e->frame->ch_layout, &e->ctx->ch_layout) < 0 || av_frame_get_buffer(e->frame, 0) < 0) {
        free_encoder(e);
        return NULL;
    }
    *in_framesize = e->ctx->frame_size * format->channels * 2;
    return e;
}

int encoder_getframe(void *handle, const uint8_t *input, uint8_t **output, int *output_size) {
    aac_encoder_t *e = handle;
    const int16_t *pcm = (const int16_t *)input;
    int channels, i, ch, used = 0;
    if (!e || !input) return -1;
    channels = e->ctx->ch_layout.nb_channels;
    if (av_frame_make_writable(e->frame) < 0) return -1;
    for (ch = 0; ch < channels; ch++)
        for (i = 0; i < e->frame->nb_samples; i++)
            ((float *)e->frame->data[ch])[i] = pcm[i * channels + ch] / 32768.0f;
    if (avcodec_send_frame(e->ctx, e->frame) < 0) return -1;
    while (avcodec_receive_packet(e->ctx, e->packet) == 0) {
        if (used + e->packet->size > e->capacity) {
            uint8_t *grown = realloc(e->out, used + e->packet->size);
            if (!grown) { av_packet_unref(e->packet); return -1; }
            e->out = grown;
            e->capacity = used + e->packet->size;
        }
        memcpy(e->out + used, e->packet->data, e->packet->size);
        used += e->packet->size;
        av_packet_unref(e->packet);
    }
    *output = e->out;
    *output_size = used;
    return 0;
}

int encoder_finalize(void *handle) {
    if (!handle) return -1;
    free_encoder(handle);
    return 0;
}
