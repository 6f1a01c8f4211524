using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static EvlaVex.ValvoniaDvrAPI;

namespace EvlaVex.Tests
{
    public class DeviceTests
    {
        static DVRAbsolutePTZ Position(int handle)
        {
            var position = new DVRAbsolutePTZ { cbSize = 24 };
            Assert.Equal(DVRResult.OK, DVRPanTiltAbsoluteGet(handle, ref position));
            return position;
        }

        [Fact]
        public void PanTilt()
        {
            using var site = new Site();
            int h = site.Handle, min = DVRCheckSiteCaps(h, DeviceCaps.SpeedMin), max = DVRCheckSiteCaps(h, DeviceCaps.SpeedMax);
            Assert.Equal(DVRResult.OK, DVRPanTiltLock(h));
            Assert.Equal(DVRResult.AlreadyInUse, DVRPanTiltLock(h));
            Assert.Equal(DVRResult.OK, DVRPanTiltEnableAsyncControl(h, true, 100));
            Assert.Equal(DVRResult.OK, DVRPanTiltCameraSelect(h, 3));
            var set = new DVRAbsolutePTZ { cbSize = 24, dwSetFlag = 1 | 2, dwPanPos = 100, dwTiltPos = 40, dwZoomPos = 99 };
            Assert.Equal(DVRResult.OK, DVRPanTiltAbsoluteSet(h, ref set));
            Assert.Equal(DVRResult.OK, DVRPanTiltMove(h, PTZMoveDirection.MoveRight, max));
            Assert.Equal(DVRResult.OK, DVRPanTiltMove(h, PTZMoveDirection.MoveUp, min));
            Assert.Equal(DVRResult.OK, DVRPanTiltMove(h, PTZMoveDirection.Stop, 0));
            DVRAbsolutePTZ at = Position(h);
            Assert.Equal((0x0F, 100u + (uint)max, 40u + (uint)min, 50u), (at.dwSetFlag, at.dwPanPos, at.dwTiltPos, at.dwZoomPos));
            Assert.Equal(DVRResult.InvalidParam, DVRPanTiltMove(h, PTZMoveDirection.MoveLeft, max + 1));
            Assert.Equal(DVRResult.OK, DVRPanTiltSetPreset(h, 1));
            Assert.Equal(DVRResult.OK, DVRPanTiltMove(h, PTZMoveDirection.MoveDownLeft, min));
            Assert.Equal(DVRResult.OK, DVRPanTiltMovePreset(h, 1));
            Assert.Equal(at.dwPanPos, Position(h).dwPanPos);
            Assert.Equal(DVRResult.OK, DVRPanTiltClearPreset(h, 1));
            Assert.Equal(DVRResult.InvalidParam, DVRPanTiltMovePreset(h, 1));
            Assert.Equal(DVRResult.OK, DVRPanTiltSetSpeed(h, (int)PTZSpeedType.PTZSpeedZoomIn, 3, 4));
            Assert.Equal(DVRResult.OK, DVRPanTiltZoomIn(h));
            Assert.Equal(DVRResult.OK, DVRPanTiltZoomOut(h));
            Assert.Equal(DVRResult.OK, DVRPanTiltFocusIn(h));
            Assert.Equal(DVRResult.OK, DVRPanTiltFocusOut(h));
            Assert.Equal(DVRResult.OK, DVRPanTiltIrisOpen(h));
            Assert.Equal(DVRResult.OK, DVRPanTiltIrisClose(h));
            Assert.Equal(50u + 4 - min, Position(h).dwZoomPos);
            Assert.Equal(DVRResult.OK, DVRPanTiltControlWiper(h, 3));
            Assert.Equal(DVRResult.OK, DVRPanTiltControlLight(h, 3));
            Assert.Equal(DVRResult.OK, DVRPanTiltControlTour(h, 3));
            Assert.Equal(DVRResult.OK, DVRPanTiltUnLock(h));
            Assert.Equal(DVRResult.NotStarted, DVRPanTiltUnLock(h));
        }

        [Fact]
        public void PanTiltLockKeepsOtherHandlesOut()
        {
            using var site = new Site();
            int other = DVROpenConnection();
            Assert.Equal(DVRResult.OK, DVRConnectSite(other, Site.Host, Site.Port, "guest", "pw", 1000));
            Assert.Equal(DVRResult.OK, DVRPanTiltLock(site.Handle));
            Assert.Equal(DVRResult.AlreadyInUse, DVRPanTiltZoomIn(other));
            Assert.Equal(DVRResult.AlreadyInUse, DVRPanTiltLock(other));
            Assert.Equal(DVRResult.OK, DVRPanTiltUnLock(site.Handle));
            Assert.Equal(DVRResult.OK, DVRPanTiltZoomIn(other));
        }

        [Fact]
        public void VoiceChat()
        {
            using var site = new Site();
            int h = site.Handle;
            var received = new List<(DVRVoiceTarget, uint, short)>();
            var notified = new List<int>();
            VoiceChatCallBackDelegate callback = (handle, kind, data, custom) =>
            {
                if (kind == VoiceChatEvent.DVRVOICECHAT_EVENT_NOTIFY)
                {
                    notified.Add(Marshal.PtrToStructure<DVRVoiceChatNotify>(data).NotifyID);
                    return;
                }
                var recv = Marshal.PtrToStructure<DVRVoiceChatRecvData>(data);
                received.Add((recv.CaptureTarget, recv.dwAudioSize, recv.CaptureWaveFormat.wBitsPerSample == 16 ? (short)recv.CaptureWaveFormat.nSamplesPerSec : (short)0));
            };
            var open = new DVRVoiceChatOpenParam { cbSize = 440, callback = callback, szExternalModulePath = "", Dummy1 = new byte[32], Dummy2 = new byte[98] };
            Assert.Equal(DVRResult.OK, DVRVoiceChatOpen(h, ref open));
            Assert.Equal((4, 8000u, 2), (open.nAudioChannelCount, open.TalkWaveFormat.nSamplesPerSec, (int)open.TalkWaveFormat.nBlockAlign));
            Assert.True(open.supportedAudioDeviceTypes.HasFlag(AudioDeviceType.DVRVOICECHATCAPS1_SUPPORT_CAPTURE_BOARD));
            var target = new DVRVoiceTarget(VoiceCaptureDeviceType.DVRVOICECHATTARGET_BOARD, 2);
            var capture = new DVRVoiceCaptureStartParam { cbSize = 32, CaptureTarget = target };
            Assert.Equal(DVRResult.OK, DVRVoiceCaptureStart(h, ref capture));
            Assert.Equal((target, 16000u, (short)8000), Assert.Single(received));
            Assert.Equal(DVRResult.AlreadyInUse, DVRVoiceCaptureStart(h, ref capture));
            var stop = new DVRVoiceCaptureStopParam { cbSize = 32, CaptureTarget = target };
            Assert.Equal(DVRResult.OK, DVRVoiceCaptureStop(h, ref stop));
            var listen = new DVRVoiceListenStartParam { cbSize = 32, ListenTarget = target };
            Assert.Equal(DVRResult.OK, DVRVoiceListenStart(h, ref listen));
            var unlisten = new DVRVoiceListenStopParam { cbSize = 20 };
            Assert.Equal(DVRResult.OK, DVRVoiceListenStop(h, ref unlisten));
            IntPtr pcm = Marshal.AllocHGlobal(320);
            var talk = new DVRVoiceTalkSendParam { cbSize = 48, TalkTarget = target, lpPCMData = pcm, dwPCMSize = 320 };
            Assert.Equal(DVRResult.OK, DVRVoiceTalkSend(h, ref talk));
            talk.dwPCMSize = 319;
            Assert.Equal(DVRResult.InvalidParam, DVRVoiceTalkSend(h, ref talk));
            Marshal.FreeHGlobal(pcm);
            Assert.Equal(DVRResult.OK, DVRVoiceChatClose(h));
            Assert.Equal((int)DVRVOICECHAT_NOTIFY_DISCONNECTED, Assert.Single(notified));
            Assert.Equal(DVRResult.NotOpened, DVRVoiceChatClose(h));
            GC.KeepAlive(callback);
        }

        [Fact]
        public void TwowayAudio()
        {
            using var site = new Site();
            string dir = Directory.CreateTempSubdirectory().FullName, script = Path.Combine(dir, "talk.sh"), output = Path.Combine(dir, "args");
            File.WriteAllText(script, $"#!/bin/sh\necho \"$1 $2\" > '{output}'\nexec sleep 30\n");
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            Assert.Equal(DVRResult.InvalidParam, DVRTwowayAudioStart(site.Handle, dir, 0));
            Assert.Equal(DVRResult.OK, DVRTwowayAudioStart(site.Handle, script, 0));
            Assert.Equal(DVRResult.AlreadyInUse, DVRTwowayAudioStart(site.Handle, script, 0));
            for (int i = 0; i < 100 && !File.Exists(output); i++)
                Thread.Sleep(50);
            Assert.Equal($"{Site.Host} {Site.Port}", File.ReadAllText(output).Trim());
            Assert.Equal(DVRResult.OK, DVRTwowayAudioStop(site.Handle));
            Assert.Equal(DVRResult.NotStarted, DVRTwowayAudioStop(site.Handle));
        }

        [Fact]
        public void HealthCheck()
        {
            using var site = new Site();
            SystemTime from = Site.Time(Site.Now().AddSeconds(-59));
            uint size = 0;
            Assert.Equal(DVRResult.OK, DVRHealthCheckRun(site.Handle, "dvr.local", 8000, "checker", "pw", ref from, ref size));
            var report = new StringBuilder((int)size);
            Assert.Equal(DVRResult.OK, DVRHealthCheckGetResult(site.Handle, report, size));
            string text = report.ToString();
            Assert.Equal(size, (uint)text.Length + 1);
            Assert.Contains("dvr.local:8000 for checker", text);
            Assert.Matches(new Regex("Camera 16 .*recorded 6[01] seconds"), text);
            Assert.Equal(DVRResult.InvalidParam, DVRHealthCheckGetResult(site.Handle, report, size - 1));
            Assert.Equal(DVRResult.OK, DVRHealthCheckRun(site.Handle, "dvr.local", 8000, "checker", "pw", IntPtr.Zero, ref size));
            report = new StringBuilder((int)size);
            Assert.Equal(DVRResult.OK, DVRHealthCheckGetResult(site.Handle, report, size));
            Assert.DoesNotMatch(new Regex("recorded 6[01] seconds"), report.ToString());
            Assert.Equal(DVRResult.UserError, DVRHealthCheckRun(site.Handle, "dvr.local", 8000, "", "pw", IntPtr.Zero, ref size));
        }
    }
}
