/*
 * Gives each test a live connection and shared helpers. The constructor starts the library, opens
 * a connection and signs in; Dispose closes the connection and frees the library, so a test holds
 * one Site in a using declaration. Test parallelization is off for the assembly, so one test's
 * library start and free never overlap another's. The helpers open camera-filtered searches,
 * convert between DateTime and SystemTime to the whole second, and turn result codes into
 * assertions.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using static EvlaVex.ValvoniaDvrAPI;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvlaVex.Tests
{
    /// <summary>
    /// Starts the SDK and connects to the stand-in recorder for one test, and frees it after.
    /// </summary>
    public sealed class Site : IDisposable
    {
        public const string Host = "localhost";
        public const int Port = 9000;
        public const string User = "admin";

        /// <summary>
        /// Connection handle from DVROpenConnection, used by every call on this site until Dispose
        /// closes it.
        /// </summary>
        public readonly int Handle;

        /// <summary>
        /// Any failed step fails the test from inside the constructor.
        /// </summary>
        public Site()
        {
            Assert.True(DVRInitLibrary(false));
            Handle = DVROpenConnection();
            AssertOk(DVRConnectSite(Handle, Host, Port, User, "secret", 5000));
        }

        /// <summary>Asserts that a call succeeded.</summary>
        public static void AssertOk(DVRResult result) => Assert.Equal(DVRResult.OK, result);

        /// <summary>
        /// Overloads for the multimedia and decoder result enums, so tests use one helper name for
        /// all three.
        /// </summary>
        public static void AssertOk(WinAPI.MMRESULT result) => Assert.Equal(WinAPI.MMRESULT.MMSYSERR_NOERROR, result);

        public static void AssertOk(ValvoniaDvrDecAPI.DECResult result) => Assert.Equal(ValvoniaDvrDecAPI.DECResult.DECRESULT_OK, result);

        /// <summary>
        /// Opens a search on this connection and limits it to the cameras set in cameraMask, bit n
        /// for camera n, then returns the search handle.
        /// </summary>
        public int OpenSearch(int cameraMask)
        {
            int search = 0;
            AssertOk(DVRSearchOpen(Handle, ref search));
            AssertOk(DVRSearchSetCamera(search, cameraMask));
            return search;
        }

        /// <summary>
        /// The connection is closed before the library is freed.
        /// </summary>
        public void Dispose()
        {
            DVRCloseConnection(Handle);
            DVRFreeLibrary();
        }

        /// <summary>
        /// Drops milliseconds, leaving wMilliseconds at zero; wDayOfWeek takes the DayOfWeek
        /// number, with Sunday as 0.
        /// </summary>
        public static SystemTime Time(DateTime t)
        {
            return new SystemTime
            {
                wYear = (short)t.Year, wMonth = (short)t.Month, wDayOfWeek = (short)t.DayOfWeek, wDay = (short)t.Day,
                wHour = (short)t.Hour, wMinute = (short)t.Minute, wSecond = (short)t.Second
            };
        }

        /// <summary>
        /// Ignores wDayOfWeek and any milliseconds, so Time(Time(t)) equals t only when t has no
        /// fraction of a second.
        /// </summary>
        public static DateTime Time(SystemTime t)
        {
            return new DateTime(t.wYear, t.wMonth, t.wDay, t.wHour, t.wMinute, t.wSecond);
        }

        /// <summary>Now, to the whole second.</summary>
        public static DateTime Now()
        {
            // For example, 12:00:05.730 loses its 0.730 s of ticks and becomes 12:00:05.
            DateTime now = DateTime.Now;
            return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// Copies value into a fresh unmanaged block sized for T, which the caller frees with
        /// FreeHGlobal. false is passed because the block holds no old structure to release.
        /// </summary>
        public static IntPtr Alloc<T>(T value) where T : struct
        {
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            Marshal.StructureToPtr(value, p, false);
            return p;
        }
    }
}
