/*
 * ValvoniaDvrDecLib.c: stand-in for the DVR maker's frame decoder ValvoniaDvrDecLib.dll, built
 * into libValvoniaDvrDecLib.dll.so. It is not the real decoder: it reads only the stand-ins' own
 * frame format (dvrframe.h) that the recorder stand-in writes, and gives YUY2 or RGB24 (blue,
 * green, red bytes). Left out: the maker's codecs. Pop takes the frame of the channel that was
 * last pushed or prepared. FlipMode Default keeps the frame's own row order, Normal gives the
 * top row first, Vertical the bottom row first.
 */
#include <stdlib.h>
#include <string.h>
#include "dvrframe.h"

#define MAXDEC 16
#define MAXCH 64
#define QUEUE 8
#define FOURCC_YUY2 DVR_FOURCC('Y', 'U', 'Y', '2')
#define FOURCC_RGB24 DVR_FOURCC('R', 'G', 'B', '2')

enum {
    DECRESULT_OK = 0, DECRESULT_INVALID_HANDLE = 1, DECRESULT_INVALID_PARAM = 2, DECRESULT_INVALID_CODECID = 4,
    DECRESULT_INVALID_FRAMEDATA = 6, DECRESULT_MEMORY_ERROR = 9, DECRESULT_SEQUENCE_ERROR = 12,
    DECRESULT_NOMOREFRAME = 19
};

typedef struct { uint32_t cbSize; int32_t nChannelNo, nWidth, nHeight; uint32_t dwDecodeSize; } DVRDecoderPrepareInfo;

typedef struct {
    int init, flip, head, count;
    uint32_t fourcc;
    uint8_t *queue[QUEUE];
} Channel;

typedef struct {
    int handle, current;
    Channel ch[MAXCH];
} Decoder;

static Decoder decoders[MAXDEC];
static int next_handle = 1;

static Decoder *find(int h)
{
    for (int i = 0; h > 0 && i < MAXDEC; i++)
        if (decoders[i].handle == h)
            return &decoders[i];
    return NULL;
}

static void clear(Channel *c)
{
    for (int i = 0; i < c->count; i++)
        free(c->queue[(c->head + i) % QUEUE]);
    c->head = c->count = 0;
}

/* The decoder and its initialised channel n, or an error. */
static int channel(int h, int n, Decoder **d, Channel **c)
{
    if (!(*d = find(h)))
        return DECRESULT_INVALID_HANDLE;
    if (n < 0 || n >= MAXCH)
        return DECRESULT_INVALID_PARAM;
    *c = &(*d)->ch[n];
    return (*c)->init ? DECRESULT_OK : DECRESULT_SEQUENCE_ERROR;
}

int DVRDecoderOpen(void)
{
    for (int i = 0; i < MAXDEC; i++) {
        if (!decoders[i].handle) {
            memset(&decoders[i], 0, sizeof decoders[i]);
            decoders[i].handle = next_handle++;
            decoders[i].current = -1;
            return decoders[i].handle;
        }
    }
    return 0;
}

int DVRDecoderClose(int h)
{
    Decoder *d = find(h);
    if (!d)
        return DECRESULT_INVALID_HANDLE;
    for (int i = 0; i < MAXCH; i++)
        clear(&d->ch[i]);
    d->handle = 0;
    return DECRESULT_OK;
}

int DVRDecoderInitChannel(int h, int n)
{
    Decoder *d;
    Channel *c;
    int r = channel(h, n, &d, &c);
    if (r != DECRESULT_OK && r != DECRESULT_SEQUENCE_ERROR)
        return r;
    clear(c);
    c->init = 1;
    c->fourcc = FOURCC_YUY2;
    c->flip = 0;
    return DECRESULT_OK;
}

int DVRDecoderSetFormat(int h, int n, uint32_t fourcc, int flip)
{
    Decoder *d;
    Channel *c;
    int r = channel(h, n, &d, &c);
    if (r != DECRESULT_OK)
        return r;
    if (fourcc != FOURCC_YUY2 && fourcc != FOURCC_RGB24)
        return DECRESULT_INVALID_CODECID;
    if (flip < 0 || flip > 2)
        return DECRESULT_INVALID_PARAM;
    c->fourcc = fourcc;
    c->flip = flip;
    return DECRESULT_OK;
}

int DVRDecoderPush(int h, int n, const uint8_t *data, uint32_t size)
{
    Decoder *d;
    Channel *c;
    DVRFrameHeader head;
    int r = channel(h, n, &d, &c);
    if (r != DECRESULT_OK)
        return r;
    if (!data || size < sizeof head)
        return DECRESULT_INVALID_PARAM;
    memcpy(&head, data, sizeof head);
    if (head.magic != DVRFRAME_MAGIC || !head.width || head.width % 2 || !head.height
        || head.size != (uint32_t)head.width * head.height * 2 || size != sizeof head + head.size)
        return DECRESULT_INVALID_FRAMEDATA;
    if (c->count == QUEUE)
        return DECRESULT_MEMORY_ERROR;
    c->queue[(c->head + c->count++) % QUEUE] = memcpy(malloc(size), data, size);
    d->current = n;
    return DECRESULT_OK;
}

static uint32_t out_size(const Channel *c, const DVRFrameHeader *head)
{
    return (uint32_t)head->width * head->height * (c->fourcc == FOURCC_RGB24 ? 3 : 2);
}

int DVRDecoderPrepare(int h, DVRDecoderPrepareInfo *info)
{
    Decoder *d;
    Channel *c;
    DVRFrameHeader head;
    int r = info ? channel(h, info->nChannelNo, &d, &c) : DECRESULT_INVALID_PARAM;
    if (r != DECRESULT_OK)
        return r;
    d->current = info->nChannelNo;
    if (!c->count)
        return DECRESULT_NOMOREFRAME;
    memcpy(&head, c->queue[c->head], sizeof head);
    info->cbSize = sizeof *info;
    info->nWidth = head.width;
    info->nHeight = head.height;
    info->dwDecodeSize = out_size(c, &head);
    return DECRESULT_OK;
}

int DVRDecoderPop(int h, uint8_t *buf, uint32_t *fourcc)
{
    Decoder *d = find(h);
    Channel *c;
    DVRFrameHeader head;
    uint8_t *frame;
    int w, ht, turn;
    if (!d)
        return DECRESULT_INVALID_HANDLE;
    if (d->current < 0 || !(c = &d->ch[d->current])->count)
        return DECRESULT_NOMOREFRAME;
    if (!buf || !fourcc)
        return DECRESULT_INVALID_PARAM;
    frame = c->queue[c->head];
    memcpy(&head, frame, sizeof head);
    w = head.width;
    ht = head.height;
    turn = c->flip == 0 ? 0 : (c->flip == 2) != ((head.flags & DVRFRAME_BOTTOMUP) != 0);
    if (c->fourcc == FOURCC_RGB24)
        dvr_yuy2_to_rgb(frame + sizeof head, buf, w, ht, turn);
    else
        for (int y = 0; y < ht; y++)
            memcpy(buf + (size_t)(turn ? ht - 1 - y : y) * w * 2, frame + sizeof head + (size_t)y * w * 2, (size_t)w * 2);
    *fourcc = c->fourcc;
    free(frame);
    c->head = (c->head + 1) % QUEUE;
    c->count--;
    return DECRESULT_OK;
}

int DVRConvertYUV2RGB(const uint8_t *yuv, uint8_t *rgb, int w, int h, int flip)
{
    if (!yuv || !rgb || w <= 0 || h <= 0 || w % 2)
        return DECRESULT_INVALID_PARAM;
    dvr_yuy2_to_rgb(yuv, rgb, w, h, flip);
    return DECRESULT_OK;
}
