/*
 * Tests live video: start and stop, per-camera callbacks, image formats, transfer resolution and
 * drawing rectangles. LiveImage and BitmapSize are shared with ControlTests. LiveImage fetches an
 * image in a size query followed by a fill call, and BitmapSize reads the dimensions from the BMP
 * header.
 */
using System;
using System.Collections.Generic;
using Xunit;
using static EvlaVex.Tests.Site;
using static EvlaVex.ValvoniaDvrAPI;

namespace EvlaVex.Tests
{
    public class LiveTests
    {
        internal static byte[] LiveImage(int handle, int camera)
        {
            int size = 0;
            // The null-buffer call returns InvalidParam but still sets size to the needed length.
            Assert.Equal(DVRResult.InvalidParam, DVRGetLiveImage(handle, camera, null, out size));
            var image = new byte[size];
            AssertOk(DVRGetLiveImage(handle, camera, image, out size));
            Assert.Equal(image.Length, size);
            return image;
        }

        internal static (int, int) BitmapSize(byte[] bmp)
        {
            Assert.Equal((byte)'B', bmp[0]);
            // In a BMP file the width and height are 32-bit values at byte offsets 18 and 22 of
            // the info header that follows the 14-byte file header.
            return (BitConverter.ToInt32(bmp, 18), BitConverter.ToInt32(bmp, 22));
        }

        [Fact]
        public void LiveVideo()
        {
            using var site = new Site();
            int h = site.Handle;
            var calls = new List<(int, uint, uint, uint)>();
            LiveCallBackDelegate callback = (handle, camera, size, instance) => calls.Add((handle, camera, size, instance));
            // Mask 0b101 selects cameras 0 and 2, so the callback fires for exactly those two.
            AssertOk(DVRSetLiveMask(h, 0b101));
            AssertOk(DVRSetImageFormat(h, DVRImgFmtBITMAP));
            AssertOk(DVRGetImageFormat(h, out int format));
            Assert.Equal(DVRImgFmtBITMAP, format);
            AssertOk(DVRStartLive(h, 0, callback, 42));
            // The callbacks run before DVRStartLive returns, each with the connection handle and
            // the instance value 42.
            Assert.Equal(new uint[] { 0, 2 }, calls.ConvertAll(c => c.Item2));
            Assert.All(calls, c => Assert.Equal((h, 42u), (c.Item1, c.Item4)));
            uint status = 0;
            AssertOk(DVRGetSiteStatus(h, ref status));
            Assert.Equal((uint)(SITE_STAT_CONNECTED | SITE_STAT_LIVE), status);
            byte[] image = LiveImage(h, 0);
            // The size passed to camera 0's callback equals the length of its bitmap.
            Assert.Equal(calls[0].Item3, (uint)image.Length);
            Assert.Equal((352, 240), BitmapSize(image));
            AssertOk(DVRSetLiveTransResolution(h, 0, (int)VideoResolutionType.Full));
            AssertOk(DVRGetLiveTransResolution(h, 0, out int resolution));
            Assert.Equal((int)VideoResolutionType.Full, resolution);
            // Full resolution doubles both dimensions of the 352 × 240 default to 704 × 480.
            Assert.Equal((704, 480), BitmapSize(LiveImage(h, 0)));
            AssertOk(DVRSetImageFormat(h, DVRImgFmtJPEG));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, LiveImage(h, 1)[..2]);
            var rect = new RECT { Right = 320, Bottom = 240 };
            AssertOk(DVRDrawLiveImage(h, 0, 0, ref rect));
            // Camera 16 is rejected with InvalidParam.
            Assert.Equal(DVRResult.InvalidParam, DVRDrawLiveImage(h, 16, 0, ref rect));
            short camera = 1;
            AssertOk(DVRStartLiveDisplay(h, ref camera, ref rect, 0, 0, 0));
            AssertOk(DVRStopLiveDisplay(h, camera));
            rect.Left = rect.Right;
            // With Left moved to equal Right the rectangle has zero width and is rejected with
            // InvalidParam.
            Assert.Equal(DVRResult.InvalidParam, DVRDrawLiveImage(h, 0, 0, ref rect));
            AssertOk(DVRStopLive(h));
            Assert.Equal(DVRResult.NotStarted, DVRStopLive(h));
            AssertOk(DVRSetLiveMaskEx(h, 0, 1));
            AssertOk(DVRStartLiveEx(h, 0, 0, DVRVideoDataType.DVRVideoDataType_Original));
            // While live video started with DVRStartLiveEx is running, DVRStartLive returns
            // AlreadyInUse.
            Assert.Equal(DVRResult.AlreadyInUse, DVRStartLive(h, 0, 0, 0));
            GC.KeepAlive(callback);
        }
    }
}
