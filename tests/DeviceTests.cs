/*
 * Tests pan-tilt control, voice chat, two-way audio through an external script and the
 * health-check report. The pan-tilt test checks that each move shifts the absolute position by the
 * speed it was given. It also checks that a preset restores a saved position and that a cleared
 * preset can no longer be used. The voice-chat test collects callback events in lists to check
 * delivered audio and the disconnect notification. Lock, capture and start calls are each paired
 * with an unlock or stop, and a repeated start or stop returns an error code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static EvlaVex.Tests.Site;
using static EvlaVex.ValvoniaDvrAPI;

namespace EvlaVex.Tests
{
    public class DeviceTests
    {
        static DVRAbsolutePTZ Position(int handle)
        {
            // cbSize must be 24 for the absolute-position query.
            var position = new DVRAbsolutePTZ { cbSize = 24 };
            AssertOk(DVRPanTiltAbsoluteGet(handle, ref position));
            return position;
        }

        [Fact]
        public void PanTilt()
        {
            using var site = new Site();
            // The minimum and maximum speeds come from the connected site's capabilities, and the
            // expected positions are computed from them.
            int h = site.Handle, min = DVRCheckSiteCaps(h, DeviceCaps.SpeedMin), max = DVRCheckSiteCaps(h, DeviceCaps.SpeedMax);
            AssertOk(DVRPanTiltLock(h));
            // A second lock on the same handle returns AlreadyInUse.
            Assert.Equal(DVRResult.AlreadyInUse, DVRPanTiltLock(h));
            AssertOk(DVRPanTiltEnableAsyncControl(h, true, 100));
            AssertOk(DVRPanTiltCameraSelect(h, 3));
            // dwSetFlag 1 | 2 sets pan and tilt only, so dwZoomPos 99 is ignored and zoom reads
            // back as 50.
            var set = new DVRAbsolutePTZ { cbSize = 24, dwSetFlag = 1 | 2, dwPanPos = 100, dwTiltPos = 40, dwZoomPos = 99 };
            AssertOk(DVRPanTiltAbsoluteSet(h, ref set));
            AssertOk(DVRPanTiltMove(h, PTZMoveDirection.MoveRight, max));
            AssertOk(DVRPanTiltMove(h, PTZMoveDirection.MoveUp, min));
            AssertOk(DVRPanTiltMove(h, PTZMoveDirection.Stop, 0));
            DVRAbsolutePTZ at = Position(h);
            // Each move adds its speed to the axis: pan is 100 + max after MoveRight and tilt is
            // 40 + min after MoveUp. The read-back flag is 0x0F.
            Assert.Equal((0x0F, 100u + (uint)max, 40u + (uint)min, 50u), (at.dwSetFlag, at.dwPanPos, at.dwTiltPos, at.dwZoomPos));
            // A speed above the site maximum is rejected with InvalidParam.
            Assert.Equal(DVRResult.InvalidParam, DVRPanTiltMove(h, PTZMoveDirection.MoveLeft, max + 1));
            AssertOk(DVRPanTiltSetPreset(h, 1));
            AssertOk(DVRPanTiltMove(h, PTZMoveDirection.MoveDownLeft, min));
            AssertOk(DVRPanTiltMovePreset(h, 1));
            // Recalling preset 1 undoes the down-left move and restores the pan position saved
            // before it.
            Assert.Equal(at.dwPanPos, Position(h).dwPanPos);
            AssertOk(DVRPanTiltClearPreset(h, 1));
            // A cleared preset is rejected with InvalidParam.
            Assert.Equal(DVRResult.InvalidParam, DVRPanTiltMovePreset(h, 1));
            AssertOk(DVRPanTiltSetSpeed(h, (int)PTZSpeedType.PTZSpeedZoomIn, 3, 4));
            AssertOk(DVRPanTiltZoomIn(h));
            AssertOk(DVRPanTiltZoomOut(h));
            AssertOk(DVRPanTiltFocusIn(h));
            AssertOk(DVRPanTiltFocusOut(h));
            AssertOk(DVRPanTiltIrisOpen(h));
            AssertOk(DVRPanTiltIrisClose(h));
            // Only the zoom calls move zoom: zoom in adds the 4 set for PTZSpeedZoomIn and zoom
            // out subtracts min. For example, min 1 gives 50 + 4 − 1 = 53.
            Assert.Equal(50u + 4 - min, Position(h).dwZoomPos);
            AssertOk(DVRPanTiltControlWiper(h, 3));
            AssertOk(DVRPanTiltControlLight(h, 3));
            AssertOk(DVRPanTiltControlTour(h, 3));
            AssertOk(DVRPanTiltUnLock(h));
            // Unlocking when not locked returns NotStarted.
            Assert.Equal(DVRResult.NotStarted, DVRPanTiltUnLock(h));
        }

        [Fact]
        public void VoiceChat()
        {
            using var site = new Site();
            int h = site.Handle;
            var received = new List<DVRVoiceChatRecvData>();
            var notified = new List<int>();
            VoiceChatCallBackDelegate callback = (handle, kind, data, custom) =>
            {
                // Notify events carry a DVRVoiceChatNotify, and every other event kind is read as
                // received audio data.
                if (kind == VoiceChatEvent.DVRVOICECHAT_EVENT_NOTIFY)
                    notified.Add(Marshal.PtrToStructure<DVRVoiceChatNotify>(data).NotifyID);
                else
                    received.Add(Marshal.PtrToStructure<DVRVoiceChatRecvData>(data));
            };
            // cbSize 440 and the Dummy arrays of 32 and 98 bytes must match the marshaled
            // structure layout.
            var open = new DVRVoiceChatOpenParam { cbSize = 440, callback = callback, szExternalModulePath = "", Dummy1 = new byte[32], Dummy2 = new byte[98] };
            AssertOk(DVRVoiceChatOpen(h, ref open));
            // Open fills the structure with 4 audio channels and a talk format of 8000 Hz with
            // block align 2.
            Assert.Equal((4, 8000u, 2), (open.nAudioChannelCount, open.TalkWaveFormat.nSamplesPerSec, (int)open.TalkWaveFormat.nBlockAlign));
            Assert.True(open.supportedAudioDeviceTypes.HasFlag(AudioDeviceType.DVRVOICECHATCAPS1_SUPPORT_CAPTURE_BOARD));
            var target = new DVRVoiceTarget(VoiceCaptureDeviceType.DVRVOICECHATTARGET_BOARD, 2);
            var capture = new DVRVoiceCaptureStartParam { cbSize = 32, CaptureTarget = target };
            AssertOk(DVRVoiceCaptureStart(h, ref capture));
            // The capture data arrives during DVRVoiceCaptureStart, so received[0] exists as soon
            // as the call returns and holds 16000 bytes at 8000 Hz.
            Assert.Equal((target, 16000u, 8000u), (received[0].CaptureTarget, received[0].dwAudioSize, received[0].CaptureWaveFormat.nSamplesPerSec));
            // Starting capture again on the same target returns AlreadyInUse.
            Assert.Equal(DVRResult.AlreadyInUse, DVRVoiceCaptureStart(h, ref capture));
            var stop = new DVRVoiceCaptureStopParam { cbSize = 32, CaptureTarget = target };
            AssertOk(DVRVoiceCaptureStop(h, ref stop));
            var listen = new DVRVoiceListenStartParam { cbSize = 32, ListenTarget = target };
            AssertOk(DVRVoiceListenStart(h, ref listen));
            var unlisten = new DVRVoiceListenStopParam { cbSize = 20 };
            AssertOk(DVRVoiceListenStop(h, ref unlisten));
            IntPtr pcm = Marshal.AllocHGlobal(320);
            var talk = new DVRVoiceTalkSendParam { cbSize = 48, TalkTarget = target, lpPCMData = pcm, dwPCMSize = 320 };
            AssertOk(DVRVoiceTalkSend(h, ref talk));
            talk.dwPCMSize = 319;
            // A PCM size of 319 bytes is rejected with InvalidParam, while 320 bytes is accepted.
            Assert.Equal(DVRResult.InvalidParam, DVRVoiceTalkSend(h, ref talk));
            Marshal.FreeHGlobal(pcm);
            AssertOk(DVRVoiceChatClose(h));
            // Closing produces exactly one notification, DISCONNECTED, and a second close returns
            // NotOpened.
            Assert.Equal((int)DVRVOICECHAT_NOTIFY_DISCONNECTED, Assert.Single(notified));
            Assert.Equal(DVRResult.NotOpened, DVRVoiceChatClose(h));
            // Keeps the delegate reachable until the end of the test, so the garbage collector
            // cannot collect it while native code may still call it.
            GC.KeepAlive(callback);
        }

        [Fact]
        public void TwowayAudio()
        {
            using var site = new Site();
            string dir = Directory.CreateTempSubdirectory().FullName, script = Path.Combine(dir, "talk.sh"), output = Path.Combine(dir, "args");
            // The script writes its first two arguments to output, then stays running for 30
            // seconds so that stop has a live process to end.
            File.WriteAllText(script, $"#!/bin/sh\necho \"$1 $2\" > '{output}'\nexec sleep 30\n");
            // The script needs the owner execute bit before it can be run as a program.
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // A directory path is rejected with InvalidParam.
            Assert.Equal(DVRResult.InvalidParam, DVRTwowayAudioStart(site.Handle, dir, 0));
            AssertOk(DVRTwowayAudioStart(site.Handle, script, 0));
            Assert.Equal(DVRResult.AlreadyInUse, DVRTwowayAudioStart(site.Handle, script, 0));
            // Polls up to 100 times at 50 ms, about 5 seconds, waiting for the script to write its
            // arguments.
            for (int i = 0; i < 100 && !File.Exists(output); i++)
                Thread.Sleep(50);
            // The script receives the site host and port as its two arguments.
            Assert.Equal($"{Site.Host} {Site.Port}", File.ReadAllText(output).Trim());
            AssertOk(DVRTwowayAudioStop(site.Handle));
            Assert.Equal(DVRResult.NotStarted, DVRTwowayAudioStop(site.Handle));
        }

        [Fact]
        public void HealthCheck()
        {
            using var site = new Site();
            // The start time is 59 seconds ago, so the report should cover about 60 seconds of
            // recording.
            SystemTime from = Site.Time(Site.Now().AddSeconds(-59));
            uint size = 0;
            // Run reports in size how large the result buffer must be.
            AssertOk(DVRHealthCheckRun(site.Handle, "dvr.local", 8000, "checker", "pw", ref from, ref size));
            var report = new StringBuilder((int)size);
            AssertOk(DVRHealthCheckGetResult(site.Handle, report, size));
            string text = report.ToString();
            // size counts the terminating null, so it is the text length plus one.
            Assert.Equal(size, (uint)text.Length + 1);
            Assert.Contains("dvr.local:8000 for checker", text);
            // 60 or 61 seconds allows for the 59-second window plus the time that passes before
            // the check runs.
            Assert.Matches(new Regex("Camera 16 .*recorded 6[01] seconds"), text);
            // A buffer one character short is rejected with InvalidParam.
            Assert.Equal(DVRResult.InvalidParam, DVRHealthCheckGetResult(site.Handle, report, size - 1));
            // Without a start time the report contains no "recorded 60/61 seconds" line.
            AssertOk(DVRHealthCheckRun(site.Handle, "dvr.local", 8000, "checker", "pw", IntPtr.Zero, ref size));
            report = new StringBuilder((int)size);
            AssertOk(DVRHealthCheckGetResult(site.Handle, report, size));
            Assert.DoesNotMatch(new Regex("recorded 6[01] seconds"), report.ToString());
        }
    }
}
