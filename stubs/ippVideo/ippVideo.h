/* Shared part of the stand-ins for the IPP video decoding libraries (ippMpeg4Decoder, ippH264Decoder): one decoder a
   handle over Debian's libavcodec, its pictures put out by libswscale as 32-bit BGRA at the size the stream's
   headers gave when the decoder was set up; and a bit reader for those headers. */
#include <stdint.h>
#include <libavcodec/avcodec.h>

typedef struct {
    AVCodecContext *ctx;
    AVPacket *packet;
    AVFrame *frame;
    struct SwsContext *sws;
    uint8_t *out;
    int width, height;
} ipp_video_t;

typedef struct {
    const uint8_t *data;
    int size;
    long pos; /* in bits */
} ipp_bits_t;

unsigned ipp_bits(ipp_bits_t *b, int n);
unsigned ipp_bits_ue(ipp_bits_t *b);
ipp_video_t *ipp_video_open(enum AVCodecID id, const uint8_t *config, int size, int width, int height);
int ipp_video_decode(ipp_video_t *v, const uint8_t *data, int size, uint8_t **picture, unsigned *length);
void ipp_video_close(ipp_video_t *v);
