/*
 * Covers the decoder API in three ways. It decodes a recorded frame found by search and compares
 * the output with the copy the search already decoded. It decodes hand-built YUY2 frames to check
 * format codes and row flipping. It also converts YUV to RGB directly. A decoder runs through
 * Open, InitChannel, SetFormat, Push, Prepare (which reports the output size), Pop and Close.
 * Managed arrays passed as pointers are pinned with GCHandle around the call that uses them.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using static EvlaVex.Tests.Site;
using static EvlaVex.ValvoniaDvrAPI;
using static EvlaVex.ValvoniaDvrDecAPI;

namespace EvlaVex.Tests
{
    public class DecoderTests
    {
        /// <summary>
        /// Packs four characters little-endian, with the first character in the lowest byte: "YUY2"
        /// becomes 'Y' | 'U' &lt;&lt; 8 | 'Y' &lt;&lt; 16 | '2' &lt;&lt; 24.
        /// </summary>
        static uint FourCC(string code) => code[0] | (uint)code[1] << 8 | (uint)code[2] << 16 | (uint)code[3] << 24;

        /// <summary>An encoded frame laid out as stubs/dvrframe.h describes it.</summary>
        static byte[] Frame(int width, int height, uint flags, byte[] yuy2)
        {
            // The 16-byte header holds the FourCC "VXF1" at offset 0, the width and height as
            // ushort at 4 and 6, the flags at 8 and the payload length at 12, with the YUY2
            // payload following from offset 16.
            var frame = new byte[16 + yuy2.Length];
            BitConverter.GetBytes(FourCC("VXF1")).CopyTo(frame, 0);
            BitConverter.GetBytes((ushort)width).CopyTo(frame, 4);
            BitConverter.GetBytes((ushort)height).CopyTo(frame, 6);
            BitConverter.GetBytes(flags).CopyTo(frame, 8);
            BitConverter.GetBytes(yuy2.Length).CopyTo(frame, 12);
            yuy2.CopyTo(frame, 16);
            return frame;
        }

        static byte[] Decode(int decoder, byte[] frame, FlipMode flip)
        {
            // Decode assumes the caller has already initialized channel 0. It sets YUY2 output
            // with the given flip, then pushes, prepares and pops a single frame.
            AssertOk(DVRDecoderSetFormat(decoder, 0, FOURCC_YUY2, flip));
            GCHandle pin = GCHandle.Alloc(frame, GCHandleType.Pinned);
            AssertOk(DVRDecoderPush(decoder, 0, pin.AddrOfPinnedObject(), (uint)frame.Length));
            pin.Free();
            var info = new DVRDecoderPrepareInfo { cbSize = 20 };
            AssertOk(DVRDecoderPrepare(decoder, ref info));
            // Prepare reports dwDecodeSize, so the output array is sized exactly for one decoded
            // frame.
            var output = new byte[info.dwDecodeSize];
            uint fourcc = 0;
            AssertOk(DVRDecoderPop(decoder, output, ref fourcc));
            Assert.Equal(FOURCC_YUY2, fourcc);
            return output;
        }

        [Fact]
        public void FrameDecoding()
        {
            using var site = new Site();
            int search = site.OpenSearch(1 << 8);
            // The search looks one minute back and forces RGB24, so the result carries both the
            // encoded frame and a decoded reference.
            var option = new DVRSearchOption { cbSize = 28, SearchTime = Site.Time(DateTime.Now.AddMinutes(-1)), VideoFormat = SearchFormat.FORCE_RGB24 };
            var found = new DVRSearchResultEx();
            AssertOk(DVRSearchFirstEx(search, ref option, false, ref found));
            var expected = new byte[found.DecFrameSize];
            // The reference bytes are copied into a managed array before the decoder is used.
            Marshal.Copy(found.DecFrameData, expected, 0, expected.Length);
            int decoder = DVRDecoderOpen();
            Assert.NotEqual(0, decoder);
            AssertOk(DVRDecoderInitChannel(decoder, 0));
            AssertOk(DVRDecoderSetFormat(decoder, 0, FOURCC_RGB24, FlipMode.Normal));
            AssertOk(DVRDecoderPush(decoder, 0, found.EncFrameData, found.EncFrameSize));
            var info = new DVRDecoderPrepareInfo { cbSize = 20, nChannelNo = 0 };
            AssertOk(DVRDecoderPrepare(decoder, ref info));
            // 352 × 240 pixels × 3 bytes per RGB24 pixel = 253,440 bytes.
            Assert.Equal((352, 240, 352u * 240 * 3), (info.nWidth, info.nHeight, info.dwDecodeSize));
            var output = new byte[info.dwDecodeSize];
            uint fourcc = 0;
            AssertOk(DVRDecoderPop(decoder, output, ref fourcc));
            Assert.Equal(FOURCC_RGB24, fourcc);
            Assert.Equal(expected, output);
            // After the single pushed frame is popped, another Pop returns NOMOREFRAME.
            Assert.Equal(DECResult.DECRESULT_NOMOREFRAME, DVRDecoderPop(decoder, output, ref fourcc));
            AssertOk(DVRDecoderClose(decoder));
            // Closing an already closed decoder returns INVALID_HANDLE.
            Assert.Equal(DECResult.DECRESULT_INVALID_HANDLE, DVRDecoderClose(decoder));
        }

        [Fact]
        public void DecoderFormatsAndFlip()
        {
            Assert.Equal(FOURCC_YUY2, FourCC("YUY2"));
            Assert.Equal(FOURCC_RGB24, FourCC("RGB2"));
            int decoder = DVRDecoderOpen();
            uint fourcc = 0;
            AssertOk(DVRDecoderInitChannel(decoder, 0));
            // I420 is rejected as an output format with INVALID_CODECID.
            Assert.Equal(DECResult.DECRESULT_INVALID_CODECID, DVRDecoderSetFormat(decoder, 0, FourCC("I420"), FlipMode.Default));
            Assert.Equal(DECResult.DECRESULT_NOMOREFRAME, DVRDecoderPop(decoder, new byte[8], ref fourcc));
            // In YUY2 each pair of pixels takes 4 bytes (Y, U, Y, V), so for a 2 × 2 frame top and
            // bottom are one row each. bottomUp stores its rows bottom-first and sets flag 1.
            byte[] top = { 10, 128, 20, 128 }, bottom = { 30, 128, 40, 128 }, bottomUp = Frame(2, 2, 1, [.. bottom, .. top]);
            // Traced: Default on the flag-1 frame returns rows as stored, Normal returns them
            // top-first, and Vertical on a flag-0 frame reverses its rows.
            Assert.Equal([.. bottom, .. top], Decode(decoder, bottomUp, FlipMode.Default));
            Assert.Equal([.. top, .. bottom], Decode(decoder, bottomUp, FlipMode.Normal));
            Assert.Equal([.. bottom, .. top], Decode(decoder, Frame(2, 2, 0, [.. top, .. bottom]), FlipMode.Vertical));
            // The header declares 2 × 2 pixels (8 bytes) but carries only one 4-byte row, so Push
            // rejects the frame with INVALID_FRAMEDATA.
            var broken = Frame(2, 2, 0, top);
            GCHandle pin = GCHandle.Alloc(broken, GCHandleType.Pinned);
            Assert.Equal(DECResult.DECRESULT_INVALID_FRAMEDATA, DVRDecoderPush(decoder, 0, pin.AddrOfPinnedObject(), (uint)broken.Length));
            pin.Free();
            DVRDecoderClose(decoder);
        }

        [Fact]
        public void YuvToRgb()
        {
            // The input is 2 × 2 YUY2: row 0 has Y 235 and 16 with U and V at 128, and row 1 has Y
            // 81 twice with U 90 and V 240. The output is 3 bytes per pixel in blue, green, red
            // order, so red is {0, 0, 255}.
            byte[] yuv = { 235, 128, 16, 128, 81, 90, 81, 240 }, white = { 255, 255, 255 }, black = { 0, 0, 0 }, red = { 0, 0, 255 };
            var rgb = new byte[12];
            AssertOk(DVRConvertYUV2RGB(yuv, rgb, 2, 2, false));
            Assert.Equal([.. white, .. black, .. red, .. red], rgb);
            GCHandle source = GCHandle.Alloc(yuv, GCHandleType.Pinned), target = GCHandle.Alloc(new byte[12], GCHandleType.Pinned);
            IntPtr from = source.AddrOfPinnedObject(), to = target.AddrOfPinnedObject();
            // With flip true the rows come out reversed, putting the red row first.
            AssertOk(DVRConvertYUV2RGB(from, rgb, 2, 2, true));
            Assert.Equal([.. red, .. red, .. white, .. black], rgb);
            // The pointer overloads for source and target produce the same bytes as the array
            // overloads.
            AssertOk(DVRConvertYUV2RGB(from, to, 2, 2, true));
            Assert.Equal(rgb, (byte[])target.Target);
            // With height 1 only the first row is converted, filling the first 6 bytes of the
            // target.
            AssertOk(DVRConvertYUV2RGB(yuv, to, 2, 1, false));
            Assert.Equal([.. white, .. black], ((byte[])target.Target)[..6]);
            // Width 0 is rejected with INVALID_PARAM.
            Assert.Equal(DECResult.DECRESULT_INVALID_PARAM, DVRConvertYUV2RGB(yuv, rgb, 0, 2, false));
            source.Free();
            target.Free();
        }
    }
}
