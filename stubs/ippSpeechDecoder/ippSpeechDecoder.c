/* Stand-in for the IPP speech codec library (ippSpeechDecoder) that SpeechCodecNative calls: G.711 A-law and
   mu-law decoding to 16-bit PCM and encoding from it, as ITU-T G.711 sets them out. The other standards (G.722.1,
   G.726, G.729A, GSM-AMR) are not in this stand-in: their init returns no handle, which the callers take as the
   codec being unavailable. Output bytes belong to the handle and stay valid until its next call or finalize. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { G711A = 0, G711U = 1, G7221 = 2, G726 = 3, G729A = 4, GSMAMR = 5 };

typedef struct {
    int standard;
    uint8_t *out;
    int capacity;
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
    free(codec->out);
    free(codec);
    return 0;
}

void *decoder_init(int standard, int bitrate, int mode, int bit_order) {
    (void)bitrate; (void)mode; (void)bit_order;
    return open_codec(standard);
}

int decoder_getframe(void *handle, const uint8_t *input, int input_size, uint8_t **output, int *output_size) {
    codec_t *codec = handle;
    int16_t *pcm;
    int i;
    if (!codec || !input || input_size < 0) return -1;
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
    (void)bitrate; (void)bit_order;
    return open_codec(standard);
}

int encoder_getframe(void *handle, const uint8_t *input, int input_size, uint8_t **output, int *output_size) {
    codec_t *codec = handle;
    const int16_t *pcm = (const int16_t *)input;
    uint8_t *coded;
    int i, samples = input_size / 2;
    if (!codec || !input || input_size < 0) return -1;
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
