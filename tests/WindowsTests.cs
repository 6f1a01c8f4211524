/*
 * Checks the Windows multimedia and messaging wrappers without opening a Site. It covers posting a
 * DVR message, playing a wave image from memory and from a file, and wave-in capture and wave-out
 * playback through their prepare, queue, reset and close steps. It also covers mixer line and
 * control queries and error text. Memory the native side holds is unmanaged or pinned and freed at
 * the end of each test, and callbacks log their messages so the order of WIM and WOM notifications
 * can be asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using static EvlaVex.Tests.Site;
using static EvlaVex.WinAPI;

namespace EvlaVex.Tests
{
    public class WindowsTests
    {
        /// <summary>
        /// 8000 samples a second of 16-bit mono: block align 2 bytes, so 16000 bytes a second. tag
        /// lets a test ask for a format other than PCM.
        /// </summary>
        static ValvoniaDvrAPI.WaveFormatEx Pcm(ushort tag = WAVE_FORMAT_PCM) => new ValvoniaDvrAPI.WaveFormatEx
        {
            wFormatTag = tag, nChannels = 1, nSamplesPerSec = 8000, nAvgBytesPerSec = 16000, nBlockAlign = 2, wBitsPerSample = 16
        };

        /// <summary>A RIFF/WAVE image: "RIFF", its size, "WAVE", a "fmt " chunk of Pcm(), a "data" chunk of 80 silent samples.</summary>
        static byte[] Wave() => [.. Convert.FromHexString("52494646C400000057415645666D74201000000001000100401F0000803E00000200100064617461A0000000"), .. new byte[160]];

        /// <summary>
        /// Marshalled size of WAVEHDR, passed as the header size to every prepare, queue and
        /// unprepare call.
        /// </summary>
        static readonly uint HeaderSize = (uint)Marshal.SizeOf<WAVEHDR>();

        [Fact]
        public void WindowMessageAndSound()
        {
            long lParam = 0;
            // Posting to window 0 fails and returns 0, while a nonzero window value succeeds.
            Assert.Equal(0, ValvoniaDvrAPI.PostMessage(0, ValvoniaDvrAPI.WM_DVR, 0, ref lParam));
            Assert.NotEqual(0, ValvoniaDvrAPI.PostMessage(0x1234, ValvoniaDvrAPI.WM_DVR, 0, ref lParam));
            byte[] wave = Wave();
            // Pinned so the address given to sndPlaySound stays fixed; SND_MEMORY makes it read
            // the image at that address.
            GCHandle pin = GCHandle.Alloc(wave, GCHandleType.Pinned);
            Assert.True(ValvoniaDvrAPI.sndPlaySound(pin.AddrOfPinnedObject(), (int)ValvoniaDvrAPI.SND.SND_MEMORY));
            // Changing one byte of the pinned image makes the same call fail.
            wave[20] = 3;
            Assert.False(ValvoniaDvrAPI.sndPlaySound(pin.AddrOfPinnedObject(), (int)ValvoniaDvrAPI.SND.SND_MEMORY));
            pin.Free();
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, Wave());
            // Without SND_MEMORY the pointer is a file name, passed as an ANSI string; SND_SYNC
            // returns only after playback.
            IntPtr name = Marshal.StringToHGlobalAnsi(file);
            Assert.True(ValvoniaDvrAPI.sndPlaySound(name, (int)ValvoniaDvrAPI.SND.SND_SYNC));
            Marshal.FreeHGlobal(name);
        }

        [Fact]
        public void AudioCapture()
        {
            var messages = new List<WaveInputMessage>();
            // Logs each message so the full sequence can be checked at the end.
            waveInProc callback = (handle, msg, instance, header, unused) => messages.Add(msg);
            var format = Pcm();
            int hwi = 0;
            AssertOk(waveInOpen(ref hwi, WAVE_MAPPER, ref format, callback, IntPtr.Zero, WaveOpenFlag.CALLBACK_FUNCTION));
            IntPtr data = Marshal.AllocHGlobal(1600), header = HeaderIn(data, 1600);
            // Queuing a buffer before it is prepared returns WAVERR_UNPREPARED.
            Assert.Equal(MMRESULT.WAVERR_UNPREPARED, waveInAddBuffer(hwi, header, HeaderSize));
            AssertOk(waveInPrepareHeader(hwi, header, HeaderSize));
            AssertOk(waveInAddBuffer(hwi, header, HeaderSize));
            AssertOk(waveInStart(hwi));
            // The header is read back from unmanaged memory, where the device updated it: by the
            // time start returns, all 1600 bytes are recorded and WHDR_DONE is set.
            WAVEHDR done = Marshal.PtrToStructure<WAVEHDR>(header);
            Assert.Equal(1600u, done.dwBytesRecorded);
            Assert.True(done.dwFlags.HasFlag(WaveHdrFlags.WHDR_DONE));
            // The second 16-bit sample is nonzero, so the buffer holds captured data.
            Assert.NotEqual(0, Marshal.ReadInt16(data, 2));
            AssertOk(waveInStop(hwi));
            // Queued again after stop, the buffer stays pending, so close returns
            // WAVERR_STILLPLAYING until reset hands it back, which sends the second WIM_DATA.
            AssertOk(waveInAddBuffer(hwi, header, HeaderSize));
            Assert.Equal(MMRESULT.WAVERR_STILLPLAYING, waveInClose(hwi));
            AssertOk(waveInReset(hwi));
            AssertOk(waveInUnprepareHeader(hwi, header, HeaderSize));
            AssertOk(waveInClose(hwi));
            Assert.Equal(new[] { WaveInputMessage.WIM_OPEN, WaveInputMessage.WIM_DATA, WaveInputMessage.WIM_DATA, WaveInputMessage.WIM_CLOSE }, messages);
            Marshal.FreeHGlobal(header);
            Marshal.FreeHGlobal(data);
            // Keeps the delegate alive until here; otherwise it could be collected while the
            // device still holds it as its callback.
            GC.KeepAlive(callback);
        }

        /// <summary>A header in unmanaged memory, which stays put while the device queues it.</summary>
        static IntPtr HeaderIn(IntPtr data, uint length)
        {
            // Only lpData and dwBufferLength are set and dwFlags starts at zero, so the header
            // begins unprepared.
            IntPtr header = Marshal.AllocHGlobal((int)HeaderSize);
            Marshal.StructureToPtr(new WAVEHDR { lpData = data, dwBufferLength = length }, header, false);
            return header;
        }

        [Fact]
        public void CaptureOpensOnlyPcmAndChecksHeaderSize()
        {
            // Tag 2 is not PCM, so open returns WAVERR_BADFORMAT; with CALLBACK_NULL no callback
            // is needed.
            var format = Pcm(2);
            int hwi = 0;
            Assert.Equal(MMRESULT.WAVERR_BADFORMAT, waveInOpen(ref hwi, 0, ref format, IntPtr.Zero, IntPtr.Zero, WaveOpenFlag.CALLBACK_NULL));
            format = Pcm();
            AssertOk(waveInOpen(ref hwi, 0, ref format, IntPtr.Zero, IntPtr.Zero, WaveOpenFlag.CALLBACK_NULL));
            var header = new WAVEHDR { lpData = Marshal.AllocHGlobal(64), dwBufferLength = 64 };
            // A header size 4 bytes short is refused with MMSYSERR_INVALPARAM.
            Assert.Equal(MMRESULT.MMSYSERR_INVALPARAM, waveInPrepareHeader(hwi, ref header, HeaderSize - 4));
            AssertOk(waveInClose(hwi));
            Marshal.FreeHGlobal(header.lpData);
        }

        [Fact]
        public void AudioPlayback()
        {
            var messages = new List<WaveOutMessage>();
            waveOutProc callback = (handle, msg, instance, header, unused) => messages.Add(msg);
            var format = Pcm();
            int hwo = 0;
            AssertOk(waveOutOpen(ref hwo, 0, ref format, callback, IntPtr.Zero, WaveOpenFlag.CALLBACK_FUNCTION));
            // Playback passes the header by ref, so flags set by the calls show in header, and
            // WHDR_DONE is already set right after write.
            var header = new WAVEHDR { lpData = Marshal.AllocHGlobal(320), dwBufferLength = 320 };
            Assert.Equal(MMRESULT.WAVERR_UNPREPARED, waveOutWrite(hwo, ref header, HeaderSize));
            AssertOk(waveOutPrepareHeader(hwo, ref header, HeaderSize));
            AssertOk(waveOutWrite(hwo, ref header, HeaderSize));
            Assert.True(header.dwFlags.HasFlag(WaveHdrFlags.WHDR_DONE));
            // The low word is the left channel and the high word the right, so left is 0x8000 and
            // right is 0x4000; reading back gives the same packed value.
            AssertOk(waveOutSetVolume(hwo, 0x40008000));
            uint volume = 0;
            AssertOk(waveOutGetVolume(hwo, ref volume));
            Assert.Equal(0x40008000u, volume);
            AssertOk(waveOutReset(hwo));
            AssertOk(waveOutUnrepareHeader(hwo, ref header, HeaderSize));
            AssertOk(waveOutClose(hwo));
            // There is only one WOM_DONE, because the single buffer had already finished and reset
            // had none to return.
            Assert.Equal(new[] { WaveOutMessage.WOM_OPEN, WaveOutMessage.WOM_DONE, WaveOutMessage.WOM_CLOSE }, messages);
            Marshal.FreeHGlobal(header.lpData);
            GC.KeepAlive(callback);
        }

        /// <summary>
        /// Sets StructSize on each query, since a short size is refused, and adds
        /// MIXER_OBJECTF_HMIXER so mixer is read as an open handle. The line is passed by value,
        /// and the filled copy is returned.
        /// </summary>
        static MIXERLINE Line(int mixer, uint query, MIXERLINE line)
        {
            line.StructSize = (uint)Marshal.SizeOf<MIXERLINE>();
            AssertOk(mixerGetLineInfo(mixer, ref line, MIXER_OBJECTF_HMIXER | query));
            return line;
        }

        [Fact]
        public void Mixer()
        {
            Assert.Equal(1u, mixerGetNumDevs());
            var caps = new MIXERCAPS();
            AssertOk(mixerGetDevCaps(0, ref caps, (uint)Marshal.SizeOf<MIXERCAPS>()));
            Assert.Equal(2u, caps.Destinations);
            int mixer = 0;
            AssertOk(mixerOpen(ref mixer, 0, IntPtr.Zero, IntPtr.Zero, MIXER_OBJECTF_MIXER));
            MIXERLINE speakers = Line(mixer, MIXER_GETLINEINFOF_COMPONENTTYPE, new MIXERLINE { ComponentType = MIXERLINE_COMPONENTTYPE.DST_SPEAKERS });
            Assert.Equal(2u, speakers.Controls);
            // control receives one MIXERCONTROL, and value holds one 4-byte setting.
            IntPtr control = Marshal.AllocHGlobal(Marshal.SizeOf<MIXERCONTROL>()), value = Marshal.AllocHGlobal(4);
            var controls = new MIXERLINECONTROLS
            {
                StructSize = (uint)Marshal.SizeOf<MIXERLINECONTROLS>(), LineID = speakers.LineID, ControlType = MIXERCONTROL_CONTROLTYPE.VOLUME,
                Controls = 1, MixerControlItemSize = (uint)Marshal.SizeOf<MIXERCONTROL>(), MixerControlArray = control
            };
            // ONEBYTYPE writes the speakers' single VOLUME control into control, and its range
            // tops out at 0xFFFF.
            AssertOk(mixerGetLineControls(mixer, ref controls, MIXER_OBJECTF_HMIXER | MIXER_GETLINECONTROLSF_ONEBYTYPE));
            MIXERCONTROL volume = Marshal.PtrToStructure<MIXERCONTROL>(control);
            Assert.Equal((MIXERCONTROL_CONTROLTYPE.VOLUME, 0xFFFFu), (volume.ControlType, volume.Bounds.UnsignedMaximum));
            var details = new MIXERCONTROLDETAILS
            {
                StructSize = (uint)Marshal.SizeOf<MIXERCONTROLDETAILS>(), ControlID = volume.ControlID, Channels = 1, DetailsItemSize = 4, DetailsPointer = value
            };
            // Writes 0x1234, then zeroes the buffer before reading back, so the 0x1234 that is
            // read must come from the mixer and not from the earlier write.
            Marshal.WriteInt32(value, 0x1234);
            AssertOk(mixerSetControlDetails(mixer, ref details, MIXER_OBJECTF_HMIXER | MIXER_SETCONTROLDETAILSF_VALUE));
            Marshal.WriteInt32(value, 0);
            AssertOk(mixerGetControlDetails(mixer, ref details, MIXER_OBJECTF_HMIXER | MIXER_GETCONTROLDETAILSF_VALUE));
            Assert.Equal(0x1234, Marshal.ReadInt32(value));
            // Source 0 of destination 1 is the microphone, with one control.
            MIXERLINE microphone = Line(mixer, MIXER_GETLINEINFOF_SOURCE, new MIXERLINE { Destination = 1, Source = 0 });
            Assert.Equal((MIXERLINE_COMPONENTTYPE.SRC_MICROPHONE, 1u), (microphone.ComponentType, microphone.Controls));
            AssertOk(mixerClose(mixer));
            Marshal.FreeHGlobal(control);
            Marshal.FreeHGlobal(value);
        }

        [Fact]
        public void MixerAnswersEachLineQueryAndChecksSizes()
        {
            int mixer = 0;
            AssertOk(mixerOpen(ref mixer, 0, IntPtr.Zero, IntPtr.Zero, MIXER_OBJECTF_MIXER));
            // Destination 1 is the wave-in line with one connected source; fetching it again by
            // LineID returns the same name.
            MIXERLINE wavein = Line(mixer, MIXER_GETLINEINFOF_DESTINATION, new MIXERLINE { Destination = 1 });
            Assert.Equal((MIXERLINE_COMPONENTTYPE.DST_WAVEIN, 1u), (wavein.ComponentType, wavein.Connections));
            Assert.Equal(wavein.Name, Line(mixer, MIXER_GETLINEINFOF_LINEID, new MIXERLINE { LineID = wavein.LineID }).Name);
            // A query by target type WAVEOUT finds the speakers destination.
            var byTarget = new MIXERLINE();
            byTarget.Target.Type = MIXERLINE_TARGETTYPE.WAVEOUT;
            Assert.Equal(MIXERLINE_COMPONENTTYPE.DST_SPEAKERS, Line(mixer, MIXER_GETLINEINFOF_TARGETTYPE, byTarget).ComponentType);
            // A StructSize 4 bytes short is refused with MMSYSERR_INVALPARAM.
            var line = new MIXERLINE { StructSize = (uint)Marshal.SizeOf<MIXERLINE>() - 4 };
            Assert.Equal(MMRESULT.MMSYSERR_INVALPARAM, mixerGetLineInfo(mixer, ref line, MIXER_OBJECTF_HMIXER));
            AssertOk(mixerClose(mixer));
        }

        [Fact]
        public void ErrorText()
        {
            // This overload returns the text as a string, while the next call fills a caller
            // buffer of Capacity characters.
            Assert.Contains("format", waveOutGetErrorText(MMRESULT.WAVERR_BADFORMAT));
            var text = new StringBuilder(256);
            AssertOk(waveOutGetErrorText(MMRESULT.MMSYSERR_INVALHANDLE, text, (uint)text.Capacity));
            Assert.Contains("handle", text.ToString());
            // Every defined MMRESULT has its own text; only an undefined code such as 99 gets the
            // failure sentence.
            foreach (MMRESULT code in Enum.GetValues(typeof(MMRESULT)))
                Assert.NotEqual("waveOutGetErrorText failed.", waveOutGetErrorText(code));
            Assert.Equal("waveOutGetErrorText failed.", waveOutGetErrorText((MMRESULT)99));
            long lParam = 0;
            // Posting to window 0 fails and sets the last error to 1400, the Win32 invalid window
            // handle code.
            ValvoniaDvrAPI.PostMessage(0, ValvoniaDvrAPI.WM_DVR, 0, ref lParam);
            Assert.Equal(1400u, GetLastError());
        }
    }
}
