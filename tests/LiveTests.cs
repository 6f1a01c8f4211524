using System;
using System.Collections.Generic;
using Xunit;
using static EvlaVex.ValvoniaDvrAPI;

namespace EvlaVex.Tests
{
    public class LiveTests
    {
        internal static byte[] LiveImage(int handle, int camera)
        {
            int size = 0;
            Assert.Equal(DVRResult.InvalidParam, DVRGetLiveImage(handle, camera, null, out size));
            var image = new byte[size];
            Assert.Equal(DVRResult.OK, DVRGetLiveImage(handle, camera, image, out size));
            Assert.Equal(image.Length, size);
            return image;
        }

        internal static (int, int) BitmapSize(byte[] bmp)
        {
            Assert.Equal((byte)'B', bmp[0]);
            return (BitConverter.ToInt32(bmp, 18), BitConverter.ToInt32(bmp, 22));
        }

        [Fact]
        public void LiveVideo()
        {
            using var site = new Site();
            int h = site.Handle;
            var calls = new List<(int, uint, uint, uint)>();
            LiveCallBackDelegate callback = (handle, camera, size, instance) => calls.Add((handle, camera, size, instance));
            Assert.Equal(DVRResult.OK, DVRSetLiveMask(h, 0b101));
            Assert.Equal(DVRResult.OK, DVRSetImageFormat(h, DVRImgFmtBITMAP));
            Assert.Equal(DVRResult.OK, DVRGetImageFormat(h, out int format));
            Assert.Equal(DVRImgFmtBITMAP, format);
            Assert.Equal(DVRResult.OK, DVRStartLive(h, 0, callback, 42));
            Assert.Equal(new uint[] { 0, 2 }, calls.ConvertAll(c => c.Item2));
            Assert.All(calls, c => Assert.Equal((h, 42u), (c.Item1, c.Item4)));
            uint status = 0;
            Assert.Equal(DVRResult.OK, DVRGetSiteStatus(h, ref status));
            Assert.Equal((uint)(SITE_STAT_CONNECTED | SITE_STAT_LIVE), status);
            byte[] image = LiveImage(h, 0);
            Assert.Equal(calls[0].Item3, (uint)image.Length);
            Assert.Equal((352, 240), BitmapSize(image));
            Assert.Equal(DVRResult.OK, DVRSetLiveTransResolution(h, 0, (int)VideoResolutionType.Full));
            Assert.Equal(DVRResult.OK, DVRGetLiveTransResolution(h, 0, out int resolution));
            Assert.Equal((int)VideoResolutionType.Full, resolution);
            Assert.Equal((704, 480), BitmapSize(LiveImage(h, 0)));
            Assert.Equal(DVRResult.OK, DVRSetImageFormat(h, DVRImgFmtJPEG));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, LiveImage(h, 1)[..2]);
            var rect = new RECT { Right = 320, Bottom = 240 };
            Assert.Equal(DVRResult.OK, DVRDrawLiveImage(h, 0, 0, ref rect));
            short camera = 1;
            Assert.Equal(DVRResult.OK, DVRStartLiveDisplay(h, ref camera, ref rect, 0, 0, 0));
            Assert.Equal(DVRResult.OK, DVRStopLiveDisplay(h, camera));
            Assert.Equal(DVRResult.OK, DVRStopLive(h));
            Assert.Equal(DVRResult.NotStarted, DVRStopLive(h));
            Assert.Equal(DVRResult.OK, DVRSetLiveMaskEx(h, 0, 1));
            Assert.Equal(DVRResult.OK, DVRStartLiveEx(h, 0, 0, DVRVideoDataType.DVRVideoDataType_Original));
            Assert.Equal(DVRResult.AlreadyInUse, DVRStartLive(h, 0, 0, 0));
            GC.KeepAlive(callback);
        }

        [Fact]
        public void LiveChecksCameraRectangleAndBuffer()
        {
            using var site = new Site();
            var rect = new RECT { Left = 10, Right = 10, Bottom = 240 };
            Assert.Equal(DVRResult.InvalidParam, DVRDrawLiveImage(site.Handle, 0, 0, ref rect));
            rect.Right = 20;
            Assert.Equal(DVRResult.InvalidParam, DVRDrawLiveImage(site.Handle, 16, 0, ref rect));
            Assert.Equal(DVRResult.InvalidParam, DVRSetLiveMaskEx(site.Handle, 4, 1));
            Assert.Equal(DVRResult.InvalidParam, DVRSetImageFormat(site.Handle, 2));
            int size = LiveImage(site.Handle, 3).Length - 1;
            Assert.Equal(DVRResult.InvalidParam, DVRGetLiveImage(site.Handle, 3, new byte[size], out size));
        }
    }
}
