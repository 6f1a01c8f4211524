using System;
using System.Runtime.InteropServices;
using Xunit;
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
            Assert.Equal(DVRResult.OK, DVRDeviceAutoDetect(Site.Host, 8080, ref info));
            Assert.Equal(60u, info.cbSize);
            Assert.Equal(8080, info.wPort);
            Assert.Equal((16, 4, 16, 4), (info.wVideoCount, info.wAudioCount, info.wSensorCount, info.wRelayCount));
            Assert.False(string.IsNullOrEmpty(info.szModelName));
            foreach (DEVICETYPE type in Enum.GetValues(typeof(DEVICETYPE)))
                Assert.Equal(type != DEVICETYPE.AutoDetect, DVRCheckDevice((int)type));
            Assert.False(DVRCheckDevice(0x1234));
            int min = DVRCheckDeviceCaps((int)DEVICETYPE.XM5000, DeviceCaps.SpeedMin);
            Assert.True(min > 0 && DVRCheckDeviceCaps((int)DEVICETYPE.XM5000, DeviceCaps.SpeedMax) > min);
            Assert.Equal(0, DVRCheckDeviceCaps(0x1234, DeviceCaps.LiveVideo));
            Assert.Equal(0, DVRCheckDeviceCaps((int)DEVICETYPE.XM5000, (DeviceCaps)999));
            DVRFreeLibrary();
            Assert.Equal(DVRResult.ModuleNotLoaded, DVRDeviceAutoDetect(Site.Host, 8080, ref info));
            Assert.Equal(0u, DVRGetLibraryVersion());
            Assert.Equal(0, DVROpenConnection());
        }

        [Fact]
        public void Connection()
        {
            Assert.True(DVRInitLibrary(false));
            int a = DVROpenConnection(), b = DVROpenConnection2((int)DEVICETYPE.VS3004);
            Assert.NotEqual(0, a);
            Assert.NotEqual(a, b);
            Assert.Equal(0, DVROpenConnection2(0x7777));
            Assert.Equal(DVRResult.UserError, DVRConnectSite(a, Site.Host, Site.Port, "", "pw", 1000));
            Assert.Equal(DVRResult.OK, DVRConnectSite(a, Site.Host, Site.Port, Site.User, "pw", 1000));
            Assert.Equal(DVRResult.ExistsConnection, DVRConnectSite(a, Site.Host, Site.Port, Site.User, "pw", 1000));
            Assert.Equal(DVRResult.OK, DVRSetCallbackFlag(a, CALLBACKFLAG_ASYNC));
            DVRSetInstallCode(a, 1, 2);
            Assert.Equal(1, DVRCheckSiteCaps(a, DeviceCaps.LiveVideo));
            Assert.Equal(DVRCheckDeviceCaps((int)DEVICETYPE.VS3004, DeviceCaps.SpeedMax), DVRCheckSiteCaps(b, DeviceCaps.SpeedMax));
            Assert.Equal(DVRResult.OK, DVRDisconnectSite(a));
            Assert.Equal(DVRResult.NoExistConnection, DVRDisconnectSite(a));
            Assert.Equal(DVRResult.OK, DVRCloseConnection(a));
            Assert.Equal(DVRResult.OK, DVRCloseConnection(b));
            Assert.Equal(DVRResult.InvalidHandle, DVRCloseConnection(a));
            DVRFreeLibrary();
        }

        [Fact]
        public void SiteAndCameraInformation()
        {
            using var site = new Site();
            var si = new DVRSiteInfo();
            Assert.Equal(DVRResult.OK, DVRGetSiteInfo(site.Handle, ref si));
            Assert.Equal((248, Site.Host, Site.Port, 16), (si.cbSize, si.szHost, si.nPort, si.nCameraCount));
            Assert.Equal(-(int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes, si.TimeZoneInfo.Bias);
            var ci = new DVRCameraInfo();
            Assert.Equal(DVRResult.OK, DVRGetCameraInfo(site.Handle, 5, ref ci));
            Assert.Equal(("Camera 06", 1 << 5), (ci.lpszPositionName, ci.dwSensorBit));
            uint status = 0;
            Assert.Equal(DVRResult.OK, DVRGetCameraStatus(site.Handle, 5, ref status));
            Assert.Equal(DVRResult.OK, DVRGetSiteStatus(site.Handle, ref status));
            Assert.Equal((uint)SITE_STAT_CONNECTED, status);
            var structure = new DVRSiteInfoStructure();
            Assert.Equal(DVRResult.OK, DVRGetSiteInfoStructure(site.Handle, ref structure));
            Assert.Equal((30, (int)VideoResolutionType.Quad), (structure.DvrCameraInfo[7].nFrameRate, structure.DvrCameraInfo[7].nResolution));
            Assert.Equal(DVRResult.OK, DVRGetHydChannelMask(site.Handle, out int count, out QuadDWORD mask));
            Assert.Equal((16, 0xFFFF), (count, mask.dwValue[0]));
            var hardware = new DVRHardwareInfo();
            Assert.Equal(DVRResult.OK, DVRGetHardwareInfo(site.Handle, ref hardware));
            Assert.Equal((16, 16, 4, 4), (hardware.nCameraCount, hardware.nSensorCount, hardware.nRelayCount, hardware.nAudioCount));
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
            Assert.Equal(SizeOf_DVRSiteInfo, Marshal.SizeOf<DVRSiteInfo>());
            Assert.Equal(SizeOf_DVRCameraInfo, Marshal.SizeOf<DVRCameraInfo>());
        }

        [Fact]
        public void UnknownHandleAndUnconnectedSite()
        {
            Assert.True(DVRInitLibrary(false));
            var si = new DVRSiteInfo();
            DVRResult result = DVRGetSiteInfo(12345, ref si);
            Assert.Equal(DVRResult.InvalidHandle, result);
            Assert.Equal("Invalid Windows handle value", DVRResultToString(result));
            int handle = DVROpenConnection();
            Assert.Equal(DVRResult.NoExistConnection, DVRGetSiteInfo(handle, ref si));
            DVRCloseConnection(handle);
            DVRFreeLibrary();
        }
    }
}
