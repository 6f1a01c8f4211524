/*
 * Tests library start-up and shutdown, device detection and capabilities, connection handles, site
 * and camera information and result texts. Several tests initialize the library themselves and
 * free it at the end. SdkStartAndDeviceDetection checks that calls made after freeing return
 * ModuleNotLoaded or zero. The last test checks that the declared size constants match the
 * marshaled structure sizes.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using static EvlaVex.Tests.Site;
using static EvlaVex.ValvoniaDvrAPI;

namespace EvlaVex.Tests
{
    public class SdkTests
    {
        [Fact]
        public void SdkStartAndDeviceDetection()
        {
            Assert.True(DVRInitLibrary(false));
            Assert.NotEqual(0u, DVRGetLibraryVersion());
            var info = new DVRDeviceInfo();
            // Auto-detection on port 8080 fills a 60-byte info structure listing 16 video, 4
            // audio, 16 sensor and 4 relay channels.
            AssertOk(DVRDeviceAutoDetect(Site.Host, 8080, ref info));
            Assert.Equal(60u, info.cbSize);
            Assert.Equal(8080, info.wPort);
            Assert.Equal((16, 4, 16, 4), (info.wVideoCount, info.wAudioCount, info.wSensorCount, info.wRelayCount));
            Assert.False(string.IsNullOrEmpty(info.szModelName));
            foreach (DEVICETYPE type in Enum.GetValues(typeof(DEVICETYPE)))
                Assert.Equal(type != DEVICETYPE.AutoDetect, DVRCheckDevice((int)type));
            Assert.False(DVRCheckDevice(0x1234));
            int min = DVRCheckDeviceCaps((int)DEVICETYPE.XM5000, DeviceCaps.SpeedMin);
            // The XM5000 minimum speed is positive and below its maximum.
            Assert.True(min > 0 && DVRCheckDeviceCaps((int)DEVICETYPE.XM5000, DeviceCaps.SpeedMax) > min);
            // An unknown device type or an unknown capability gives 0.
            Assert.Equal(0, DVRCheckDeviceCaps(0x1234, DeviceCaps.LiveVideo));
            Assert.Equal(0, DVRCheckDeviceCaps((int)DEVICETYPE.XM5000, (DeviceCaps)999));
            DVRFreeLibrary();
            // After DVRFreeLibrary, detection returns ModuleNotLoaded, the version is 0 and
            // opening a connection returns the handle 0.
            Assert.Equal(DVRResult.ModuleNotLoaded, DVRDeviceAutoDetect(Site.Host, 8080, ref info));
            Assert.Equal(0u, DVRGetLibraryVersion());
            Assert.Equal(0, DVROpenConnection());
        }

        [Fact]
        public void Connection()
        {
            Assert.True(DVRInitLibrary(false));
            // Each open returns a distinct non-zero handle, and an unknown device type makes
            // DVROpenConnection2 return 0.
            int a = DVROpenConnection(), b = DVROpenConnection2((int)DEVICETYPE.VS3004);
            Assert.NotEqual(0, a);
            Assert.NotEqual(a, b);
            Assert.Equal(0, DVROpenConnection2(0x7777));
            var si = new DVRSiteInfo();
            // A handle that is open but not yet connected returns NoExistConnection.
            Assert.Equal(DVRResult.NoExistConnection, DVRGetSiteInfo(a, ref si));
            // An empty user name returns UserError.
            Assert.Equal(DVRResult.UserError, DVRConnectSite(a, Site.Host, Site.Port, "", "pw", 1000));
            AssertOk(DVRConnectSite(a, Site.Host, Site.Port, Site.User, "pw", 1000));
            // Connecting an already connected handle returns ExistsConnection.
            Assert.Equal(DVRResult.ExistsConnection, DVRConnectSite(a, Site.Host, Site.Port, Site.User, "pw", 1000));
            AssertOk(DVRSetCallbackFlag(a, CALLBACKFLAG_ASYNC));
            DVRSetInstallCode(a, 1, 2);
            Assert.Equal(1, DVRCheckSiteCaps(a, DeviceCaps.LiveVideo));
            // The never-connected handle b reports the same maximum speed as the VS3004 device
            // type it was opened with.
            Assert.Equal(DVRCheckDeviceCaps((int)DEVICETYPE.VS3004, DeviceCaps.SpeedMax), DVRCheckSiteCaps(b, DeviceCaps.SpeedMax));
            AssertOk(DVRDisconnectSite(a));
            Assert.Equal(DVRResult.NoExistConnection, DVRDisconnectSite(a));
            AssertOk(DVRCloseConnection(a));
            AssertOk(DVRCloseConnection(b));
            // Closing a handle a second time gives a result whose text is "Invalid Windows handle
            // value".
            Assert.Equal("Invalid Windows handle value", DVRResultToString(DVRCloseConnection(a)));
            DVRFreeLibrary();
        }

        [Fact]
        public void SiteAndCameraInformation()
        {
            using var site = new Site();
            var si = new DVRSiteInfo();
            AssertOk(DVRGetSiteInfo(site.Handle, ref si));
            Assert.Equal((248, Site.Host, Site.Port, 16), (si.cbSize, si.szHost, si.nPort, si.nCameraCount));
            // The bias is the negated local UTC offset in minutes, so a zone at UTC+2 gives −120.
            Assert.Equal(-(int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes, si.TimeZoneInfo.Bias);
            var ci = new DVRCameraInfo();
            AssertOk(DVRGetCameraInfo(site.Handle, 5, ref ci));
            // Camera index 5 is named "Camera 06" and maps to sensor bit 1 << 5.
            Assert.Equal(("Camera 06", 1 << 5), (ci.lpszPositionName, ci.dwSensorBit));
            uint status = 0;
            AssertOk(DVRGetCameraStatus(site.Handle, 5, ref status));
            AssertOk(DVRGetSiteStatus(site.Handle, ref status));
            Assert.Equal((uint)SITE_STAT_CONNECTED, status);
            var structure = new DVRSiteInfoStructure();
            AssertOk(DVRGetSiteInfoStructure(site.Handle, ref structure));
            // Camera 7 reports 30 fps at Quad resolution.
            Assert.Equal((30, (int)VideoResolutionType.Quad), (structure.DvrCameraInfo[7].nFrameRate, structure.DvrCameraInfo[7].nResolution));
            AssertOk(DVRGetHydChannelMask(site.Handle, out int count, out QuadDWORD mask));
            // 16 channels give a mask of 0xFFFF in the first word, one bit per channel.
            Assert.Equal((16, 0xFFFF), (count, mask.dwValue[0]));
            var hardware = new DVRHardwareInfo();
            AssertOk(DVRGetHardwareInfo(site.Handle, ref hardware));
            Assert.Equal((16, 16, 4, 4), (hardware.nCameraCount, hardware.nSensorCount, hardware.nRelayCount, hardware.nAudioCount));
            // Camera index 16 is one past the 16 cameras (0–15) and is rejected with InvalidParam.
            Assert.Equal(DVRResult.InvalidParam, DVRGetCameraInfo(site.Handle, 16, ref ci));
        }

        [Fact]
        public void ResultText()
        {
            Assert.Equal("Routine completed successfully", DVRResultToString(DVRResult.OK));
            foreach (DVRResult result in Enum.GetValues(typeof(DVRResult)))
                Assert.NotEqual("Unknown error!", DVRResultToString(result));
            Assert.Equal("Unknown error!", DVRResultToString((DVRResult)0x99));
        }

        [Fact]
        public void FixedSizesMatchTheStructs()
        {
            // The size constants must equal Marshal.SizeOf, so a change to either structure's
            // fields fails this check.
            Assert.Equal(SizeOf_DVRSiteInfo, Marshal.SizeOf<DVRSiteInfo>());
            Assert.Equal(SizeOf_DVRCameraInfo, Marshal.SizeOf<DVRCameraInfo>());
        }
    }
}
