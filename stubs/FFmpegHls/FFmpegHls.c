/* Stand-in for the gateway's native HLS segmenter (libFFmpegHls, 098_SymeZo/src/Hls/FFmpeg/Interop): hands on to
 * Debian's libavformat. The muxer cuts the H.264 packets it is given into MPEG-TS segments (libavformat's "mpegts"
 * muxer, one transport stream through the segments), a segment starting at a key frame once the one before has
 * lasted SegmentSeconds; each segment is written into a custom IO the factory's produce callback makes (the gateway's memory writer, over its read/write/seek
 * callbacks) and handed back through the destroy callback with its duration, the timestamps of its first and last
 * packet and its flags (1: first, 2: last). Only the functions the gateway calls are here; the segments of the video
 * stream only (the gateway asks for no sound). */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <libavformat/avformat.h>
#include <libavcodec/avcodec.h>
#include <libavutil/mem.h>
#include <libavutil/opt.h>

/* How long a segment lasts at least (seconds): libavformat's own HLS muxer's default (hls_time). */
#define SegmentSeconds 2.0
#define IoBufferSize 32768
#define IoTypeChunk 2

typedef int (*ProduceCustomIo)(void **customIo, const char *name, int ioType);
typedef int (*DestroyCustomIo)(void **customIo, double duration, int ioType, int64_t startPts, int64_t endPts, int flags);
typedef int (*ReadCallback)(void *opaque, uint8_t *buffer, int size);
typedef int (*WriteCallback)(void *opaque, uint8_t *buffer, int size);
typedef int64_t (*SeekCallback)(void *opaque, int64_t offset, int whence);

typedef struct Factory {
    ProduceCustomIo produce;
    DestroyCustomIo destroy;
    char *playListName;
} Factory;

typedef struct CustomIo {
    AVIOContext *pb;
    void *managed;
} CustomIo;

/* UnmanagedHlsMuxerParametrs, field for field. */
typedef struct MuxerParameters {
    Factory *factory;
    uint8_t *videoExtradata;
    int videoExtradataSize;
    int videoFpsDen;
    int videoFpsNum;
    int videoWidth;
    int videoHeight;
    int isSoundOn;
    int audioReserved1;
    int audioReserved2;
    int audioChannels;
    int audioSamplerate;
    int audioBitrate;
    int audioBitpersample;
} MuxerParameters;

/* UnmanagedHlsPaketData, field for field. */
typedef struct PacketData {
    int streamType;
    int flags;
    int duration;
    int64_t pts;
    int64_t dts;
    uint8_t *buffer;
    int size;
} PacketData;

typedef struct Muxer {
    Factory *factory;
    AVRational timeBase;
    uint8_t *extradata;
    int extradataSize;
    int width, height;
    /* The segment being written. */
    CustomIo *io;
    AVFormatContext *format;
    int64_t segmentStart, segmentLast;
    int sequence;
    /* The first packet's timestamp (the segments' timestamps start from it) and the last written one. */
    int64_t origin, lastWritten;
} Muxer;

void CustomIoFactoryCreate(Factory **factory, ProduceCustomIo produce, DestroyCustomIo destroy, const char *playListName)
{
    Factory *f = calloc(1, sizeof(Factory));
    f->produce = produce;
    f->destroy = destroy;
    f->playListName = strdup(playListName ? playListName : "");
    *factory = f;
}

void CustomIoFactoryRelease(Factory **factory)
{
    if (*factory == NULL)
        return;
    free((*factory)->playListName);
    free(*factory);
    *factory = NULL;
}

void CustomIOCreate(Factory *factory, CustomIo **context, int writeFlag, ReadCallback read, WriteCallback write, SeekCallback seek)
{
    CustomIo *io = calloc(1, sizeof(CustomIo));
    unsigned char *buffer = av_malloc(IoBufferSize);
    io->pb = avio_alloc_context(buffer, IoBufferSize, writeFlag, io, read, write, seek);
    *context = io;
}

void CustomIORelease(CustomIo **context)
{
    CustomIo *io = *context;
    if (io == NULL)
        return;
    if (io->pb != NULL) {
        av_freep(&io->pb->buffer);
        avio_context_free(&io->pb);
    }
    free(io);
    *context = NULL;
}

void CustomIOSetManagedOpaque(CustomIo **context, void **opaque)
{
    (*context)->managed = *opaque;
}

void CustomIOGetManagedOpaque(CustomIo **context, void **opaque)
{
    *opaque = (*context)->managed;
}

void HlsMuxerCreate(Muxer **muxer, MuxerParameters *parameters)
{
    Muxer *m = calloc(1, sizeof(Muxer));
    m->factory = parameters->factory;
    m->timeBase = av_make_q(parameters->videoFpsNum > 0 ? parameters->videoFpsNum : 1,
                            parameters->videoFpsDen > 0 ? parameters->videoFpsDen : 25);
    m->extradataSize = parameters->videoExtradataSize;
    m->extradata = malloc(m->extradataSize > 0 ? m->extradataSize : 1);
    if (m->extradataSize > 0)
        memcpy(m->extradata, parameters->videoExtradata, m->extradataSize);
    m->width = parameters->videoWidth;
    m->height = parameters->videoHeight;
    m->origin = AV_NOPTS_VALUE;
    m->lastWritten = AV_NOPTS_VALUE;
    *muxer = m;
}

/* Ends the segment being written and hands it over (its duration up to `next`, the timestamp after it); the last
 * one ends the stream. */
static void CloseSegment(Muxer *m, int64_t next, int flags)
{
    if (m->io == NULL)
        return;
    if (flags & 2) {
        av_write_trailer(m->format);
        avio_flush(m->io->pb);
        avformat_free_context(m->format);
        m->format = NULL;
    } else {
        av_write_frame(m->format, NULL);
        avio_flush(m->io->pb);
    }
    double duration = (next - m->segmentStart) * av_q2d(m->timeBase);
    void *io = m->io;
    m->io = NULL;
    m->factory->destroy(&io, duration, IoTypeChunk, m->segmentStart, m->segmentLast, flags | (m->sequence == 1 ? 1 : 0));
}

/* Starts the next segment in a custom IO of its own. One transport stream runs through the segments (its packets'
 * continuity goes on); each segment starts with the stream's tables (PAT, PMT). */
static int OpenSegment(Muxer *m, int64_t pts)
{
    char name[1024];
    const char *playList = m->factory->playListName;
    const char *dot = strrchr(playList, '.');
    int baseLength = dot != NULL ? (int)(dot - playList) : (int)strlen(playList);
    snprintf(name, sizeof(name), "%.*s%d.ts", baseLength, playList, m->sequence);

    void *io = NULL;
    m->factory->produce(&io, name, IoTypeChunk);
    if (io == NULL)
        return -1;
    m->io = io;
    m->segmentStart = pts;
    m->sequence++;
    if (m->format != NULL) {
        m->format->pb = m->io->pb;
        av_opt_set(m->format->priv_data, "mpegts_flags", "+resend_headers", 0);
        return 0;
    }
    if (avformat_alloc_output_context2(&m->format, NULL, "mpegts", NULL) < 0)
        return -1;
    m->format->pb = m->io->pb;
    m->format->flags |= AVFMT_FLAG_CUSTOM_IO;
    AVStream *stream = avformat_new_stream(m->format, NULL);
    stream->time_base = m->timeBase;
    stream->codecpar->codec_type = AVMEDIA_TYPE_VIDEO;
    stream->codecpar->codec_id = AV_CODEC_ID_H264;
    stream->codecpar->width = m->width;
    stream->codecpar->height = m->height;
    if (m->extradataSize > 0) {
        stream->codecpar->extradata = av_mallocz(m->extradataSize + AV_INPUT_BUFFER_PADDING_SIZE);
        memcpy(stream->codecpar->extradata, m->extradata, m->extradataSize);
        stream->codecpar->extradata_size = m->extradataSize;
    }
    if (avformat_write_header(m->format, NULL) < 0)
        return -1;
    return 0;
}

void HlsMuxerWriteDataPacket(Muxer *m, PacketData *data)
{
    if (data->streamType != 0 || data->size <= 0)
        return;
    int key = data->flags & 1;
    if (m->io == NULL) {
        if (!key)
            return;
        if (OpenSegment(m, data->pts) < 0)
            return;
    } else if (key && (data->pts - m->segmentStart) * av_q2d(m->timeBase) >= SegmentSeconds) {
        CloseSegment(m, data->pts, 0);
        if (OpenSegment(m, data->pts) < 0)
            return;
    }
    if (m->origin == AV_NOPTS_VALUE)
        m->origin = data->pts;

    /* The packets' timestamps from the first one on; a timestamp that does not advance is moved on by one. */
    int64_t timestamp = data->pts - m->origin;
    if (m->lastWritten != AV_NOPTS_VALUE && timestamp <= m->lastWritten)
        timestamp = m->lastWritten + 1;
    m->lastWritten = timestamp;

    AVPacket *packet = av_packet_alloc();
    if (av_new_packet(packet, data->size) == 0) {
        memcpy(packet->data, data->buffer, data->size);
        packet->stream_index = 0;
        packet->pts = packet->dts = timestamp;
        packet->duration = 1;
        if (key)
            packet->flags |= AV_PKT_FLAG_KEY;
        av_packet_rescale_ts(packet, m->timeBase, m->format->streams[0]->time_base);
        av_write_frame(m->format, packet);
        m->segmentLast = data->pts;
    }
    av_packet_free(&packet);
}

void HlsMuxerRelease(Muxer **muxer)
{
    Muxer *m = *muxer;
    if (m == NULL)
        return;
    CloseSegment(m, m->segmentLast + 1, 2);
    if (m->format != NULL)
        avformat_free_context(m->format);
    free(m->extradata);
    free(m);
    *muxer = NULL;
}
