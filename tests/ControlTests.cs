/*
 * Exercises remote control, alarm monitoring, remote setup sessions and log export against a
 * connected Site. Each test opens a Site with using so it is disposed at the end. The tests then
 * check each call with AssertOk or against an expected error code. Much of the checking depends on
 * state persisting within one connection: a relay switched on, a sensor fired or a setup value
 * applied is read back through a later call. Structures passed by pointer live in unmanaged memory
 * from Site.Alloc or Marshal.AllocHGlobal and are freed at the end of the test that allocated
 * them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using static EvlaVex.Tests.Site;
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
            AssertOk(DVRForceFullScreen(h, 3));
            AssertOk(DVRForceScreenDivision(h, DIVISION_9A, 0));
            // The DIVISION_9A constant is accepted, but the raw value 9 is rejected with
            // InvalidParam.
            Assert.Equal(DVRResult.InvalidParam, DVRForceScreenDivision(h, 9, 0));
            AssertOk(DVRForceIntensive(h, 3));
            AssertOk(DVRSetInstantRecordStatus(h, 3, true));
            AssertOk(DVRSetRelay(h, 2, true));
            // Relay status is a bitmask in which relay n sets bit n, so relay 2 is bit value 4:
            // the check expects 4 after switching it on and 0 after switching it off.
            AssertOk(DVRGetRelayStatus(h, ref bits));
            Assert.Equal(4u, bits & 4);
            AssertOk(DVRSetRelay(h, 2, false));
            AssertOk(DVRGetRelayStatus(h, ref bits));
            Assert.Equal(0u, bits & 4);
            // Relay 4 is rejected with InvalidParam, while relay 2 is accepted.
            Assert.Equal(DVRResult.InvalidParam, DVRSetRelay(h, 4, true));
            AssertOk(DVRSensorFire(h, 6, true));
            AssertOk(DVRGetSensorStatus(h, ref bits));
            // Sensor 6 maps to bit 1u << 6 (64) in the sensor status mask.
            Assert.Equal(1u << 6, bits & (1u << 6));
            var alarm = new DVRTransaction();
            // Firing sensor 6 makes alarm info available, and its CameraNum equals the sensor
            // number.
            AssertOk(DVRGetAlarmInfo(h, ref alarm));
            Assert.Equal(6, alarm.CameraNum);
            AssertOk(DVRSensorFire(h, 6, false));
            AssertOk(DVRGetSensorStatus(h, ref bits));
            Assert.Equal(0u, bits & (1u << 6));
            AssertOk(DVRControlDevice(h, CMD_DEVICESETUP_SET, "mode=night"));
            var text = new StringBuilder(256);
            // The GET overload writes into a StringBuilder with room for 256 characters and
            // returns the string stored by the SET call above.
            AssertOk(DVRControlDevice(h, CMD_DEVICESETUP_GET, text));
            Assert.Equal("mode=night", text.ToString());
            IntPtr buffer = Marshal.AllocHGlobal(64);
            // The raw overload writes ANSI text into the unmanaged buffer. "mode=night" is 10
            // characters plus a terminator, which is 11 bytes, so the 64-byte buffer succeeds and
            // the 10-byte length two lines below is rejected with InvalidParam.
            AssertOk(DVRQueryDevice(h, CMD_DEVICESETUP_GET, 64, buffer));
            Assert.Equal("mode=night", Marshal.PtrToStringAnsi(buffer));
            Assert.Equal(DVRResult.InvalidParam, DVRQueryDevice(h, CMD_DEVICESETUP_GET, 10, buffer));
            Marshal.FreeHGlobal(buffer);
        }

        [Fact]
        public void Alarms()
        {
            using var site = new Site();
            string dir = Directory.CreateTempSubdirectory().FullName, db = Path.Combine(dir, "alarms.csv");
            // The monitor listens on port 9100, stores alarm images in dir and appends a row per
            // alarm to the CSV at db. A second start while it runs returns AlreadyInUse.
            AssertOk(DVRAlarmMonitorStart(9100, dir, db, 0, 0));
            Assert.Equal(DVRResult.AlreadyInUse, DVRAlarmMonitorStart(9100, dir, db, 0, 0));
            // The time is taken before the sensor fires, so the event time must fall within two
            // seconds after it.
            DateTime fired = Site.Now();
            AssertOk(DVRSensorFire(site.Handle, 9, true));
            var alarm = new DVRTransaction();
            AssertOk(DVRGetAlarmInfo(site.Handle, ref alarm));
            // Sensor 9 reports camera 9, sensor 9 and the sensor alarm type.
            Assert.Equal((9, 9, ALARMTYPE_SENSOR), (alarm.CameraNum, alarm.SensorNum, alarm.AlarmType));
            Assert.InRange(Site.Time(alarm.EventTime), fired, fired.AddSeconds(2));
            // Exactly one JPEG is written to dir, and it starts with the FF D8 start-of-image
            // marker.
            string jpeg = Assert.Single(Directory.GetFiles(dir, "*.jpg"));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(jpeg)[..2]);
            // The CSV holds exactly one line, and that line contains the host, camera 9, sensor 9,
            // a 3 and the saved image's path in that order.
            Assert.Contains($",{Site.Host},9,9,3,{jpeg}", Assert.Single(File.ReadAllLines(db)));
            AssertOk(DVRAlarmMonitorStop());
            // Stopping an already stopped monitor returns NotStarted.
            Assert.Equal(DVRResult.NotStarted, DVRAlarmMonitorStop());
            AssertOk(DVRSensorFire(site.Handle, 9, false));
            // DVRSetTransactionID fills the unmanaged transaction with "TX-6", and the event time
            // it reports still lies in the window of the earlier sensor fire.
            IntPtr tagged = Site.Alloc(new DVRTransaction());
            AssertOk(DVRSetTransactionID(site.Handle, "TX-6", tagged));
            Assert.InRange(Site.Time(Marshal.PtrToStructure<DVRTransaction>(tagged).EventTime), fired, fired.AddSeconds(2));
            Marshal.FreeHGlobal(tagged);
        }

        static string CameraName(int handle, int camera)
        {
            // Reads the position name for a zero-based camera index through DVRGetCameraInfo and
            // asserts the call succeeded.
            var info = new DVRCameraInfo();
            AssertOk(DVRGetCameraInfo(handle, camera, ref info));
            return info.lpszPositionName;
        }

        [Fact]
        public void RemoteSetup()
        {
            using var site = new Site();
            int h = site.Handle, kind = (int)DVRSetupKind.DVRSetupKind_PositionName;
            // The argument and value structures go to unmanaged memory because DVRSetupSet takes
            // pointers, and their cbSize values (8 and 44) are set explicitly.
            IntPtr arg = Site.Alloc(new SetupArg_PositionName { cbSize = 8, nCameraNo = 2 }), name = Site.Alloc(new SetupValue_PositionName { cbSize = 44, szPositionName = "Loading dock east" });
            // A set outside a session returns NotStarted, so DVRSetupStart must come first.
            Assert.Equal(DVRResult.NotStarted, DVRSetupSet(h, kind, arg, name));
            AssertOk(DVRSetupStart(h));
            AssertOk(DVRSetupSet(h, kind, arg, name));
            AssertOk(DVRSetupEnd(h));
            // The session ended without DVRSetupApply, so camera 2 keeps its default name "Camera
            // 03", whose number is the index plus one.
            Assert.Equal("Camera 03", CameraName(h, 2));
            AssertOk(DVRSetupStart(h));
            AssertOk(DVRSetupSet(h, kind, arg, name));
            var frame = new SetupValue_FrameInfo { cbSize = 24, nFPS = 15, nSaveFPS = 5, nResolution = (int)VideoResolutionType.Half, nQuality = 3, nSensitivity = 4 };
            IntPtr frameArg = Site.Alloc(new SetupArg_FrameInfo { cbSize = 12, nCameraNo = 2 }), frameValue = Site.Alloc(frame);
            AssertOk(DVRSetupSet(h, (int)DVRSetupKind.DVRSetupKind_FrameInfo, frameArg, frameValue));
            // Apply commits both pending values before DVRSetupEnd closes the session.
            AssertOk(DVRSetupApply(h));
            AssertOk(DVRSetupEnd(h));
            // The stored name is cut to the first 14 characters of "Loading dock east" (17
            // characters).
            Assert.Equal("Loading dock e", CameraName(h, 2));
            var structure = new DVRSiteInfoStructure();
            AssertOk(DVRGetSiteInfoStructure(h, ref structure));
            // The applied frame info appears in the site structure: 15 fps, Half resolution read
            // back as 1, and quality 3.
            Assert.Equal((15, 1, 3), (structure.DvrCameraInfo[2].nFrameRate, structure.DvrCameraInfo[2].nResolution, structure.DvrCameraInfo[2].nQuality));
            AssertOk(DVRSetImageFormat(h, DVRImgFmtBITMAP));
            // At Half resolution camera 2's bitmap is 704 by 240, which compares with 352 by 240
            // at the default and 704 by 480 at Full in LiveTests.
            Assert.Equal((704, 240), LiveTests.BitmapSize(LiveTests.LiveImage(h, 2)));
            AssertOk(DVRSetupStart(h));
            IntPtr read = Site.Alloc(new SetupValue_FrameInfo());
            AssertOk(DVRSetupGet(h, (int)DVRSetupKind.DVRSetupKind_FrameInfo, frameArg, read));
            // Reading back in a new session returns exactly the FrameInfo structure that was
            // written.
            Assert.Equal(frame, Marshal.PtrToStructure<SetupValue_FrameInfo>(read));
            // Setup kind 30 is rejected with InvalidParam.
            Assert.Equal(DVRResult.InvalidParam, DVRSetupGet(h, 30, frameArg, read));
            Marshal.StructureToPtr(new SetupValue_PositionName { cbSize = 44, szPositionName = "Gate" }, name, false);
            AssertOk(DVRSetupSet(h, kind, arg, name));
            // After "Gate" is set, DVRSetupCommand with arguments 1 and 0 makes the next read
            // return the earlier 17-character name rather than "Gate".
            AssertOk(DVRSetupCommand(h, kind, 1, 0));
            AssertOk(DVRSetupGet(h, kind, arg, name));
            Assert.Equal("Loading dock east", Marshal.PtrToStructure<SetupValue_PositionName>(name).szPositionName);
            AssertOk(DVRSetupEnd(h));
            foreach (IntPtr p in new[] { arg, name, frameArg, frameValue, read })
                Marshal.FreeHGlobal(p);
        }

        [Fact]
        public void LogExport()
        {
            using var site = new Site();
            int h = site.Handle;
            // Switching relay 1 on gives the log a "relay on 1" entry to search for below.
            AssertOk(DVRSetRelay(h, 1, true));
            IntPtr read = Site.Alloc(new LogRead { cbSize = 8, RequestCount = 1000 }), readResult = Site.Alloc(new LogReadResult());
            // Reading before opening returns NotOpened.
            Assert.Equal(DVRResult.NotOpened, DVRLogExport(h, (int)LogCommand.Read, read, readResult));
            IntPtr open = Site.Alloc(new LogOpen { cbSize = 24, ExportDate = Site.Time(DateTime.Now) }), openResult = Site.Alloc(new LogOpenResult());
            AssertOk(DVRLogExport(h, (int)LogCommand.Open, open, openResult));
            // all is the record count for the default log type 0 on today's date, and it is used
            // below as the upper bound.
            int all = Marshal.PtrToStructure<LogOpenResult>(openResult).LogRecCount;
            Assert.Equal(DVRResult.AlreadyOpen, DVRLogExport(h, (int)LogCommand.Open, open, openResult));
            // One read requesting up to 1000 records returns LogRecNo equal to all, so every
            // record is delivered in this single read.
            AssertOk(DVRLogExport(h, (int)LogCommand.Read, read, readResult));
            LogReadResult result = Marshal.PtrToStructure<LogReadResult>(readResult);
            // The log text is read from LogBuffer as ANSI for LogSize bytes and is not assumed to
            // be null-terminated.
            string text = Marshal.PtrToStringAnsi(result.LogBuffer, result.LogSize);
            Assert.Equal(all, result.LogRecNo);
            Assert.Contains($"connect {Site.User}@{Site.Host}:{Site.Port}", text);
            Assert.Contains($"relay on 1 by {Site.User}", text);
            AssertOk(DVRLogExport(h, (int)LogCommand.Close, IntPtr.Zero, IntPtr.Zero));
            Marshal.StructureToPtr(new LogOpen { cbSize = 24, LogType = 1, ExportDate = Site.Time(DateTime.Now) }, open, false);
            AssertOk(DVRLogExport(h, (int)LogCommand.Open, open, openResult));
            // Log type 1 yields at least one record and fewer than the default type's count.
            Assert.InRange(Marshal.PtrToStructure<LogOpenResult>(openResult).LogRecCount, 1, all - 1);
            AssertOk(DVRLogExport(h, (int)LogCommand.Close, IntPtr.Zero, IntPtr.Zero));
            // Closing twice returns NotOpened.
            Assert.Equal(DVRResult.NotOpened, DVRLogExport(h, (int)LogCommand.Close, IntPtr.Zero, IntPtr.Zero));
            AssertOk(DVRSetRelay(h, 1, false));
            foreach (IntPtr p in new[] { read, readResult, open, openResult })
                Marshal.FreeHGlobal(p);
        }
    }
}
