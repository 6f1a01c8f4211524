/*
 * Runs the recorder's search calls end to end: each test builds a Site, opens a search limited by
 * a camera mask, places it with a first call, then steps, fetches or queries from that position.
 * Results come back in ref structs whose SystemTime fields Site.Time turns into DateTime values,
 * so expected times come from Site.Now, which has no fraction of a second. The search handle keeps
 * its position between calls, so the order of steps in each test decides what the later asserts
 * expect.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using static EvlaVex.Tests.Site;
using static EvlaVex.ValvoniaDvrAPI;

namespace EvlaVex.Tests
{
    public class SearchTests
    {
        [Fact]
        public void RecordedImageSearch()
        {
            using var site = new Site();
            // Bit n of the mask selects camera n: 1 << 4 is 16, and the first result reports
            // camera 4.
            int search = site.OpenSearch(1 << 4);
            // Ten minutes back, cut to the whole second, so it survives the round trip through
            // SystemTime unchanged.
            DateTime when = Site.Now().AddMinutes(-10);
            SystemTime time = Site.Time(when);
            var result = new DVRSearchResult();
            // With false the search starts at the given time and looks forward; the second test
            // shows that true looks earlier instead.
            AssertOk(DVRSearchFirst(search, ref time, false, ref result));
            Assert.Equal((4, when, 352, 240), (result.nCamera, Site.Time(result.SearchTime), (int)result.wWidth, (int)result.wHeight));
            // Next steps by whole seconds: false moves 5 forward, then true moves 2 back, so the
            // position ends at when + 3 seconds.
            AssertOk(DVRSearchNext(search, false, 5, ref result));
            AssertOk(DVRSearchNext(search, true, 2, ref result));
            Assert.Equal(when.AddSeconds(3), Site.Time(result.SearchTime));
            // dwImageSize from the last result sizes the buffer exactly; the second test shows
            // that one byte less is refused.
            var image = new byte[result.dwImageSize];
            AssertOk(DVRSearchGetImage(search, 4, image, image.Length));
            // The fetched image begins with the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, image[..2]);
            // The rectangle covers the whole 352 x 240 frame.
            var rect = new RECT { Right = 352, Bottom = 240 };
            AssertOk(DVRSearchDrawImage(search, 4, 0, ref rect));
            // The new transfer resolution reads back as 2 but only shows in the next frame
            // fetched: one step forward gives 704 x 480, twice the earlier width and height.
            AssertOk(DVRSearchSetTransResolution(search, 4, (int)VideoResolutionType.Full));
            int resolution = 0;
            AssertOk(DVRSearchGetTransResolution(search, 4, ref resolution));
            AssertOk(DVRSearchNext(search, false, 1, ref result));
            Assert.Equal((2, 704, 480), (resolution, (int)result.wWidth, (int)result.wHeight));
            // FirstEx starts again at time rather than at the current position, so one step
            // forward lands at when + 1 second.
            var option = new DVRSearchOption { cbSize = 28, SearchTime = time, VideoFormat = SearchFormat.FORCE_RGB24 };
            var ex = new DVRSearchResultEx();
            AssertOk(DVRSearchFirstEx(search, ref option, false, ref ex));
            // Forcing RGB24 means 3 bytes per pixel, so the decoded frame is 704 * 480 * 3 =
            // 1,013,760 bytes.
            Assert.Equal((ValvoniaDvrDecAPI.FOURCC_RGB24, 704u * 480 * 3, 16u + 704 * 480 * 2), (ex.DecFourCC, ex.DecFrameSize, ex.EncFrameSize));
            AssertOk(DVRSearchNextEx(search, false, 1, ref ex));
            Assert.Equal(when.AddSeconds(1), Site.Time(ex.Result.SearchTime));
            int month = 0;
            // Bit d - 1 of the month mask marks day d as recorded. On the 15th, bit 14 must be
            // set, and shifting right by 15 must leave 0, so no later day is marked.
            AssertOk(DVRSearchGetStatusInMonth(search, DateTime.Now.Year, DateTime.Now.Month, ref month));
            Assert.NotEqual(0, month & (1 << (DateTime.Now.Day - 1)));
            Assert.Equal(0, month >> DateTime.Now.Day);
            // Day status fills 24 bytes, one per hour, in unmanaged memory; bit 0 of the byte at
            // when's hour marks that hour as recorded.
            IntPtr hours = Marshal.AllocHGlobal(24);
            AssertOk(DVRSearchGetStatusInDay(search, when.Year, when.Month, when.Day, hours));
            Assert.Equal(1, Marshal.ReadByte(hours, when.Hour) & 1);
            Marshal.FreeHGlobal(hours);
            // A transaction ID set now is found again by searching for it, padded with null
            // characters to 128 characters; the match lies within the last two seconds.
            AssertOk(DVRSetTransactionID(site.Handle, "TX-7", IntPtr.Zero));
            var tid = new TIDSearch { SearchTID = "TX-7".PadRight(128, '\0').ToCharArray(), SearchTime = Site.Time(DateTime.Now) };
            AssertOk(DVRSearchTransactionID(search, tid, ref result));
            Assert.InRange(Site.Time(result.SearchTime), Site.Now().AddSeconds(-2), Site.Now());
            // After close the handle is no longer valid, so a second close returns InvalidHandle.
            AssertOk(DVRSearchClose(search));
            Assert.Equal(DVRResult.InvalidHandle, DVRSearchClose(search));
        }

        [Fact]
        public void SearchRefusesTimesOutsideTheRecordingAndSmallBuffers()
        {
            using var site = new Site();
            int search = site.OpenSearch(1);
            SystemTime future = Site.Time(DateTime.Now.AddHours(1)), early = Site.Time(DateTime.Now.AddYears(-1));
            var result = new DVRSearchResult();
            // Next before any First has no position to step from and returns NotStarted.
            Assert.Equal(DVRResult.NotStarted, DVRSearchNext(search, false, 1, ref result));
            // An hour ahead there is nothing recorded from that time forward.
            Assert.Equal(DVRResult.SearchNoFile, DVRSearchFirst(search, ref future, false, ref result));
            // A year back, looking earlier finds nothing, but looking forward lands on the oldest
            // recording, at midnight 30 days ago.
            Assert.Equal(DVRResult.SearchNoFile, DVRSearchFirst(search, ref early, true, ref result));
            AssertOk(DVRSearchFirst(search, ref early, false, ref result));
            Assert.Equal(DateTime.Today.AddDays(-30), Site.Time(result.SearchTime));
            // Stepping back from the oldest frame returns SearchSeekTime.
            Assert.Equal(DVRResult.SearchSeekTime, DVRSearchNext(search, true, 1, ref result));
            // A buffer one byte short of dwImageSize is refused. Camera 1 is refused even with a
            // full buffer, since mask 1 selects only camera 0.
            Assert.Equal(DVRResult.InvalidParam, DVRSearchGetImage(search, 0, new byte[result.dwImageSize - 1], result.dwImageSize - 1));
            Assert.Equal(DVRResult.InvalidParam, DVRSearchGetImage(search, 1, new byte[result.dwImageSize], result.dwImageSize));
        }

        [Fact]
        public void EventBoundsAroundAnAlarm()
        {
            using var site = new Site();
            // Bit 14 selects camera 14, matching sensor 14 fired below.
            int search = site.OpenSearch(1 << 14);
            DateTime before = Site.Now();
            // Firing sensor 14 raises an alarm, and its EventTime is where the search starts.
            AssertOk(DVRSensorFire(site.Handle, 14, true));
            var alarm = new DVRTransaction();
            AssertOk(DVRGetAlarmInfo(site.Handle, ref alarm));
            SystemTime time = alarm.EventTime;
            var result = new DVRSearchResult();
            AssertOk(DVRSearchFirst(search, ref time, false, ref result));
            Assert.Equal(((int)EventType.Sensor, 14), (result.nRecordType, result.nSensorNo));
            // StartOfEvent moves back to the event's first frame, 5 seconds before the alarm,
            // which is marked as pre-alarm recording.
            AssertOk(DVRSearchStartOfEvent(search, ref result));
            Assert.Equal(Site.Time(time).AddSeconds(-5), Site.Time(result.SearchTime));
            Assert.Equal((int)EventType.SensorPreAlarm, result.nRecordType);
            // The sensor is still active, so the event's end falls between before and the current
            // second.
            AssertOk(DVRSearchEndOfEvent(search, ref result));
            Assert.InRange(Site.Time(result.SearchTime), before, Site.Now());
            AssertOk(DVRSensorFire(site.Handle, 14, false));
            // An hour before the alarm there is no event, so StartOfEvent returns SearchNoFile.
            time = Site.Time(before.AddHours(-1));
            AssertOk(DVRSearchFirst(search, ref time, false, ref result));
            Assert.Equal(DVRResult.SearchNoFile, DVRSearchStartOfEvent(search, ref result));
        }

        [Fact]
        public void EventClipSearch()
        {
            using var site = new Site();
            int search = site.OpenSearch(1);
            AssertOk(DVRSensorFire(site.Handle, 11, true));
            SystemTime from = Site.Time(DateTime.Now.AddMinutes(-1)), to = Site.Time(DateTime.Now.AddMinutes(1));
            var clip = new DVRIndexClipData();
            var status = ClipSearchStatus.Searching;
            // ClipFirst sets status to Find when it returned a clip in clip, and to Finish when
            // none is left. The loop keeps the clip with event number 11 and asks for the next one
            // until Finish.
            AssertOk(DVRSearchClipFirst(search, ref from, ref to, (int)EventType.All, ref clip, ref status));
            var found = new DVRIndexClipData();
            while (status == ClipSearchStatus.Find)
            {
                if (clip.nEventNum == 11)
                    found = clip;
                AssertOk(DVRSearchClipNext(search, ref clip, ref status));
            }
            Assert.Equal(ClipSearchStatus.Finish, status);
            // If no clip matched, found stays zeroed and these checks fail. The matching clip has
            // 16 frames and a post-alarm span of 10 seconds.
            Assert.Equal((11, 16), (found.nReserved, found.nTotalFrames));
            Assert.Equal(Site.Time(found.PostBegin).AddSeconds(10), Site.Time(found.PostEnd));
            var frame = new DVRSearchResult();
            // Frame indexes run from 0 to 15: index 5 gives a frame at PostBegin from camera 11,
            // and index 16 is past the end and refused.
            AssertOk(DVRSearchClipData(search, found.nIndexID, 5, ref frame));
            Assert.Equal((11, found.PostBegin, (int)EventType.Sensor), (frame.nCamera, frame.SearchTime, frame.nRecordType));
            Assert.Equal(DVRResult.InvalidParam, DVRSearchClipData(search, found.nIndexID, 16, ref frame));
            // Only a sensor fired, so a motion-only search finishes at once.
            AssertOk(DVRSearchClipFirst(search, ref from, ref to, (int)EventType.Motion, ref clip, ref status));
            Assert.Equal(ClipSearchStatus.Finish, status);
            AssertOk(DVRSensorFire(site.Handle, 11, false));
        }

        [Fact]
        public void RecordedAudioSearch()
        {
            using var site = new Site();
            int search = site.OpenSearch(1);
            DateTime when = Site.Now().AddSeconds(-30);
            SystemTime time = Site.Time(when);
            var audio = new DVRSearchAudioResult();
            // At 8000 samples a second, 16-bit mono, one second of audio is 16000 bytes, which
            // matches EndTime at when + 1 second.
            AssertOk(DVRSearchFirstAudio(search, 1, ref time, ref audio));
            Assert.Equal((1, 16000, when.AddSeconds(1)), (audio.Channel, audio.AudioSize, Site.Time(audio.EndTime)));
            Assert.Equal((WinAPI.WAVE_FORMAT_PCM, 1, 8000u, 16), (audio.Wfx.wFormatTag, (int)audio.Wfx.nChannels, audio.Wfx.nSamplesPerSec, (int)audio.Wfx.wBitsPerSample));
            // The caller allocates AudioSize bytes, and GetAudioData fills them from the current
            // result.
            IntPtr buffer = Marshal.AllocHGlobal(audio.AudioSize);
            AssertOk(DVRSearchGetAudioData(search, buffer));
            var samples = new short[audio.AudioSize / 2];
            Marshal.Copy(buffer, samples, 0, samples.Length);
            Marshal.FreeHGlobal(buffer);
            // Counting sign changes between neighbouring samples of the 8000 in the chunk shows
            // the data is a signal and not silence; about 1100 crossings are expected.
            int crossings = 0;
            for (int i = 1; i < samples.Length; i++)
                crossings += samples[i - 1] < 0 != samples[i] < 0 ? 1 : 0;
            Assert.InRange(crossings, 1090, 1110);
            // The next chunk starts where the previous one ended.
            AssertOk(DVRSearchNextAudio(search, ref audio));
            Assert.Equal(when.AddSeconds(1), Site.Time(audio.StartTime));
            // Channel 4 is refused.
            Assert.Equal(DVRResult.InvalidParam, DVRSearchFirstAudio(search, 4, ref time, ref audio));
        }
    }
}
