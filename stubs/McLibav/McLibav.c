/* Stand-in for the wrapper library over FFmpeg (McLibav) that FFmpegDecoderNative calls: one video decoder a
   handle, handing on to Debian's libavcodec (decoding) and libswscale (conversion to the output format and size).
   Codec ids are the wrapper's (FFmpegCodecId), pixel formats libav's own (FFmpegPixelFormat). Every call returns 0
   on success and a negative number on failure, as the callers test it. The codec is opened when the extradata
   (possibly empty) is set; Decode decodes the input buffer set last and keeps the picture it gives for the size,
   format and fill calls. Without SetOutFrameFormat the picture is put out in its decoded size and format.
   SendPacket and ReceiveFrame are the same decoding split in two; either gives -4 where libavcodec wants more
   input (EAGAIN). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <libavcodec/avcodec.h>
#include <libavutil/imgutils.h>
#include <libswscale/swscale.h>

typedef struct {
    AVCodecContext *ctx;
    AVPacket *packet;
    AVFrame *frame;
    struct SwsContext *sws;
    int has_picture;
    int out_flags, out_format, out_width, out_height; /* out_format -1: as decoded */
} McLibavDecoder;

static enum AVCodecID codec_from_wrapper(int id)
{
    switch (id) {
    case 8: return AV_CODEC_ID_MJPEG;
    case 13: return AV_CODEC_ID_MPEG4;
    case 17: return AV_CODEC_ID_MSMPEG4V3;
    case 28: return AV_CODEC_ID_H264;
    case 0x48323635: return AV_CODEC_ID_HEVC;
    default: return AV_CODEC_ID_NONE;
    }
}

/* Full-range JPEG formats have the planes of their plain counterparts. */
static int plain_format(int format)
{
    switch (format) {
    case AV_PIX_FMT_YUVJ420P: return AV_PIX_FMT_YUV420P;
    case AV_PIX_FMT_YUVJ422P: return AV_PIX_FMT_YUV422P;
    case AV_PIX_FMT_YUVJ444P: return AV_PIX_FMT_YUV444P;
    default: return format;
    }
}

int CreateEX(McLibavDecoder **handle, int codec_id)
{
    const AVCodec *codec = avcodec_find_decoder(codec_from_wrapper(codec_id));
    McLibavDecoder *d;
    if (!codec)
        return -1;
    d = calloc(1, sizeof(*d));
    if (!d)
        return -1;
    d->ctx = avcodec_alloc_context3(codec);
    d->packet = av_packet_alloc();
    d->frame = av_frame_alloc();
    d->out_format = -1;
    *handle = d;
    if (!d->ctx || !d->packet || !d->frame)
        return -1;
    return 0;
}

int SetExtradataBuffer(McLibavDecoder **handle, const uint8_t *data, uint32_t size)
{
    McLibavDecoder *d = *handle;
    if (!d || !d->ctx)
        return -1;
    if (size > 0) {
        d->ctx->extradata = av_mallocz(size + AV_INPUT_BUFFER_PADDING_SIZE);
        if (!d->ctx->extradata)
            return -1;
        memcpy(d->ctx->extradata, data, size);
        d->ctx->extradata_size = (int)size;
    }
    return avcodec_open2(d->ctx, d->ctx->codec, NULL) < 0 ? -1 : 0;
}

int SetOutFrameFormat(McLibavDecoder **handle, int sws_flags, int format, int width, int height)
{
    McLibavDecoder *d = *handle;
    if (!d || width <= 0 || height <= 0 || format < 0)
        return -1;
    d->out_flags = sws_flags;
    d->out_format = format;
    d->out_width = width;
    d->out_height = height;
    return 0;
}

int SetInputBuffer(McLibavDecoder **handle, const uint8_t *data, uint32_t size)
{
    McLibavDecoder *d = *handle;
    if (!d)
        return -1;
    av_packet_unref(d->packet);
    if (av_new_packet(d->packet, (int)size) < 0)
        return -1;
    memcpy(d->packet->data, data, size);
    return 0;
}

int Decode(McLibavDecoder **handle)
{
    McLibavDecoder *d = *handle;
    if (!d || !avcodec_is_open(d->ctx))
        return -1;
    if (avcodec_send_packet(d->ctx, d->packet) < 0)
        return -1;
    av_packet_unref(d->packet);
    if (avcodec_receive_frame(d->ctx, d->frame) < 0)
        return -1; /* no picture yet (or a broken one) */
    d->has_picture = 1;
    return 0;
}

int SendPacket(McLibavDecoder **handle, const uint8_t *data, uint32_t size)
{
    McLibavDecoder *d = *handle;
    int result;
    if (!d || !avcodec_is_open(d->ctx))
        return -1;
    av_packet_unref(d->packet);
    if (av_new_packet(d->packet, (int)size) < 0)
        return -1;
    memcpy(d->packet->data, data, size);
    result = avcodec_send_packet(d->ctx, d->packet);
    av_packet_unref(d->packet);
    return result == AVERROR(EAGAIN) ? -4 : result < 0 ? -1 : 0;
}

int ReceiveFrame(McLibavDecoder **handle)
{
    McLibavDecoder *d = *handle;
    int result;
    if (!d || !avcodec_is_open(d->ctx))
        return -1;
    result = avcodec_receive_frame(d->ctx, d->frame);
    if (result == AVERROR(EAGAIN))
        return -4;
    if (result < 0)
        return -1;
    d->has_picture = 1;
    return 0;
}

/* The decoded picture itself: its planes, row lengths (8 of each), libav format and size. */
int GetDecoderBackBufferUnsafe(McLibavDecoder **handle, uint8_t **planes, int *strides, int *format, int *width, int *height)
{
    McLibavDecoder *d = *handle;
    int i;
    if (!d || !d->has_picture)
        return -1;
    for (i = 0; i < AV_NUM_DATA_POINTERS; i++) {
        planes[i] = d->frame->data[i];
        strides[i] = d->frame->linesize[i];
    }
    *format = d->frame->format;
    *width = d->frame->width;
    *height = d->frame->height;
    return 0;
}

int CalculateBufferSize(int format, int width, int height)
{
    return av_image_get_buffer_size(format, width, height, 1);
}

int CalculatePlaneOffsetsAndStrides(uint8_t *buffer, int format, int width, int height, uint8_t **planes, int *strides)
{
    return av_image_fill_arrays(planes, strides, buffer, format, width, height, 1) < 0 ? -1 : 0;
}

int GetOriginalWidth(McLibavDecoder **handle) { return *handle && (*handle)->has_picture ? (*handle)->frame->width : 0; }

int GetOriginalHeight(McLibavDecoder **handle) { return *handle && (*handle)->has_picture ? (*handle)->frame->height : 0; }

int GetWidth(McLibavDecoder **handle)
{
    McLibavDecoder *d = *handle;
    return d && d->out_format >= 0 ? d->out_width : GetOriginalWidth(handle);
}

int GetHeight(McLibavDecoder **handle)
{
    McLibavDecoder *d = *handle;
    return d && d->out_format >= 0 ? d->out_height : GetOriginalHeight(handle);
}

int GetOutPixelFormat(McLibavDecoder **handle)
{
    McLibavDecoder *d = *handle;
    if (!d)
        return -1;
    if (d->out_format >= 0)
        return d->out_format;
    return d->has_picture ? plain_format(d->frame->format) : -1;
}

int GetOutBufferSize(McLibavDecoder **handle)
{
    int width = GetWidth(handle), height = GetHeight(handle), format = GetOutPixelFormat(handle);
    if (width <= 0 || height <= 0 || format < 0)
        return -1;
    return av_image_get_buffer_size(format, width, height, 1);
}

int FillOutBuffer(McLibavDecoder **handle, uint8_t *buffer, uint32_t size)
{
    McLibavDecoder *d = *handle;
    uint8_t *planes[4];
    int strides[4];
    int width = GetWidth(handle), height = GetHeight(handle), format = GetOutPixelFormat(handle);
    int needed = GetOutBufferSize(handle);
    if (!d || !d->has_picture || needed < 0 || size < (uint32_t)needed)
        return -1;
    if (av_image_fill_arrays(planes, strides, buffer, format, width, height, 1) < 0)
        return -1;
    d->sws = sws_getCachedContext(d->sws, d->frame->width, d->frame->height, d->frame->format,
                                  width, height, format, d->out_flags ? d->out_flags : SWS_BILINEAR, NULL, NULL, NULL);
    if (!d->sws)
        return -1;
    sws_scale(d->sws, (const uint8_t *const *)d->frame->data, d->frame->linesize, 0, d->frame->height, planes, strides);
    return 0;
}

int FreeDecoder(McLibavDecoder **handle)
{
    McLibavDecoder *d = *handle;
    if (!d)
        return -1;
    sws_freeContext(d->sws);
    av_frame_free(&d->frame);
    av_packet_free(&d->packet);
    avcodec_free_context(&d->ctx);
    free(d);
    *handle = NULL;
    return 0;
}
