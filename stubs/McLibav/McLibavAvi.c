/* Stand-in for the AVI reader part of the wrapper library McLibav (the avp* calls NativeAvi makes for AviFile):
   one open file a handle, from a file name or from memory the caller keeps pinned, handing on to Debian's
   libavformat for the demuxing. Only the video stream is read; each packet is handed out as one frame with its
   time in milliseconds. Returns are AviParser.Status: -1 error, 0 success, 1 end of file, 2 seek time outside
   the file, 3 seek failed. The codec id is the wrapper's (as in McLibav.c): 28 H.264, 13 MPEG-4, 8 MJPEG. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <libavformat/avformat.h>

enum { AVP_ERROR = -1, AVP_SUCCESS = 0, AVP_END_OF_FILE = 1, AVP_WRONG_SEARCH_TIME = 2, AVP_SEEKING_FAILED = 3 };

typedef struct { int32_t frame_count; double duration; int32_t codec_id; } AvpFileInfo;

typedef struct {
    AVFormatContext *fmt;
    AVIOContext *io;
    const uint8_t *mem;
    int64_t mem_size, mem_pos;
    int video;
    AVPacket *packet;
} AvpFile;

static int read_memory(void *opaque, uint8_t *buf, int size)
{
    AvpFile *f = opaque;
    int64_t left = f->mem_size - f->mem_pos;
    if (left <= 0) return AVERROR_EOF;
    if (size > left) size = (int)left;
    memcpy(buf, f->mem + f->mem_pos, size);
    f->mem_pos += size;
    return size;
}

static int64_t seek_memory(void *opaque, int64_t offset, int whence)
{
    AvpFile *f = opaque;
    if (whence == AVSEEK_SIZE) return f->mem_size;
    whence &= ~AVSEEK_FORCE;
    if (whence == SEEK_CUR) offset += f->mem_pos;
    else if (whence == SEEK_END) offset += f->mem_size;
    if (offset < 0 || offset > f->mem_size) return -1;
    f->mem_pos = offset;
    return offset;
}

static void release(AvpFile *f)
{
    if (f->packet) av_packet_free(&f->packet);
    if (f->fmt) avformat_close_input(&f->fmt);
    if (f->io) { av_freep(&f->io->buffer); avio_context_free(&f->io); }
    free(f);
}

static int finish_open(AvpFile *f, AvpFile **handle)
{
    if (avformat_find_stream_info(f->fmt, NULL) < 0
        || (f->video = av_find_best_stream(f->fmt, AVMEDIA_TYPE_VIDEO, -1, -1, NULL, 0)) < 0
        || !(f->packet = av_packet_alloc())) {
        release(f);
        return AVP_ERROR;
    }
    *handle = f;
    return AVP_SUCCESS;
}

void avpInitialize(void)
{
}

int avpOpen(const char *file_name, AvpFile **handle)
{
    AvpFile *f = calloc(1, sizeof(AvpFile));
    *handle = NULL;
    if (!f) return AVP_ERROR;
    if (avformat_open_input(&f->fmt, file_name, NULL, NULL) < 0) { release(f); return AVP_ERROR; }
    return finish_open(f, handle);
}

int avpOpenMemory(const uint8_t *buffer, int size, AvpFile **handle)
{
    const int io_size = 4096;
    uint8_t *io_buffer;
    AvpFile *f = calloc(1, sizeof(AvpFile));
    *handle = NULL;
    if (!f) return AVP_ERROR;
    f->mem = buffer;
    f->mem_size = size;
    io_buffer = av_malloc(io_size);
    f->io = io_buffer ? avio_alloc_context(io_buffer, io_size, 0, f, read_memory, NULL, seek_memory) : NULL;
    f->fmt = avformat_alloc_context();
    if (!f->io || !f->fmt) { if (!f->io) av_free(io_buffer); release(f); return AVP_ERROR; }
    f->fmt->pb = f->io;
    if (avformat_open_input(&f->fmt, NULL, NULL, NULL) < 0) { release(f); return AVP_ERROR; }
    return finish_open(f, handle);
}

int avpClose(AvpFile *f)
{
    if (!f) return AVP_ERROR;
    release(f);
    return AVP_SUCCESS;
}

static int wrapper_codec_id(enum AVCodecID id)
{
    switch (id) {
    case AV_CODEC_ID_H264: return 28;
    case AV_CODEC_ID_MPEG4: return 13;
    case AV_CODEC_ID_MJPEG: return 8;
    default: return 0;
    }
}

static double duration_seconds(AvpFile *f)
{
    AVStream *s = f->fmt->streams[f->video];
    if (s->duration != AV_NOPTS_VALUE) return s->duration * av_q2d(s->time_base);
    return f->fmt->duration != AV_NOPTS_VALUE ? f->fmt->duration / (double)AV_TIME_BASE : 0;
}

int avpGetFileInfo(AvpFile *f, AvpFileInfo *info)
{
    if (!f) return AVP_ERROR;
    info->frame_count = (int32_t)f->fmt->streams[f->video]->nb_frames;
    info->duration = duration_seconds(f);
    info->codec_id = wrapper_codec_id(f->fmt->streams[f->video]->codecpar->codec_id);
    return AVP_SUCCESS;
}

int avpSeekNearestKeyframe(AvpFile *f, double time_ms)
{
    AVStream *s;
    if (!f) return AVP_ERROR;
    if (time_ms < 0 || time_ms > duration_seconds(f) * 1000) return AVP_WRONG_SEARCH_TIME;
    s = f->fmt->streams[f->video];
    av_packet_unref(f->packet);
    if (av_seek_frame(f->fmt, f->video, (int64_t)(time_ms / 1000 / av_q2d(s->time_base)), AVSEEK_FLAG_BACKWARD) < 0)
        return AVP_SEEKING_FAILED;
    return AVP_SUCCESS;
}

/* The frame stays in the handle's packet until the next read, seek or close. */
int avpReadNextVideoFrame(AvpFile *f, uint8_t **data, int *size, double *time_ms)
{
    AVStream *s;
    if (!f) return AVP_ERROR;
    s = f->fmt->streams[f->video];
    for (;;) {
        av_packet_unref(f->packet);
        if (av_read_frame(f->fmt, f->packet) < 0) return AVP_END_OF_FILE;
        if (f->packet->stream_index == f->video) break;
    }
    *data = f->packet->data;
    *size = f->packet->size;
    *time_ms = (f->packet->dts != AV_NOPTS_VALUE ? f->packet->dts : f->packet->pts) * av_q2d(s->time_base) * 1000;
    return AVP_SUCCESS;
}
