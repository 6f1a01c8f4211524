/*
 * Declares the winmm.dll and kernel32 entry points, structures, flag sets and constants a managed
 * program needs to record and play waveform audio and to read and set mixer controls, in one
 * static class that holds no state. Recording follows the winmm order. waveInOpen fills a device
 * handle, and each WAVEHDR is prepared and queued with waveInAddBuffer. waveInStart begins
 * capture, and filled buffers come back through the waveInProc callback as WIM_DATA; waveInReset,
 * unprepare and waveInClose tear the device down. Playback mirrors this with waveOutOpen,
 * waveOutPrepareHeader, waveOutWrite and WOM_DONE. Mixer use runs from mixerOpen through
 * mixerGetLineInfo and mixerGetLineControls to mixerGetControlDetails or mixerSetControlDetails.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace EvlaVex
{
  /// <summary>
  /// CLASSES USED TO MARSHAL BETWEEN UNMANAGED AND MANAGED CODE.
  /// THESE ARE WinAPI CLASSES/FUNCTIONS WRAPPED INTO A STATIC CLASS
  /// </summary>
  public static class WinAPI
  {
    #region WAVE_FORMAT CLASS
    /// <summary>
    /// Format tag value 1 marks uncompressed PCM samples in the format structure passed to
    /// waveInOpen and waveOutOpen.
    /// </summary>
    public const ushort WAVE_FORMAT_PCM = 1;
    #endregion

    #region RECORDING AND PLAYING AUDIO
    /// <summary>
    /// Device id that lets winmm pick any device able to handle the requested format. Casting -1
    /// inside unchecked yields 0xFFFFFFFF; without unchecked, converting a negative constant to
    /// UInt32 would not compile.
    /// </summary>
    public const UInt32 WAVE_MAPPER = unchecked((UInt32)(-1));

    /// <summary>
    /// Describes one audio buffer to the driver, which reads and updates it as the buffer
    /// completes, so the layout must match the native WAVEHDR field for field. Pass Marshal.SizeOf
    /// of this struct as the cbwh argument of the calls below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct WAVEHDR
    {
      /// <summary>
      /// Start of the caller's sample memory. It must stay at a fixed address from prepare until
      /// unprepare, so it has to come from unmanaged allocation or a pinned array.
      /// </summary>
      public IntPtr lpData;
      public uint dwBufferLength;
      /// <summary>
      /// Set by the driver when recording to the count of valid bytes. It can be less than
      /// dwBufferLength when capture is stopped or reset part way through a buffer.
      /// </summary>
      public uint dwBytesRecorded;
      /// <summary>
      /// Free for the caller's own use, for example an index that lets a callback find which
      /// managed buffer a returned header belongs to.
      /// </summary>
      public IntPtr dwUser;
      /// <summary>
      /// State bits kept by winmm. Test WHDR_DONE to see whether a buffer has come back, and
      /// WHDR_PREPARED before unpreparing.
      /// </summary>
      public WaveHdrFlags dwFlags;
      public uint dwLoops;
      public IntPtr lpNext;
      public uint reserved;
    }

    /// <summary>
    /// Bit flags that combine. A header that is prepared and queued reads 0x12 (WHDR_PREPARED |
    /// WHDR_INQUEUE); one that is prepared and returned reads 0x03.
    /// </summary>
    [Flags]
    public enum WaveHdrFlags : uint
    {
      WHDR_DONE = 0x00000001,
      WHDR_PREPARED = 0x00000002,
      WHDR_BEGINLOOP = 0x00000004,
      WHDR_ENDLOOP = 0x00000008,
      /// <summary>
      /// Set while the header sits in the driver queue; the buffer must not be freed or unprepared
      /// while this bit is set.
      /// </summary>
      WHDR_INQUEUE = 0x00000010,
    }

    /// <summary>
    /// Selects how the callback argument of waveInOpen and waveOutOpen is read.
    /// </summary>
    public enum WaveOpenFlag : uint
    {
      /// <summary>
      /// Covers bits 16 to 18, so flags &amp; CALLBACK_TYPEMASK isolates the callback kind, for
      /// example 0x00030000 for a function.
      /// </summary>
      CALLBACK_TYPEMASK = 0x00070000,
      CALLBACK_NULL = 0x00000000,
      CALLBACK_WINDOW = 0x00010000,
      CALLBACK_TASK = 0x00020000,
      /// <summary>
      /// With this value the callback argument is a function pointer, which is how the waveInProc
      /// and waveOutProc delegates are passed.
      /// </summary>
      CALLBACK_FUNCTION = 0x00030000,
      /// <summary>
      /// Same value, 0x00020000, as CALLBACK_TASK, so the two names cannot be told apart at run
      /// time.
      /// </summary>
      CALLBACK_THREAD = CALLBACK_TASK,
      CALLBACK_EVENT = 0x00050000,
    }

    /// <summary>
    /// IMPORT FOR waveInPrepareHeader() FUNCTION
    /// </summary>
    /// <param name="hwi">Handle to the waveIn device.</param>
    /// <param name="pwh">Pointer to a WAVEHDR structure that identifies the buffer to be prepared.</param>
    /// <param name="cbwh">Size, in bytes, of the WAVEHDR structure.</param>
    [DllImport("winmm.dll", SetLastError = true)]
    public static extern MMRESULT waveInPrepareHeader(
        int hwi,
        ref WAVEHDR pwh,
        uint cbwh);

    /// <summary>
    /// Overload taking the header by address. The ref overloads give winmm the address of the
    /// managed header only for the duration of the call. The driver goes on using a queued header
    /// until it returns it, so such a header goes through these IntPtr overloads from unmanaged or
    /// pinned memory.
    /// </summary>
    [DllImport("winmm.dll", SetLastError = true)]
    public static extern MMRESULT waveInPrepareHeader(
        int hwi,
        IntPtr pwh,
        uint cbwh);

    /// <summary>
    /// IMPORT FOR waveInUnprepareHeader() FUNCTION
    /// </summary>
    /// <param name="hwi">Handle to the waveIn device.</param>
    /// <param name="pwh">Pointer to a WAVEHDR structure identifying the buffer to be cleaned up.</param>
    /// <param name="cbwh">Size, in bytes, of WAVEHDR structure. </param>
    [DllImport("winmm.dll", SetLastError = true)]
    public static extern MMRESULT waveInUnprepareHeader(
        int hwi,
        ref WAVEHDR pwh,
        uint cbwh);

    /// <summary>
    /// Undoes the prepare step. It returns WAVERR_STILLPLAYING while the header is still queued, so
    /// call waveInReset first to get pending buffers back.
    /// </summary>
    [DllImport("winmm.dll", SetLastError = true)]
    public static extern MMRESULT waveInUnprepareHeader(
        int hwi,
        IntPtr pwh,
        uint cbwh);

    /// <summary>
    /// IMPORT FOR waveInAddBuffer() FUNCTION
    /// </summary>
    /// <param name="hwi">Handle to the waveIn device.</param>
    /// <param name="pwh">Pointer to a WAVEHDR structure that identifies the buffer.</param>
    /// <param name="cbwh">Size, in bytes, of the WAVEHDR structure.</param>
    [DllImport("winmm.dll", SetLastError = true)]
    public static extern MMRESULT waveInAddBuffer(
        int hwi,
        ref WAVEHDR pwh,
        uint cbwh);

    /// <summary>
    /// Queues a prepared buffer; an unprepared header gives WAVERR_UNPREPARED. Queued buffers are
    /// filled in the order added and each is returned through WIM_DATA.
    /// </summary>
    [DllImport("winmm.dll", SetLastError = true)]
    public static extern MMRESULT waveInAddBuffer(
        int hwi,
        IntPtr pwh,
        uint cbwh);

    /// <summary>
    /// Native recording callback signature with the StdCall convention. The delegate passed to
    /// waveInOpen must be kept referenced for as long as the device is open, because the unmanaged
    /// side holds only a function pointer. For WIM_DATA, ptrParam1 is the address of the returned
    /// WAVEHDR, and ptrInstance is the value given at open.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void waveInProc(
    int hwi,
    WaveInputMessage msg,
    IntPtr ptrInstance,
    IntPtr ptrParam1,
    IntPtr ptrParam2);

    /// <summary>
    /// IMPORT FOR waveInOpen() FUNCTION
    /// </summary>
    /// <param name="hWaveIn">pointer to the HWAVEIN, which is required for subsequent method calls.</param>
    /// <param name="deviceId">device Id</param>
    /// <param name="wfx">address of WAVEFORMATEX</param>
    /// <param name="callback">address of callback function</param>
    /// <param name="ptrInstance">user data belonging to the caller</param>
    /// <param name="flags">not specified</param>
    [DllImport("winmm.dll")]
    public static extern MMRESULT waveInOpen(
        ref int hWaveIn,
        uint deviceId,
        ref ValvoniaDvrAPI.WaveFormatEx wfx,
        waveInProc callback,
        IntPtr ptrInstance,
        WaveOpenFlag flags);

    /// <summary>
    /// Overload for flags where the callback is not a function, such as CALLBACK_NULL with
    /// IntPtr.Zero or CALLBACK_EVENT with an event handle. hWaveIn receives the handle every later
    /// waveIn call takes.
    /// </summary>
    [DllImport("winmm.dll")]
    public static extern MMRESULT waveInOpen(
        ref int hWaveIn,
        uint deviceId,
        ref ValvoniaDvrAPI.WaveFormatEx wfx,
        IntPtr callback,
        IntPtr ptrInstance,
        WaveOpenFlag flags);

    /// <summary>
    /// IMPORT FOR waveInStart(), waveInStop(), and waveInReset() FUNCTIONS
    /// </summary>
    /// <param name="hwi">Handle to the waveIn device.</param>
    [DllImport("winmm.dll")]
    public static extern MMRESULT waveInStart(int hwi);

    /// <summary>
    /// Stops capture. The buffer being filled is returned as done with its partial byte count, and
    /// empty buffers stay queued.
    /// </summary>
    [DllImport("winmm.dll")]
    public static extern MMRESULT waveInStop(int hwi);

    /// <summary>
    /// Stops capture and returns every pending buffer as done. This step is needed before headers
    /// can be unprepared and the device closed.
    /// </summary>
    [DllImport("winmm.dll")]
    public static extern MMRESULT waveInReset(int hwi);

    /// <summary>
    /// Fails with WAVERR_STILLPLAYING while buffers are still queued, so reset and unprepare each
    /// header first.
    /// </summary>
    [DllImport("winmm.dll")]
    public static extern MMRESULT waveInClose(int hwi);

    #endregion

    #region WAVE BUFFER PREPARING AND WRITING
    // IMPORTS FOR WRITING AUDIO BUFFERS
    public delegate void waveOutProc(
         int hwo,
         WaveOutMessage msg,
         IntPtr ptrInstance,
         IntPtr ptrParam1,
         IntPtr ptrParam2);

    /// <summary>
    /// Messages delivered to waveInProc. WIM_DATA arrives once for each buffer returned.
    /// </summary>
    public enum WaveInputMessage : int
    {
      WIM_CLOSE = 0x3BF,
      WIM_DATA = 0x3C0,
      WIM_OPEN = 0x3BE,
    }
    /// <summary>
    /// Messages delivered to waveOutProc. WOM_DONE reports a played buffer, with ptrParam1 holding
    /// its WAVEHDR address.
    /// </summary>
    public enum WaveOutMessage : int
    {
      WOM_OPEN = 0x3BB,
      WOM_CLOSE = 0x3BC,
      WOM_DONE = 0x3BD,
    }



    #endregion

    #region MIXER
    /// <summary>
    /// Capacity in characters of the text buffer used by the waveOutGetErrorText wrapper.
    /// </summary>
    private const int MAXERRORLENGTH = 256;

    // mixer flag values
    public const uint MIXER_OBJECTF_HANDLE = 0x80000000;           // args are an HMIXEROBJ
    /// <summary>
    /// Values 0 to 4 for mixerGetLineInfo pick which MIXERLINE field identifies the line:
    /// destination index, source index, line id, component type or target. They are ORed with one
    /// MIXER_OBJECTF value.
    /// </summary>
    public const uint MIXER_GETLINEINFOF_DESTINATION = 0;
    public const uint MIXER_GETLINEINFOF_SOURCE = 1;
    public const uint MIXER_GETLINEINFOF_LINEID = 2;
    public const uint MIXER_GETLINEINFOF_COMPONENTTYPE = 3;
    public const uint MIXER_GETLINEINFOF_TARGETTYPE = 4;
    /// <summary>
    /// Same value as WaveOpenFlag.CALLBACK_WINDOW, kept as a plain uint for the flag argument of
    /// mixerOpen.
    /// </summary>
    public const uint CALLBACK_WINDOW = 0x10000;    // dwCallback is a HWND
    /// <summary>
    /// The top nibble says what kind of object id hmxobj holds, and the MIXER_OBJECTF_HANDLE bit
    /// marks an open handle rather than a device id. Example: MIXER_OBJECTF_HWAVEIN is 0x80000000 |
    /// 0x20000000 = 0xA0000000.
    /// </summary>
    public const uint MIXER_OBJECTF_MIXER = 0x00000000;           // args are mixer device ids
    public const uint MIXER_OBJECTF_HMIXER = MIXER_OBJECTF_HANDLE | MIXER_OBJECTF_MIXER;
    public const uint MIXER_OBJECTF_WAVEOUT = 0x10000000;           // args are waveout device ids
    public const uint MIXER_OBJECTF_HWAVEOUT = MIXER_OBJECTF_HANDLE | MIXER_OBJECTF_WAVEOUT;
    public const uint MIXER_OBJECTF_WAVEIN = 0x20000000;           // args are wavein device ids
    public const uint MIXER_OBJECTF_HWAVEIN = MIXER_OBJECTF_HANDLE | MIXER_OBJECTF_WAVEIN;
    public const uint MIXER_OBJECTF_MIDIOUT = 0x30000000;           // args are midiout device ids
    public const uint MIXER_OBJECTF_HMIDIOUT = MIXER_OBJECTF_HANDLE | MIXER_OBJECTF_MIDIOUT;
    public const uint MIXER_OBJECTF_MIDIIN = 0x40000000;           // args are midiin device ids
    public const uint MIXER_OBJECTF_HMIDIIN = MIXER_OBJECTF_HANDLE | MIXER_OBJECTF_MIDIIN;
    public const uint MIXER_OBJECTF_AUX = 0x50000000;
    /// <summary>
    /// Character lengths of the fixed name buffers; the ByValTStr fields use them as SizeConst so
    /// the marshaled size matches the native one.
    /// </summary>
    public const int MIXER_SHORT_NAME_CHARS = 16;
    public const int MIXER_LONG_NAME_CHARS = 64;
    public const int MAXPNAMELEN = 32;
    /// <summary>
    /// Asks mixerGetLineControls for the single control whose type is in
    /// MIXERLINECONTROLS.ControlType on the line in LineID.
    /// </summary>
    public const uint MIXER_GETLINECONTROLSF_ONEBYTYPE = 0x00000002;

    /*
     *  MIXERLINE.dwComponentType
     *
     *  component types for destinations and sources.
     *
     *
     *  Undefined destination component type (this component type is
     *  defined for API completeness only, you can not select or use
     *  an undefined destination type).
     */
    public enum MIXERLINE_COMPONENTTYPE:uint
    {
      /// <summary>
      /// Destination types count up from 0 and source types from 0x1000, so any value below
      /// SRC_FIRST is a destination. Example: SRC_MICROPHONE is 0x1000 + 3 = 0x1003, and DST_WAVEIN
      /// is 7.
      /// </summary>
      DST_FIRST = 0x00000000,
      DST_UNDEFINED = (DST_FIRST + 0),
      DST_DIGITAL = (DST_FIRST + 1),
      DST_LINE = (DST_FIRST + 2),
      DST_MONITOR = (DST_FIRST + 3),
      DST_SPEAKERS = (DST_FIRST + 4),
      DST_HEADPHONES = (DST_FIRST + 5),
      DST_TELEPHONE = (DST_FIRST + 6),
      DST_WAVEIN = (DST_FIRST + 7),
      DST_VOICEIN = (DST_FIRST + 8),
      /// <summary>
      /// DST_LAST and SRC_LAST repeat the last real value, so they serve as range bounds and name
      /// no type of their own.
      /// </summary>
      DST_LAST = (DST_FIRST + 8),
      SRC_FIRST = 0x00001000,
      SRC_UNDEFINED = (SRC_FIRST + 0),
      SRC_DIGITAL = (SRC_FIRST + 1),
      SRC_LINE = (SRC_FIRST + 2),
      SRC_MICROPHONE = (SRC_FIRST + 3),
      SRC_SYNTHESIZER = (SRC_FIRST + 4),
      SRC_COMPACTDISC = (SRC_FIRST + 5),
      SRC_TELEPHONE = (SRC_FIRST + 6),
      SRC_PCSPEAKER = (SRC_FIRST + 7),
      SRC_WAVEOUT = (SRC_FIRST + 8),
      SRC_AUXILIARY = (SRC_FIRST + 9),
      SRC_ANALOG = (SRC_FIRST + 10),
      SRC_LAST = (SRC_FIRST + 10),
    }
    /// <summary>
    /// Filled by mixerGetDevCaps. No CharSet is set here or on that import, so both use the Ansi
    /// default: ProductName is marshaled as 32 single-byte characters, and the import binds to the
    /// Ansi entry point.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MIXERCAPS
    {
      public UInt16 ManufacturerID;
      public UInt16 ProductId;
      public Int32 Version;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXPNAMELEN)]
      public string ProductName;
      public UInt32 Support;
      /// <summary>
      /// Valid destination indexes for mixerGetLineInfo run from 0 to Destinations - 1.
      /// </summary>
      public UInt32 Destinations;

      /// <summary>
      /// Version and Support are printed as raw numbers.
      /// </summary>
      public override string ToString()
      {
        return string.Format("Manufacturer ID: {0}, Product ID: {1}, Driver Version: {2}, Product Name: \"{3}\", Support: {4}, Destinations: {5}", ManufacturerID, ProductId, Version, ProductName, Support, Destinations);
      }
    }

    /// <summary>
    /// Zero means success, 1 to 20 are general errors and 32 to 34 are wave-specific ones.
    /// </summary>
    public enum MMRESULT : uint
    {
      MMSYSERR_NOERROR = 0,                    // no error
      MMSYSERR_ERROR = 1,                      // unspecified error
      MMSYSERR_BADDEVICEID = 2,                // device ID out of range
      MMSYSERR_NOTENABLED = 3,                 // driver failed enable
      MMSYSERR_ALLOCATED = 4,                  // device already allocated
      MMSYSERR_INVALHANDLE = 5,                // device handle is invalid
      MMSYSERR_NODRIVER = 6,                   // no device driver present
      MMSYSERR_NOMEM = 7,                      // memory allocation error
      MMSYSERR_NOTSUPPORTED = 8,               // function isn't supported
      MMSYSERR_BADERRNUM = 9,                  // error value out of range
      MMSYSERR_INVALFLAG = 10,                 // invalid flag passed
      MMSYSERR_INVALPARAM = 11,                // invalid parameter passed
      MMSYSERR_HANDLEBUSY = 12,                // handle being used simultaneously on another thread (eg callback)
      MMSYSERR_INVALIDALIAS = 13,              // "Specified alias not found "
      MMSYSERR_BADDB = 14,                     // bad registry database
      MMSYSERR_KEYNOTFOUND = 15,               // registry key not found
      MMSYSERR_READERROR = 16,                 // registry read error
      MMSYSERR_WRITEERROR = 17,                // registry write error
      MMSYSERR_DELETEERROR = 18,               // registry delete error
      MMSYSERR_VALNOTFOUND = 19,               // registry value not found
      MMSYSERR_NODRIVERCB = 20,                // Driver does not call DriverCallback
      WAVERR_BADFORMAT = 32,     // Unsupported waveform-audio format.
      WAVERR_STILLPLAYING = 33,     // Still something playing.
      WAVERR_UNPREPARED = 34      // Header not prepared.
    }

    /// <summary>
    /// CharSet.Auto picks the wide-character entry point on current Windows. cchText counts
    /// characters, not bytes.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "waveOutGetErrorText", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern MMRESULT waveOutGetErrorText(MMRESULT mmrError, StringBuilder pszText, uint cchText);

    /// <summary>
    /// Overload resolution sends this three-argument call to the extern, so the method does not
    /// call itself. When the lookup fails, for example for a code winmm does not know, a fixed
    /// message is returned instead of an empty string.
    /// </summary>
    public static string waveOutGetErrorText(MMRESULT mmrError)
    {
      StringBuilder errorText = new StringBuilder(MAXERRORLENGTH);
      MMRESULT result = waveOutGetErrorText(mmrError, errorText, (uint)errorText.Capacity);
      if (result == MMRESULT.MMSYSERR_NOERROR)
        return errorText.ToString();
      else
        return "waveOutGetErrorText failed.";
    }

    /// <summary>
    /// Only the delegate overload is declared, so callers of this import pass a waveOutProc, which
    /// must stay referenced while the device is open.
    /// </summary>
    [DllImport("winmm.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern MMRESULT waveOutOpen(
         ref int hWaveOut,
         UInt32 uDeviceID,
         ref ValvoniaDvrAPI.WaveFormatEx lpFormat,
         waveOutProc dwCallback,
         IntPtr dwInstance,
         WaveOpenFlag dwFlags);

    /// <summary>
    /// Fails while buffers are still queued; call waveOutReset and unprepare each header first.
    /// </summary>
    [DllImport("winmm.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern MMRESULT waveOutClose(int hwo);

    /// <summary>
    /// Stops playback and returns all pending buffers through WOM_DONE so they can be unprepared.
    /// </summary>
    [DllImport("winmm.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern MMRESULT waveOutReset(int hwo);

    /// <summary>
    /// dwVolume packs two 16-bit levels, the low word left and the high word right, from 0 (silent)
    /// to 0xFFFF (full). Example: 0x8000FFFF sets right to half and left to full; full on both is
    /// 0xFFFFFFFF, which is -1 as an int.
    /// </summary>
    [DllImport("winmm.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern MMRESULT waveOutSetVolume(int hwo, int dwVolume);

    [DllImport("winmm.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern MMRESULT waveOutGetVolume(int hwo, ref uint dwVolume);

    /// <summary>
    /// lpData and dwBufferLength must be set before preparing, and the header must be prepared
    /// before waveOutWrite.
    /// </summary>
    [DllImport("winmm.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern MMRESULT waveOutPrepareHeader(
         int hwo,
         ref WAVEHDR pwh,
         UInt32 cbwh);

    /// <summary>
    /// Returns at once; completion comes later through WOM_DONE with WHDR_DONE set, so the header
    /// and its data must stay valid and unmoved until then.
    /// </summary>
    [DllImport("winmm.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern MMRESULT waveOutWrite(
         int hwo,
         ref WAVEHDR pwh,
         UInt32 cbwh);

    /// <summary>
    /// EntryPoint binds this managed name to waveOutUnprepareHeader.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "waveOutUnprepareHeader", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern MMRESULT waveOutUnrepareHeader(
         int hwo,
         ref WAVEHDR pwh,
         UInt32 cbwh);


    /// <summary>
    /// Valid mixer ids for mixerOpen and mixerGetDevCaps run from 0 to this count minus one.
    /// </summary>
    [DllImport("winmm.dll", SetLastError = true)]
    public static extern uint mixerGetNumDevs();

    /// <summary>
    /// The kind of id in pMxId is given by a MIXER_OBJECTF value in flag. hmx receives the handle
    /// passed to later mixer calls and to mixerClose.
    /// </summary>
    [DllImport("winmm.dll")]
    public static extern MMRESULT mixerOpen(
         ref int hmx,
         uint pMxId,
         IntPtr dwCallback,
         IntPtr dwInstance,
         uint flag);

    [DllImport("winmm.dll")]
    public static extern MMRESULT mixerClose(
         int hmx
      );

    [DllImport("winmm.dll", SetLastError = true)]
    public static extern MMRESULT mixerGetDevCaps(int mixerId,
         ref MIXERCAPS mixerCaps,
         uint mixerCapsSize);

    /*
     *  MIXERLINE.dwLineInformation
     */
    public enum MIXERLINE_LINEF:uint
    {
      /// <summary>
      /// SOURCE marks a source line and DISCONNECTED a line whose target is absent. Test with a
      /// mask, since the bits occur together.
      /// </summary>
      ACTIVE = 0x00000001,
      DISCONNECTED = 0x00008000,
      SOURCE = 0x80000000,
    }


    /// <summary>
    /// Describes the device a mixer line targets and is embedded inside MIXERLINE. The properties
    /// only convert between raw uints and enums, so the marshaled layout is just the fields in
    /// order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct MIXERLINETARGET
    {
      private UInt32 dwType;
      private UInt32 dwDeviceID;
      private UInt16 wMid;
      private UInt16 wPid;
      private UInt32 vDriverVersion;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXPNAMELEN)]
      private string szPname;
      public MIXERLINE_TARGETTYPE Type { get { return (MIXERLINE_TARGETTYPE)dwType; } set { dwType = (uint)value; } }
      public UInt32 DeviceID { get { return dwDeviceID; } set { dwDeviceID = value; } }
      public UInt16 ManufacturerID { get { return wMid; } set { wMid = value; } }
      public UInt16 ProductID { get { return wPid; } set { wPid = value; } }
      public UInt32 DriverVersion { get { return vDriverVersion; } set { vDriverVersion = value; } }
      public string PName { get { return szPname; } set { szPname = value; } }
    }

    /// <summary>
    /// A line of type WAVEIN, for example, belongs to the waveIn device whose id is in DeviceID.
    /// </summary>
    public enum MIXERLINE_TARGETTYPE:uint
    {
      UNDEFINED = 0,
      WAVEOUT = 1,
      WAVEIN = 2,
      MIDIOUT = 3,
      MIDIIN = 4,
      AUX = 5,
    }

    /// <summary>
    /// Exchanged with mixerGetLineInfo. Set StructSize to Marshal.SizeOf first, together with the
    /// fields named by the chosen MIXER_GETLINEINFOF value; the driver writes the rest. The names
    /// use Ansi marshaling to match the entry point the import binds to.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MIXERLINE
    {
      private UInt32 cbStruct;            // struct size in bytes
      private UInt32 dwDestination;       // zero based destination index
      private UInt32 dwSource;            // zero based source index (if source)
      private UInt32 dwLineID;            // unique line id for mixer device
      private UInt32 fdwLine;             // state/information about line
      private IntPtr dwUser;              // driver specific information
      private UInt32 dwComponentType;     // component type line connects to
      private UInt32 cChannels;           // number of channels line supports
      /// <summary>
      /// For a destination line this counts its source lines, so source indexes for
      /// MIXER_GETLINEINFOF_SOURCE run from 0 to Connections - 1.
      /// </summary>
      private UInt32 cConnections;        // number of connections [possible]
      /// <summary>
      /// Zero means mixerGetLineControls has no control to return for this line.
      /// </summary>
      private UInt32 cControls;           // number of controls at this line
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_SHORT_NAME_CHARS)]
      private string szShortName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_LONG_NAME_CHARS)]
      private string szName;
      /// <summary>
      /// Embedded by value, so its fields are laid out inline here.
      /// </summary>
      public MIXERLINETARGET Target;      // target information
      public UInt32 StructSize { get { return cbStruct; } set { cbStruct = value; } }
      public UInt32 Destination { get { return dwDestination; } set { dwDestination = value; } }
      public UInt32 Source { get { return dwSource; } set { dwSource = value; } }
      public UInt32 LineID { get { return dwLineID; } set { dwLineID = value; } }
      public MIXERLINE_LINEF LineInformation { get { return (MIXERLINE_LINEF)fdwLine; } set { fdwLine = (uint)value; } }
      public IntPtr UserPointer { get { return dwUser; } set { dwUser = value; } }
      public MIXERLINE_COMPONENTTYPE ComponentType { get { return (MIXERLINE_COMPONENTTYPE)dwComponentType; } set { dwComponentType = (uint)value; } }
      public UInt32 Channels { get { return cChannels; } set { cChannels = value; } }
      public UInt32 Connections { get { return cConnections; } set { cConnections = value; } }
      public UInt32 Controls { get { return cControls; } set { cControls = value; } }
      public string ShortName { get { return szShortName; } set { szShortName = value; } }
      public string Name { get { return szName; } set { szName = value; } }
    }

    /// <summary>
    /// fdwInfo carries both the MIXER_GETLINEINFOF query choice and the MIXER_OBJECTF kind of
    /// hmxobj.
    /// </summary>
    [DllImport("winmm.dll")]
    public static extern MMRESULT mixerGetLineInfo(
         Int32 hmxobj,
         ref MIXERLINE pmxl,
         uint fdwInfo);

    /// <summary>
    /// Request block for mixerGetLineControls. The caller owns the memory at MixerControlArray,
    /// which must hold Controls entries of MixerControlItemSize bytes each; with ONEBYTYPE that is
    /// one MIXERCONTROL.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MIXERLINECONTROLS
    {
      private UInt32 cbStruct;        // size in bytes of MIXERLINECONTROLS
      private UInt32 dwLineID;        // line id (from MIXERLINE.dwLineID)
                                      // MIXER_GETLINECONTROLSF_ONEBYID or
                                      // MIXER_GETLINECONTROLSF_ONEBYTYPE
      private UInt32 dwControlID;
      /// <summary>
      /// A property declared among the fields adds nothing to the layout. It reads dwControlID as a
      /// control type because the native field holds an id or a type depending on the query; for
      /// example, setting VOLUME stores 0x50030001.
      /// </summary>
      public MIXERCONTROL_CONTROLTYPE ControlType { get { return (MIXERCONTROL_CONTROLTYPE)dwControlID; } set { dwControlID = (uint)value; } }
      private UInt32 cControls;        // count of controls pmxctrl points to
      private UInt32 cbmxctrl;        // size in bytes of _one_ MIXERCONTROL
      private IntPtr pamxctrl;        // pointer to first MIXERCONTROL array
      public UInt32 StructSize { get { return cbStruct; } set { cbStruct = value; } }
      public UInt32 LineID { get { return dwLineID; } set { dwLineID = value; } }
      public UInt32 ControlID { get { return dwControlID; } set { dwControlID = value; } }
      public UInt32 Controls { get { return cControls; } set { cControls = value; } }
      public UInt32 MixerControlItemSize { get { return cbmxctrl; } set { cbmxctrl = value; } }
      public IntPtr MixerControlArray { get { return pamxctrl; } set { pamxctrl = value; } }
    }

    // mixer control type values
    public enum MIXERCONTROL_CONTROLTYPE:uint
    {
      /// <summary>
      /// Each type packs a class into the top nibble, a subclass into the next nibble and units
      /// into bits 16 to 23, while the low word tells related types apart. Example: VOLUME = FADER
      /// + 1 = (0x50000000 | 0x00030000) + 1 = 0x50030001, and masking it with
      /// MIXERCONTROL_CT_CLASS_MASK gives the fader class.
      /// </summary>
      CUSTOM = MIXERCONTROL_CT_CLASS_CUSTOM | MIXERCONTROL_CT_UNITS_CUSTOM,
      BOOLEANMETER = MIXERCONTROL_CT_CLASS_METER |
                                             MIXERCONTROL_CT_SC_METER_POLLED |
                                             MIXERCONTROL_CT_UNITS_BOOLEAN,
      SIGNEDMETER = MIXERCONTROL_CT_CLASS_METER |
                                             MIXERCONTROL_CT_SC_METER_POLLED |
                                             MIXERCONTROL_CT_UNITS_SIGNED,
      /// <summary>
      /// SIGNEDMETER + 1 = 0x10020001, still the meter class with signed units.
      /// </summary>
      PEAKMETER = SIGNEDMETER + 1,
      UNSIGNEDMETER = MIXERCONTROL_CT_CLASS_METER |
                                             MIXERCONTROL_CT_SC_METER_POLLED |
                                             MIXERCONTROL_CT_UNITS_UNSIGNED,
      BOOLEAN = MIXERCONTROL_CT_CLASS_SWITCH |
                                             MIXERCONTROL_CT_SC_SWITCH_BOOLEAN |
                                             MIXERCONTROL_CT_UNITS_BOOLEAN,
      ONOFF = BOOLEAN + 1,
      /// <summary>
      /// BOOLEAN + 2 = 0x20010000 + 2 = 0x20010002.
      /// </summary>
      MUTE = BOOLEAN + 2,
      MONO = BOOLEAN + 3,
      LOUDNESS = BOOLEAN + 4,
      STEREOENH = BOOLEAN + 5,
      /// <summary>
      /// BOOLEAN + 0x2277 = 0x20012277, a boolean switch with a large offset in the low word.
      /// </summary>
      BASS_BOOST = BOOLEAN + 0x00002277,
      BUTTON = MIXERCONTROL_CT_CLASS_SWITCH |
                                             MIXERCONTROL_CT_SC_SWITCH_BUTTON |
                                             MIXERCONTROL_CT_UNITS_BOOLEAN,
      DECIBELS = MIXERCONTROL_CT_CLASS_NUMBER |
                                             MIXERCONTROL_CT_UNITS_DECIBELS,
      SIGNED = MIXERCONTROL_CT_CLASS_NUMBER |
                                             MIXERCONTROL_CT_UNITS_SIGNED,
      UNSIGNED = MIXERCONTROL_CT_CLASS_NUMBER |
                                             MIXERCONTROL_CT_UNITS_UNSIGNED,
      PERCENT = MIXERCONTROL_CT_CLASS_NUMBER |
                                             MIXERCONTROL_CT_UNITS_PERCENT,
      SLIDER = MIXERCONTROL_CT_CLASS_SLIDER |
                                             MIXERCONTROL_CT_UNITS_SIGNED,
      PAN = SLIDER + 1,
      QSOUNDPAN = SLIDER + 2,
      FADER = MIXERCONTROL_CT_CLASS_FADER |
                                             MIXERCONTROL_CT_UNITS_UNSIGNED,
      VOLUME = FADER + 1,
      BASS = FADER + 2,
      TREBLE = FADER + 3,
      EQUALIZER = FADER + 4,
      SINGLESELECT = MIXERCONTROL_CT_CLASS_LIST |
                                             MIXERCONTROL_CT_SC_LIST_SINGLE |
                                             MIXERCONTROL_CT_UNITS_BOOLEAN,
      MUX = SINGLESELECT + 1,
      MULTIPLESELECT = MIXERCONTROL_CT_CLASS_LIST |
                                             MIXERCONTROL_CT_SC_LIST_MULTIPLE |
                                             MIXERCONTROL_CT_UNITS_BOOLEAN,
      MIXER = MULTIPLESELECT + 1,
      MICROTIME = MIXERCONTROL_CT_CLASS_TIME |
                                             MIXERCONTROL_CT_SC_TIME_MICROSECS |
                                             MIXERCONTROL_CT_UNITS_UNSIGNED,
      MILLITIME = MIXERCONTROL_CT_CLASS_TIME |
                                             MIXERCONTROL_CT_SC_TIME_MILLISECS |
                                             MIXERCONTROL_CT_UNITS_UNSIGNED,
    }

    /// <summary>
    /// Parts and masks for building and decoding MIXERCONTROL_CONTROLTYPE values. They are private,
    /// and the nested enum can still use them. Several subclass values are zero, so a subclass has
    /// meaning only together with its class.
    /// </summary>
    const uint MIXERCONTROL_CT_CLASS_MASK = 0xF0000000;
    const uint MIXERCONTROL_CT_CLASS_CUSTOM = 0x00000000;
    const uint MIXERCONTROL_CT_CLASS_METER = 0x10000000;
    const uint MIXERCONTROL_CT_CLASS_SWITCH = 0x20000000;
    const uint MIXERCONTROL_CT_CLASS_NUMBER = 0x30000000;
    const uint MIXERCONTROL_CT_CLASS_SLIDER = 0x40000000;
    const uint MIXERCONTROL_CT_CLASS_FADER = 0x50000000;
    const uint MIXERCONTROL_CT_CLASS_TIME = 0x60000000;
    const uint MIXERCONTROL_CT_CLASS_LIST = 0x70000000;
    const uint MIXERCONTROL_CT_SUBCLASS_MASK = 0x0F000000;
    const uint MIXERCONTROL_CT_SC_SWITCH_BOOLEAN = 0x00000000;
    const uint MIXERCONTROL_CT_SC_SWITCH_BUTTON = 0x01000000;
    const uint MIXERCONTROL_CT_SC_METER_POLLED = 0x00000000;
    const uint MIXERCONTROL_CT_SC_TIME_MICROSECS = 0x00000000;
    const uint MIXERCONTROL_CT_SC_TIME_MILLISECS = 0x01000000;
    const uint MIXERCONTROL_CT_SC_LIST_SINGLE = 0x00000000;
    const uint MIXERCONTROL_CT_SC_LIST_MULTIPLE = 0x01000000;
    const uint MIXERCONTROL_CT_UNITS_MASK = 0x00FF0000;
    const uint MIXERCONTROL_CT_UNITS_CUSTOM = 0x00000000;
    const uint MIXERCONTROL_CT_UNITS_BOOLEAN = 0x00010000;
    const uint MIXERCONTROL_CT_UNITS_SIGNED = 0x00020000;
    const uint MIXERCONTROL_CT_UNITS_UNSIGNED = 0x00030000;
    const uint MIXERCONTROL_CT_UNITS_DECIBELS = 0x00040000;
    const uint MIXERCONTROL_CT_UNITS_PERCENT = 0x00050000;

    /// <summary>
    /// Fills the caller's MIXERCONTROL buffer described by pmxlc. fdwControls holds a query choice
    /// such as MIXER_GETLINECONTROLSF_ONEBYTYPE ORed with a MIXER_OBJECTF value.
    /// </summary>
    [DllImport("winmm.dll")]
    public static extern MMRESULT mixerGetLineControls(
         Int32 hmxobj,
         ref MIXERLINECONTROLS pmxlc,
         uint fdwControls);

    /// <summary>
    /// One control as returned by mixerGetLineControls. Its ControlID is what MIXERCONTROLDETAILS
    /// needs in order to read or change the control's value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MIXERCONTROL
    {
      private UInt32 cbStruct;            // size in Byte of MIXERCONTROL
      private UInt32 dwControlID;         // unique control id for mixer device
      private UInt32 dwControlType;       // MIXERCONTROL_CONTROLTYPE_xxx
      private UInt32 fdwControl;         // MIXERCONTROL_CONTROLF_xxx
      private UInt32 cMultipleItems;      // if MIXERCONTROL_CONTROLF_MULTIPLE set
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_SHORT_NAME_CHARS)]
      private string szShortName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_LONG_NAME_CHARS)]
      private string szName;
      /// <summary>
      /// Bounds and Metrics are embedded by value, 24 bytes each, directly after the two names.
      /// </summary>
      public MIXERCONTROL_BOUNDS Bounds;
      public MIXERCONTROL_METRICS Metrics;
      public UInt32 StructSize { get { return cbStruct; } set { cbStruct = value; } }
      public UInt32 ControlID { get { return dwControlID; } set { dwControlID = value; } }
      public MIXERCONTROL_CONTROLTYPE ControlType { get { return (MIXERCONTROL_CONTROLTYPE)dwControlType; } set { dwControlType = (uint)value; } }
      public MIXERCONTROL_CONTROLF Control { get { return (MIXERCONTROL_CONTROLF)fdwControl; } set { fdwControl = (uint)value; } }
      public UInt32 MultipleItems { get { return cMultipleItems; } set { cMultipleItems = value; } }
      public string ShortName { get { return szShortName; } set { szShortName = value; } }
      public string Name { get { return szName; } set { szName = value; } }
    }


    /// <summary>
    /// Mirrors a native union of signed, unsigned and reserved views over six 32-bit words, so the
    /// properties reinterpret the same two fields. Example: a stored -1 reads as 4294967295 through
    /// UnsignedMaximum, while 0 to 65535 reads the same both ways.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MIXERCONTROL_BOUNDS
    {
      private Int32 lMinimum;
      private Int32 lMaximum;
      private UInt32 dwReserved3;
      private UInt32 dwReserved4;
      private UInt32 dwReserved5;
      private UInt32 dwReserved6;
      public Int32 Minimum { get { return lMinimum; } set { lMinimum = value; } }
      public Int32 Maximum { get { return lMaximum; } set { lMaximum = value; } }
      public UInt32 UnsignedMinimum { get { return (uint)lMinimum; } set { lMinimum = (int)value; } }
      public UInt32 UnsignedMaximum { get { return (uint)lMaximum; } set { lMaximum = (int)value; } }
      /// <summary>
      /// A third view onto lMinimum and lMaximum, not separate storage.
      /// </summary>
      public UInt32 Reserved1 { get { return (uint)lMinimum; } set { lMinimum = (int)value; } }
      public UInt32 Reserved2 { get { return (uint)lMaximum; } set { lMaximum = (int)value; } }
      public UInt32 Reserved3 { get { return dwReserved3; } set { dwReserved3 = value; } }
      public UInt32 Reserved4 { get { return dwReserved4; } set { dwReserved4 = value; } }
      public UInt32 Reserved5 { get { return dwReserved5; } set { dwReserved5 = value; } }
      public UInt32 Reserved6 { get { return dwReserved6; } set { dwReserved6 = value; } }
    }

    /// <summary>
    /// The first word is read as Steps, CustomData or Reserved1 depending on the control type, and
    /// all three share cSteps.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MIXERCONTROL_METRICS
    {
      private UInt32 cSteps;
      private UInt32 dwReserved2;
      private UInt32 dwReserved3;
      private UInt32 dwReserved4;
      private UInt32 dwReserved5;
      private UInt32 dwReserved6;
      public UInt32 Steps { get { return cSteps; } set { cSteps = value; } }
      public UInt32 CustomData { get { return cSteps; } set { cSteps = value; } }
      public UInt32 Reserved1 { get { return cSteps; } set { cSteps = value; } }
      public UInt32 Reserved2 { get { return dwReserved2; } set { dwReserved2 = value; } }
      public UInt32 Reserved3 { get { return dwReserved3; } set { dwReserved3 = value; } }
      public UInt32 Reserved4 { get { return dwReserved4; } set { dwReserved4 = value; } }
      public UInt32 Reserved5 { get { return dwReserved5; } set { dwReserved5 = value; } }
      public UInt32 Reserved6 { get { return dwReserved6; } set { dwReserved6 = value; } }
    }

    /*
     *  MIXERCONTROL.fdwControl
     */
    public enum MIXERCONTROL_CONTROLF:uint
    {
      /// <summary>
      /// With UNIFORM one value covers all channels, so details can be read with Channels set to 1.
      /// With MULTIPLE the control has MultipleItems items per channel.
      /// </summary>
      UNIFORM = 0x00000001,
      MULTIPLE = 0x00000002,
      /// <summary>
      /// Bit 31; test with a mask, since it can be set together with the other bits.
      /// </summary>
      MIXERCONTROL_CONTROLF_DISABLED = 0x80000000,
    }


    /// <summary>
    /// The caller owns the buffer at DetailsPointer. For a MULTIPLE control it holds Channels ×
    /// MultipleItems entries, otherwise Channels entries, each DetailsItemSize bytes. Example: a
    /// stereo MUTE read per channel needs 2 × 4 bytes of MIXERCONTROLDETAILS_BOOLEAN.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MIXERCONTROLDETAILS
    {
      private UInt32 cbStruct;        // size in Byte of MIXERCONTROLDETAILS
      private UInt32 dwControlID;     // control id to get/set details on
      private UInt32 cChannels;       // number of channels in paDetails array, not used when MIXER_CONTROLF_MULTIPLE is set
      private IntPtr hwndOwner;       // for MIXER_SETCONTROLDETAILSF_CUSTOM
      private UInt32 cbDetails;       // size of _one_ details_XX struct
      private IntPtr paDetails;       // pointer to array of details_XX structs
      public UInt32 StructSize { get { return cbStruct; } set { cbStruct = value; } }
      public UInt32 ControlID { get { return dwControlID; } set { dwControlID = value; } }
      public UInt32 Channels { get { return cChannels; } set { cChannels = value; } }
      public IntPtr OwnerHandle { get { return hwndOwner; } set { hwndOwner = value; } }
      /// <summary>
      /// Shares storage with hwndOwner, mirroring the native union, so setting one overwrites the
      /// other.
      /// </summary>
      public UInt32 MultipleItems { get { return (uint)hwndOwner; } set { hwndOwner = (IntPtr)value; } }
      public UInt32 DetailsItemSize { get { return cbDetails; } set { cbDetails = value; } }
      public IntPtr DetailsPointer { get { return paDetails; } set { paDetails = value; } }
    }


    /// <summary>
    /// Zero means off or unselected; any nonzero value means on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MIXERCONTROLDETAILS_BOOLEAN
    {
      public Int32 fValue;
    }

    /// <summary>
    /// One entry per item for MIXER_GETCONTROLDETAILSF_LISTTEXT. param1 and param2 carry
    /// control-specific values, and name is fixed at 64 characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MIXERCONTROLDETAILS_LISTTEXT
    {
      public UInt32 param1;
      public UInt32 param2;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MIXER_LONG_NAME_CHARS)]
      public string name;
    }


    /// <summary>
    /// fdwDetails is MIXER_SETCONTROLDETAILSF_VALUE or CUSTOM, ORed with a MIXER_OBJECTF value for
    /// hmxobj.
    /// </summary>
    [DllImport("winmm.dll")]
    public static extern MMRESULT mixerSetControlDetails(
         Int32 hmxobj,
         ref MIXERCONTROLDETAILS pmxcd,
         uint fdwDetails // Query flags and data type identifier, if applicable.
      );

    public const uint MIXER_SETCONTROLDETAILSF_VALUE = 0x00000000;
    public const uint MIXER_SETCONTROLDETAILSF_CUSTOM = 0x00000001;

    /// <summary>
    /// With MIXER_GETCONTROLDETAILSF_LISTTEXT it fills MIXERCONTROLDETAILS_LISTTEXT entries instead
    /// of values.
    /// </summary>
    [DllImport("winmm.dll")]
    public static extern MMRESULT mixerGetControlDetails(
          Int32 hmxobj,
          ref MIXERCONTROLDETAILS pmxcd,
          uint fdwDetails // Query flags and data type identifier, if applicable.
     );

    public const uint MIXER_GETCONTROLDETAILSF_VALUE = 0x00000000;
    public const uint MIXER_GETCONTROLDETAILSF_LISTTEXT = 0x00000001;

    /// <summary>
    /// The low four bits hold the query choice and the high bits the MIXER_OBJECTF kind. Example:
    /// MIXER_OBJECTF_HMIXER | MIXER_GETCONTROLDETAILSF_LISTTEXT = 0x80000001, and masking with 0xF
    /// gives back 1.
    /// </summary>
    public const uint MIXER_GETCONTROLDETAILSF_QUERYMASK = 0x0000000F;
    public const uint MIXER_SETCONTROLDETAILSF_QUERYMASK = 0x0000000F;


    /// <summary>
    /// Reads the calling thread's last-error value. For the winmm calls, the returned MMRESULT is
    /// the result to check.
    /// </summary>
    [DllImport("Kernel32.dll", SetLastError = false)]
    public static extern uint GetLastError();
    #endregion

  }
}
