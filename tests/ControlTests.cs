using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using static EvlaVex.ValvoniaDvrAPI;

namespace EvlaVex.Tests
{
    public class ControlTests
    {
        [Fact]
        public void RemoteControl()
        {
            using var site = new Site();
            int h = site.Handle;
            uint bits = 0;
            Assert.Equal(DVRResult.OK, DVRForceFullScreen(h, 3));
            Assert.Equal(DVRResult.OK, DVRForceScreenDivision(h, DIVISION_9A, 0));
            Assert.Equal(DVRResult.InvalidParam, DVRForceScreenDivision(h, 9, 0));
            Assert.Equal(DVRResult.OK, DVRForceIntensive(h, 3));
            Assert.Equal(DVRResult.OK, DVRSetInstantRecordStatus(h, 3, true));
            Assert.Equal(DVRResult.OK, DVRSetRelay(h, 2, true));
            Assert.Equal(DVRResult.OK, DVRGetRelayStatus(h, ref bits));
            Assert.Equal(4u, bits & 4);
            Assert.Equal(DVRResult.OK, DVRSetRelay(h, 2, false));
            Assert.Equal(DVRResult.OK, DVRGetRelayStatus(h, ref bits));
            Assert.Equal(0u, bits & 4);
            Assert.Equal(DVRResult.InvalidParam, DVRSetRelay(h, 4, true));
            Assert.Equal(DVRResult.OK, DVRSensorFire(h, 6, true));
            Assert.Equal(DVRResult.OK, DVRGetSensorStatus(h, ref bits));
            Assert.Equal(1u << 6, bits & (1u << 6));
            var alarm = new DVRTransaction();
            Assert.Equal(DVRResult.OK, DVRGetAlarmInfo(h, ref alarm));
            Assert.Equal(6, alarm.CameraNum);
            Assert.Equal(DVRResult.OK, DVRSensorFire(h, 6, false));
            Assert.Equal(DVRResult.OK, DVRGetSensorStatus(h, ref bits));
            Assert.Equal(0u, bits & (1u << 6));
            Assert.Equal(DVRResult.OK, DVRControlDevice(h, CMD_DEVICESETUP_SET, "mode=night"));
            var text = new StringBuilder(256);
            Assert.Equal(DVRResult.OK, DVRControlDevice(h, CMD_DEVICESETUP_GET, text));
            Assert.Equal("mode=night", text.ToString());
            IntPtr buffer = Marshal.AllocHGlobal(64);
            Assert.Equal(DVRResult.OK, DVRQueryDevice(h, CMD_DEVICESETUP_GET, 64, buffer));
            Assert.Equal("mode=night", Marshal.PtrToStringAnsi(buffer));
            Assert.Equal(DVRResult.InvalidParam, DVRQueryDevice(h, CMD_DEVICESETUP_GET, 10, buffer));
            Marshal.FreeHGlobal(buffer);
        }

        [Fact]
        public void Alarms()
        {
            using var site = new Site();
            string dir = Directory.CreateTempSubdirectory().FullName, db = Path.Combine(dir, "alarms.csv");
            Assert.Equal(DVRResult.OK, DVRAlarmMonitorStart(9100, dir, db, 0, 0));
            Assert.Equal(DVRResult.AlreadyInUse, DVRAlarmMonitorStart(9100, dir, db, 0, 0));
            DateTime fired = Site.Now();
            Assert.Equal(DVRResult.OK, DVRSensorFire(site.Handle, 9, true));
            var alarm = new DVRTransaction();
            Assert.Equal(DVRResult.OK, DVRGetAlarmInfo(site.Handle, ref alarm));
            Assert.Equal((9, 9, ALARMTYPE_SENSOR), (alarm.CameraNum, alarm.SensorNum, alarm.AlarmType));
            Assert.InRange(Site.Time(alarm.EventTime), fired, fired.AddSeconds(2));
            string jpeg = Assert.Single(Directory.GetFiles(dir, "*.jpg"));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(jpeg)[..2]);
            Assert.Contains($",{Site.Host},9,9,3,{jpeg}", Assert.Single(File.ReadAllLines(db)));
            Assert.Equal(DVRResult.OK, DVRAlarmMonitorStop());
            Assert.Equal(DVRResult.NotStarted, DVRAlarmMonitorStop());
            Assert.Equal(DVRResult.OK, DVRSensorFire(site.Handle, 9, false));
            IntPtr tagged = Site.Alloc(new DVRTransaction());
            Assert.Equal(DVRResult.OK, DVRSetTransactionID(site.Handle, "TX-6", tagged));
            Assert.InRange(Site.Time(Marshal.PtrToStructure<DVRTransaction>(tagged).EventTime), fired, fired.AddSeconds(2));
            Marshal.FreeHGlobal(tagged);
        }

        static IntPtr NameArg(int camera) => Site.Alloc(new SetupArg_PositionName { cbSize = 8, nCameraNo = camera });

        static string CameraName(int handle, int camera)
        {
            var info = new DVRCameraInfo();
            Assert.Equal(DVRResult.OK, DVRGetCameraInfo(handle, camera, ref info));
            return info.lpszPositionName;
        }

        [Fact]
        public void RemoteSetup()
        {
            using var site = new Site();
            int h = site.Handle, kind = (int)DVRSetupKind.DVRSetupKind_PositionName;
            IntPtr arg = NameArg(2), name = Site.Alloc(new SetupValue_PositionName { cbSize = 44, szPositionName = "Loading dock east" });
            Assert.Equal(DVRResult.NotStarted, DVRSetupSet(h, kind, arg, name));
            Assert.Equal(DVRResult.OK, DVRSetupStart(h));
            Assert.Equal(DVRResult.OK, DVRSetupSet(h, kind, arg, name));
            Assert.Equal(DVRResult.OK, DVRSetupEnd(h));
            Assert.Equal("Camera 03", CameraName(h, 2));
            Assert.Equal(DVRResult.OK, DVRSetupStart(h));
            Assert.Equal(DVRResult.OK, DVRSetupSet(h, kind, arg, name));
            var frame = new SetupValue_FrameInfo { cbSize = 24, nFPS = 15, nSaveFPS = 5, nResolution = (int)VideoResolutionType.Half, nQuality = 3, nSensitivity = 4 };
            IntPtr frameArg = Site.Alloc(new SetupArg_FrameInfo { cbSize = 12, nCameraNo = 2 }), frameValue = Site.Alloc(frame);
            Assert.Equal(DVRResult.OK, DVRSetupSet(h, (int)DVRSetupKind.DVRSetupKind_FrameInfo, frameArg, frameValue));
            Assert.Equal(DVRResult.OK, DVRSetupApply(h));
            Assert.Equal(DVRResult.OK, DVRSetupEnd(h));
            Assert.Equal("Loading dock e", CameraName(h, 2));
            var structure = new DVRSiteInfoStructure();
            Assert.Equal(DVRResult.OK, DVRGetSiteInfoStructure(h, ref structure));
            Assert.Equal((15, 1, 3), (structure.DvrCameraInfo[2].nFrameRate, structure.DvrCameraInfo[2].nResolution, structure.DvrCameraInfo[2].nQuality));
            Assert.Equal(DVRResult.OK, DVRSetImageFormat(h, DVRImgFmtBITMAP));
            Assert.Equal((704, 240), LiveTests.BitmapSize(LiveTests.LiveImage(h, 2)));
            Assert.Equal(DVRResult.OK, DVRSetupStart(h));
            IntPtr read = Site.Alloc(new SetupValue_FrameInfo());
            Assert.Equal(DVRResult.OK, DVRSetupGet(h, (int)DVRSetupKind.DVRSetupKind_FrameInfo, frameArg, read));
            Assert.Equal(frame, Marshal.PtrToStructure<SetupValue_FrameInfo>(read));
            Assert.Equal(DVRResult.InvalidParam, DVRSetupGet(h, 30, frameArg, read));
            Assert.Equal(DVRResult.OK, DVRSetupEnd(h));
            foreach (IntPtr p in new[] { arg, name, frameArg, frameValue, read })
                Marshal.FreeHGlobal(p);
        }

        [Fact]
        public void SetupCommandAppliesOrRevertsOneKind()
        {
            using var site = new Site();
            int h = site.Handle, kind = (int)DVRSetupKind.DVRSetupKind_PositionName;
            IntPtr arg = NameArg(12), name = Site.Alloc(new SetupValue_PositionName { cbSize = 44, szPositionName = "Gate" });
            Assert.Equal(DVRResult.NotStarted, DVRSetupCommand(h, kind, 0, 0));
            Assert.Equal(DVRResult.OK, DVRSetupStart(h));
            Assert.Equal(DVRResult.OK, DVRSetupSet(h, kind, arg, name));
            Assert.Equal(DVRResult.OK, DVRSetupCommand(h, kind, 1, 0));
            Assert.Equal(DVRResult.OK, DVRSetupGet(h, kind, arg, name));
            Assert.Equal("Camera 13", Marshal.PtrToStructure<SetupValue_PositionName>(name).szPositionName);
            Assert.Equal(DVRResult.InvalidParam, DVRSetupCommand(h, kind, 0, 1234));
            Assert.Equal(DVRResult.OK, DVRSetupEnd(h));
            Marshal.FreeHGlobal(arg);
            Marshal.FreeHGlobal(name);
        }

        [Fact]
        public void LogExport()
        {
            using var site = new Site();
            int h = site.Handle;
            Assert.Equal(DVRResult.OK, DVRSetRelay(h, 1, true));
            IntPtr read = Site.Alloc(new LogRead { cbSize = 8, RequestCount = 1000 }), readResult = Site.Alloc(new LogReadResult());
            Assert.Equal(DVRResult.NotOpened, DVRLogExport(h, (int)LogCommand.Read, read, readResult));
            IntPtr open = Site.Alloc(new LogOpen { cbSize = 24, ExportDate = Site.Time(DateTime.Now) }), openResult = Site.Alloc(new LogOpenResult());
            Assert.Equal(DVRResult.OK, DVRLogExport(h, (int)LogCommand.Open, open, openResult));
            int all = Marshal.PtrToStructure<LogOpenResult>(openResult).LogRecCount;
            Assert.Equal(DVRResult.AlreadyOpen, DVRLogExport(h, (int)LogCommand.Open, open, openResult));
            Assert.Equal(DVRResult.OK, DVRLogExport(h, (int)LogCommand.Read, read, readResult));
            LogReadResult result = Marshal.PtrToStructure<LogReadResult>(readResult);
            string text = Marshal.PtrToStringAnsi(result.LogBuffer, result.LogSize);
            Assert.Equal(all, result.LogRecNo);
            Assert.Contains($"connect {Site.User}@{Site.Host}:{Site.Port}", text);
            Assert.Contains($"relay on 1 by {Site.User}", text);
            Assert.Equal(DVRResult.OK, DVRLogExport(h, (int)LogCommand.Close, IntPtr.Zero, IntPtr.Zero));
            Marshal.StructureToPtr(new LogOpen { cbSize = 24, LogType = 1, ExportDate = Site.Time(DateTime.Now) }, open, false);
            Assert.Equal(DVRResult.OK, DVRLogExport(h, (int)LogCommand.Open, open, openResult));
            Assert.InRange(Marshal.PtrToStructure<LogOpenResult>(openResult).LogRecCount, 1, all - 1);
            Assert.Equal(DVRResult.OK, DVRLogExport(h, (int)LogCommand.Close, IntPtr.Zero, IntPtr.Zero));
            Assert.Equal(DVRResult.NotOpened, DVRLogExport(h, (int)LogCommand.Close, IntPtr.Zero, IntPtr.Zero));
            Assert.Equal(DVRResult.OK, DVRSetRelay(h, 1, false));
            foreach (IntPtr p in new[] { read, readResult, open, openResult })
                Marshal.FreeHGlobal(p);
        }
    }
}
