/*
 * dvrframe.h: the stand-ins' own "encoded" frame format, shared by the recorder stand-in
 * (EvlaVex.c, which writes it into DVRSearchResultEx.EncFrameData) and the decoder stand-in
 * (ValvoniaDvrDecLib.c, which reads it). It is not the maker's codec: a frame is this header
 * followed by width * height * 2 bytes of YUY2 pixels (Y0 U Y1 V per pair of pixels), top row
 * first unless DVRFRAME_BOTTOMUP is set. Also here: the BT.601 YUY2 to 24-bit RGB conversion
 * that both use. RGB24 bytes are in Windows order, blue, green, red.
 */
#ifndef DVRFRAME_H
#define DVRFRAME_H

#include <stdint.h>

/* A FOURCC from its four characters, the first in the low byte. */
#define DVR_FOURCC(a, b, c, d) ((uint32_t)(a) | (uint32_t)(b) << 8 | (uint32_t)(c) << 16 | (uint32_t)(d) << 24)
#define DVRFRAME_MAGIC DVR_FOURCC('V', 'X', 'F', '1')
#define DVRFRAME_BOTTOMUP 0x01u

typedef struct {
    uint32_t magic;
    uint16_t width;
    uint16_t height;
    uint32_t flags;
    uint32_t size; /* bytes of YUY2 after the header */
} DVRFrameHeader;

static uint8_t dvr_clamp(int v)
{
    return v < 0 ? 0 : v > 255 ? 255 : (uint8_t)v;
}

static void dvr_yuv_pixel(int y, int u, int v, uint8_t *bgr)
{
    int c = 298 * (y - 16), d = u - 128, e = v - 128;
    bgr[0] = dvr_clamp((c + 516 * d + 128) >> 8);
    bgr[1] = dvr_clamp((c - 100 * d - 208 * e + 128) >> 8);
    bgr[2] = dvr_clamp((c + 409 * e + 128) >> 8);
}

/* Converts a top-down YUY2 picture of even width; flip writes the bottom row first. */
static void dvr_yuy2_to_rgb(const uint8_t *yuv, uint8_t *rgb, int w, int h, int flip)
{
    for (int y = 0; y < h; y++) {
        const uint8_t *s = yuv + (long)y * w * 2;
        uint8_t *d = rgb + (long)(flip ? h - 1 - y : y) * w * 3;
        for (int x = 0; x < w; x += 2, s += 4, d += 6) {
            dvr_yuv_pixel(s[0], s[1], s[3], d);
            dvr_yuv_pixel(s[2], s[1], s[3], d + 3);
        }
    }
}

#endif
