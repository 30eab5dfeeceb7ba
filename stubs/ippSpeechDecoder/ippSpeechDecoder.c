/* Stand-in for the IPP speech codec library (ippSpeechDecoder) that SpeechCodecNative calls: G.711 A-law and
   mu-law decoding to 16-bit PCM and encoding from it, as ITU-T G.711 sets them out; G.726 (8 kHz mono, 16 to 40
   kbit/s, codes packed from the high bits with the big-endian bit order, from the low ones with the little-endian)
   hands on to Debian's libavcodec. The other standards (G.722.1, G.729A, GSM-AMR) are not in this stand-in: their
   init returns no handle, which the callers take as the codec being unavailable. Output bytes belong to the handle
   and stay valid until its next call or finalize. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <libavcodec/avcodec.h>

enum { G711A = 0, G711U = 1, G7221 = 2, G726 = 3, G729A = 4, GSMAMR = 5 };

typedef struct {
    int standard;
    uint8_t *out;
    int capacity;
    AVCodecContext *ctx;
    AVPacket *packet;
    AVFrame *frame;
} codec_t;

static int16_t alaw_to_linear(uint8_t a) {
    int t, seg;
    a ^= 0x55;
    t = (a & 0x0F) << 4;
    seg = (a & 0x70) >> 4;
    if (seg == 0) t += 8;
    else if (seg == 1) t += 0x108;
    else { t += 0x108; t <<= seg - 1; }
    return (int16_t)((a & 0x80) ? t : -t);
}

static int16_t ulaw_to_linear(uint8_t u) {
    int t;
    u = ~u;
    t = ((u & 0x0F) << 3) + 0x84;
    t <<= (u & 0x70) >> 4;
    return (int16_t)((u & 0x80) ? (0x84 - t) : (t - 0x84));
}

static int segment(int value, const int *ends) {
    int seg;
    for (seg = 0; seg < 8; seg++)
        if (value <= ends[seg]) return seg;
    return 8;
}

static uint8_t linear_to_alaw(int16_t pcm) {
    static const int ends[8] = { 0x1F, 0x3F, 0x7F, 0xFF, 0x1FF, 0x3FF, 0x7FF, 0xFFF };
    int value = pcm >> 3, mask, seg;
    uint8_t a;
    if (value >= 0) mask = 0xD5;
    else { mask = 0x55; value = -value - 1; }
    seg = segment(value, ends);
    if (seg >= 8) return (uint8_t)(0x7F ^ mask);
    a = (uint8_t)(seg << 4);
    a |= (seg < 2) ? ((value >> 1) & 0x0F) : ((value >> seg) & 0x0F);
    return (uint8_t)(a ^ mask);
}

static uint8_t linear_to_ulaw(int16_t pcm) {
    static const int ends[8] = { 0x3F, 0x7F, 0xFF, 0x1FF, 0x3FF, 0x7FF, 0xFFF, 0x1FFF };
    int value = pcm >> 2, mask, seg;
    if (value < 0) { value = -value; mask = 0x7F; }
    else mask = 0xFF;
    if (value > 8159) value = 8159;
    value += 0x21;
    seg = segment(value, ends);
    if (seg >= 8) return (uint8_t)(0x7F ^ mask);
    return (uint8_t)(((seg << 4) | ((value >> (seg + 1)) & 0x0F)) ^ mask);
}

static codec_t *open_codec(int standard) {
    codec_t *codec;
    if (standard != G711A && standard != G711U) return NULL;
    codec = calloc(1, sizeof(codec_t));
    if (codec) codec->standard = standard;
    return codec;
}

static uint8_t *reserve(codec_t *codec, int size) {
    if (size > codec->capacity) {
        uint8_t *grown = realloc(codec->out, size);
        if (!grown) return NULL;
        codec->out = grown;
        codec->capacity = size;
    }
    return codec->out;
}

static int close_codec(codec_t *codec) {
    if (!codec) return -1;
    avcodec_free_context(&codec->ctx);
    av_packet_free(&codec->packet);
    av_frame_free(&codec->frame);
    free(codec->out);
    free(codec);
    return 0;
}

/* bit_order: GBitOrder (0 big-endian, 1 little-endian). */
static codec_t *open_g726(int encoder, int bitrate, int bit_order) {
    enum AVCodecID id = bit_order == 1 ? AV_CODEC_ID_ADPCM_G726LE : AV_CODEC_ID_ADPCM_G726;
    const AVCodec *av = encoder ? avcodec_find_encoder(id) : avcodec_find_decoder(id);
    codec_t *codec;
    if (!av || bitrate < 16000 || bitrate > 40000) return NULL;
    codec = calloc(1, sizeof(codec_t));
    if (!codec) return NULL;
    codec->standard = G726;
    codec->ctx = avcodec_alloc_context3(av);
    codec->packet = av_packet_alloc();
    codec->frame = av_frame_alloc();
    if (!codec->ctx || !codec->packet || !codec->frame) { close_codec(codec); return NULL; }
    codec->ctx->sample_rate = 8000;
    av_channel_layout_default(&codec->ctx->ch_layout, 1);
    codec->ctx->sample_fmt = AV_SAMPLE_FMT_S16;
    codec->ctx->bit_rate = bitrate;
    codec->ctx->bits_per_coded_sample = bitrate / 8000;
    if (avcodec_open2(codec->ctx, av, NULL) < 0) { close_codec(codec); return NULL; }
    return codec;
}

/* Appends what the codec hands back to the handle's output; returns the new length or -1. */
static int drain(codec_t *codec, int encoder, int length) {
    for (;;) {
        int ret = encoder ? avcodec_receive_packet(codec->ctx, codec->packet) : avcodec_receive_frame(codec->ctx, codec->frame);
        const uint8_t *data;
        int size;
        if (ret == AVERROR(EAGAIN) || ret == AVERROR_EOF) return length;
        if (ret < 0) return -1;
        data = encoder ? codec->packet->data : codec->frame->data[0];
        size = encoder ? codec->packet->size : codec->frame->nb_samples * 2;
        if (!reserve(codec, length + size)) return -1;
        memcpy(codec->out + length, data, size);
        length += size;
        if (encoder) av_packet_unref(codec->packet); else av_frame_unref(codec->frame);
    }
}

static int g726_getframe(codec_t *codec, int encoder, const uint8_t *input, int input_size, uint8_t **output, int *output_size) {
    int ret, length;
    if (encoder) {
        int samples = input_size / 2;
        if (samples == 0) { *output = reserve(codec, 1); *output_size = 0; return 0; }
        /* The encoder takes any whole number of samples a call: the frame size is the call's. */
        codec->ctx->frame_size = samples;
        codec->frame->nb_samples = samples;
        codec->frame->format = AV_SAMPLE_FMT_S16;
        codec->frame->sample_rate = 8000;
        av_channel_layout_default(&codec->frame->ch_layout, 1);
        if (av_frame_get_buffer(codec->frame, 0) < 0) return -1;
        memcpy(codec->frame->data[0], input, samples * 2);
        ret = avcodec_send_frame(codec->ctx, codec->frame);
        av_frame_unref(codec->frame);
    } else {
        if (av_new_packet(codec->packet, input_size) < 0) return -1;
        memcpy(codec->packet->data, input, input_size);
        ret = avcodec_send_packet(codec->ctx, codec->packet);
        av_packet_unref(codec->packet);
    }
    if (ret < 0) return -1;
    length = drain(codec, encoder, 0);
    if (length < 0 || !reserve(codec, length > 0 ? length : 1)) return -1;
    *output = codec->out;
    *output_size = length;
    return 0;
}

void *decoder_init(int standard, int bitrate, int mode, int bit_order) {
    /* G.726 gets its rate as the mode (G726Decoder passes the format's bitrate there). */
    if (standard == G726) return open_g726(0, mode, bit_order);
    (void)bitrate; (void)mode; (void)bit_order;
    return open_codec(standard);
}

int decoder_getframe(void *handle, const uint8_t *input, int input_size, uint8_t **output, int *output_size) {
    codec_t *codec = handle;
    int16_t *pcm;
    int i;
    if (!codec || !input || input_size < 0) return -1;
    if (codec->standard == G726) return g726_getframe(codec, 0, input, input_size, output, output_size);
    pcm = (int16_t *)reserve(codec, input_size * 2 > 0 ? input_size * 2 : 2);
    if (!pcm) return -1;
    for (i = 0; i < input_size; i++)
        pcm[i] = codec->standard == G711A ? alaw_to_linear(input[i]) : ulaw_to_linear(input[i]);
    *output = (uint8_t *)pcm;
    *output_size = input_size * 2;
    return 0;
}

int decoder_finalize(void *handle) {
    return close_codec(handle);
}

void *encoder_init(int standard, int bitrate, int bit_order) {
    if (standard == G726) return open_g726(1, bitrate, bit_order);
    return open_codec(standard);
}

int encoder_getframe(void *handle, const uint8_t *input, int input_size, uint8_t **output, int *output_size) {
    codec_t *codec = handle;
    const int16_t *pcm = (const int16_t *)input;
    uint8_t *coded;
    int i, samples = input_size / 2;
    if (!codec || !input || input_size < 0) return -1;
    if (codec->standard == G726) return g726_getframe(codec, 1, input, input_size, output, output_size);
    coded = reserve(codec, samples > 0 ? samples : 1);
    if (!coded) return -1;
    for (i = 0; i < samples; i++)
        coded[i] = codec->standard == G711A ? linear_to_alaw(pcm[i]) : linear_to_ulaw(pcm[i]);
    *output = coded;
    *output_size = samples;
    return 0;
}

int encoder_finalize(void *handle) {
    return close_codec(handle);
}
