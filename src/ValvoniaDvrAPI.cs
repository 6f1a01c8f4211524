/*
 * Declares the managed side of a native DVR client library: Win32-style constants, enums and
 * struct layouts that mirror its C data types, DllImport entry points into the native module named
 * in the attributes, and a few user32 and winmm calls. A connection handle from DVROpenConnection
 * or DVROpenConnection2 is passed as the first int to site-level calls, while DVRSearchOpen hands
 * back a separate search handle that the other DVRSearch functions take instead. Most calls report
 * a DVRResult code, which DVRResultToString turns into display text. Structs passed by ref are
 * filled in place. IntPtr parameters need caller-managed unmanaged memory, and callbacks leave as
 * StdCall delegates.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EvlaVex
{
    /// <summary>
    /// Static holder only: no state is kept here, so every call goes straight to the native code
    /// and any handles or buffers are owned by the caller.
    /// </summary>
    public static class ValvoniaDvrAPI
    {
        /// <summary>
        /// Declared as short while WM_DVR is int; the addition promotes to int, so WM_DVR is 0x0400
        /// + 1 = 0x0401 (1025).
        /// </summary>
        public const short WM_USER = 0x0400;
        public const int WM_DVR = WM_USER + 1;

        /// <summary>
        /// Indices for SetWindowLong: -4 targets the window procedure and -16 the style bits, the
        /// standard Win32 meanings.
        /// </summary>
        public const short GWL_WNDPROC = -4;
        public const short GWL_STYLE = -16;

        /// <summary>
        /// Byte count of the marshalled DVRSiteInfo with default packing: cbSize at 0, 51 ANSI
        /// bytes for szHost at 4, padding to 56, nPort 56, nCameraCount 60, bIsPal 64, wMaxFrame
        /// 68, padding to 72, dwSiteVersion 72, then the 172-byte TimeZoneInformation at 76, giving
        /// 76 + 172 = 248.
        /// </summary>
        public const short SizeOf_DVRSiteInfo = 248;
        /// <summary>
        /// Matches DVRCameraInfo: three ints fill bytes 0–11, the 15-byte position name takes
        /// 12–26, one pad byte aligns dwSensorBit to 28, and the struct ends at 32.
        /// </summary>
        public const short SizeOf_DVRCameraInfo = 32;

        /// <summary>
        /// Seven distinct codes in the 240–246 range; EVENT_EX_ALARM holds the lowest value
        /// although it is listed last.
        /// </summary>
        public const short EVENT_NOSIGNAL = 241;
        public const short EVENT_SENSOR = 242;
        public const short EVENT_CONTROL = 243;
        public const short EVENT_BEEP = 244;
        public const short EVENT_MOTION = 245;
        public const short EVENT_NOTIFY = 246;
        public const short EVENT_EX_ALARM = 240;

        /// <summary>
        /// Get and set command codes sit next to each other (100, 101); DeviceCaps.CMD_DeviceSetup
        /// is the capability value that goes with this pair.
        /// </summary>
        public const int CMD_DEVICESETUP_GET = 100;
        public const int CMD_DEVICESETUP_SET = 101;

        /// <summary>
        /// Share their values with EventType.Sensor and EventType.Motion, so either form compares
        /// equal once cast to int.
        /// </summary>
        public const short Sensor = 1;
        public const short MOTION = 3;

        /// <summary>
        /// Bit flags read from the status word of DVRGetCameraStatus; test each with a mask, e.g. a
        /// status of 0x31 has the no-signal, motion and hide bits all set.
        /// </summary>
        public const short CAM_STAT_NOSIGNAL = 0x01;
        public const short CAM_STAT_MOTION = 0x10;
        public const short CAM_STAT_HIDE = 0x20;
        /// <summary>
        /// Bits for the word returned by DVRGetSiteStatus; 0x03 means both connected and live.
        /// </summary>
        public const short SITE_STAT_CONNECTED = 0x01;
        public const short SITE_STAT_LIVE = 0x02;

        /// <summary>
        /// Two separate values, 1 and 2, so a notification id is compared for equality rather than
        /// masked.
        /// </summary>
        public const short NOTIFY_SITECONNECT = 0x01;
        public const short NOTIFY_SITEDISCONNECT = 0x02;

        /// <summary>
        /// Values for DVRSetImageFormat and DVRGetImageFormat, which pass the format as a plain
        /// int.
        /// </summary>
        public const short DVRImgFmtJPEG = 0;
        public const short DVRImgFmtBITMAP = 1;

        /// <summary>
        /// Ten consecutive codes from 0xff to 0x108 (255–264), not bit flags; one of them goes to
        /// DVRForceScreenDivision as nDivision.
        /// </summary>
        public const int DIVISION_4A = 0xff;
        public const int DIVISION_4B = 0x100;
        public const int DIVISION_4C = 0x101;
        public const int DIVISION_4D = 0x102;
        public const int DIVISION_7 = 0x103;
        public const int DIVISION_9A = 0x104;
        public const int DIVISION_9B = 0x105;
        public const int DIVISION_10 = 0x106;
        public const int DIVISION_13 = 0x107;
        public const int DIVISION_16 = 0x108;

        /// <summary>
        /// Flag bit for DVRSetCallbackFlag, which takes the flag as an int.
        /// </summary>
        public const int CALLBACKFLAG_ASYNC = 0x00000001;

        /// <summary>
        /// Unsigned so it compares directly with uint notification fields without a cast.
        /// </summary>
        public const uint DVRVOICECHAT_NOTIFY_DISCONNECTED = 0x00000001;

        //Event type
        public const short ALARMTYPE_MOTION = 2;
        /// <summary>
        /// These alarm numbers differ from EventType, where Motion is 3 and 2 means SensorPreAlarm,
        /// so the two sets must not be mixed when comparing.
        /// </summary>
        public const short ALARMTYPE_SENSOR = 3;

        /// <summary>
        /// StdCall matches the native calling convention. When a delegate of this type is handed to
        /// native code, the managed instance must stay referenced for as long as the native side
        /// may call it, or the garbage collector can reclaim it and the callback fails.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void LiveCallBackDelegate(int hndDVR, uint Param1, uint Param2, uint CallBackInstance);
        /// <summary>
        /// AlarmData is a raw pointer; Marshal.PtrToStructure with DVRAlarmData reads it inside the
        /// callback, and its JpegBuffer must be copied out before returning if it is needed later.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void AlarmCallBackDelegate(IntPtr AlarmData, int CallbackInstance);

        /// <summary>
        /// The audioEvent value tells the handler how to read audioEventData; by name the RECVDATA
        /// and NOTIFY events line up with DVRVoiceChatRecvData and DVRVoiceChatNotify, and
        /// customParam is handed through untouched.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void VoiceChatCallBackDelegate(IntPtr handle, VoiceChatEvent audioEvent, IntPtr audioEventData, IntPtr customParam);

        /// <summary>
        /// Shape of a window procedure for the private SetWindowLong overload; private, so only
        /// code inside this class can install one.
        /// </summary>
        private delegate int WindowProcDelegate(int hwnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Plain values 1, 2 and 3, not flags: CAMERA (3) equals BOARD | SERVER as bits, so it must
        /// be compared for equality and never tested with a mask.
        /// </summary>
        public enum VoiceCaptureDeviceType : uint
        {
            DVRVOICECHATTARGET_BOARD = 0x00000001,
            DVRVOICECHATTARGET_SERVER = 0x00000002,
            DVRVOICECHATTARGET_CAMERA = 0x00000003,
        }

        /// <summary>
        /// Capability bits grouped by role in separate hex digits: capture 0x1–0x4, listen
        /// 0x10–0x40, talk 0x100–0x400, send 0x1000–0x4000, with board, server and camera as 1, 2
        /// and 4 in each group. For example, capture on board plus listen on server is 0x21.
        /// </summary>
        [Flags]
        public enum AudioDeviceType : uint
        {
            DVRVOICECHATCAPS1_SUPPORT_CAPTURE_BOARD = 0x00000001,
            DVRVOICECHATCAPS1_SUPPORT_CAPTURE_SERVER = 0x00000002,
            DVRVOICECHATCAPS1_SUPPORT_CAPTURE_CAMERA = 0x00000004,

            DVRVOICECHATCAPS1_SUPPORT_LISTEN_BOARD = 0x00000010,
            DVRVOICECHATCAPS1_SUPPORT_LISTEN_SERVER = 0x00000020,
            DVRVOICECHATCAPS1_SUPPORT_LISTEN_CAMERA = 0x00000040,


            DVRVOICECHATCAPS1_SUPPORT_TALK_BOARD = 0x00000100,
            DVRVOICECHATCAPS1_SUPPORT_TALK_SERVER = 0x00000200,
            DVRVOICECHATCAPS1_SUPPORT_TALK_CAMERA = 0x00000400,

            DVRVOICECHATCAPS1_SUPPORT_SEND_BOARD = 0x00001000,
            DVRVOICECHATCAPS1_SUPPORT_SEND_SERVER = 0x00002000,
            DVRVOICECHATCAPS1_SUPPORT_SEND_CAMERA = 0x00004000,

            DVRVOICECHATCAPS1_SUPPORT_MULTIPLECAPTURE_BOARD = 0x00010000,
        }

        /// <summary>
        /// Pack = 1 plus three 4-byte fields gives exactly 12 bytes with no padding, the size it
        /// occupies inside the voice parameter structs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DVRVoiceTarget
        {
            public VoiceCaptureDeviceType nTargetType;
            public int nTargetAudioNo;
            public int nTargetCameraNo;

            /// <summary>
            /// The camera number is forced to 0; a camera-target caller must set nTargetCameraNo
            /// afterwards.
            /// </summary>
            public DVRVoiceTarget(VoiceCaptureDeviceType type, int audioChannel)
            {
                nTargetType = type;
                nTargetAudioNo = audioChannel;
                nTargetCameraNo = 0;
            }
        }

        /// <summary>
        /// Four ints in the Win32 RECT order; passed by ref so native drawing calls read the
        /// destination rectangle.
        /// </summary>
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Two 2-byte sizes plus 28 reserved bytes make a 32-byte block.
        /// </summary>
        public struct Resolution
        {
            public short width;
            public short height;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
            public byte[] reserved;
        }

        /// <summary>
        /// Two 16-bit fields share the first 4 bytes, so the 32-bit fields stay aligned without
        /// explicit packing; the same struct goes by ref to both AbsoluteGet and AbsoluteSet.
        /// </summary>
        public struct DVRAbsolutePTZ
        {
            public UInt16 cbSize;
            public UInt16 dwSetFlag;
            public UInt32 dwPanPos;
            public UInt32 dwTiltPos;
            public UInt32 dwZoomPos;
            public UInt32 dwFocusPos;
            public UInt32 dwReserved;
        }

        /// <summary>
        /// The ByValTStr fields are fixed inline ANSI buffers; with a 40-byte size the marshaller
        /// keeps at most 39 characters plus the terminator, and longer text is cut.
        /// </summary>
        public struct DVRAlarmData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string SiteIP;
            public SystemTime KeyDate;
            public int KeyIndex;
            public int ImageIndex;
            /// <summary>
            /// Raw pointer into native memory, read only with JpegSize bytes through Marshal.Copy;
            /// the struct itself never owns the image.
            /// </summary>
            public IntPtr JpegBuffer;
            public int JpegSize;
            public int JpegPosition;
            public int AlarmType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string SiteCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string SiteName;
            public SystemTime EventOnTime;
            public SystemTime EventOffTime;
            public int CameraIndex;
            public int SensorIndex;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 52)]
            public string CameraName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string FileName;
        }

        /// <summary>
        /// Laid out to the 32 bytes named by SizeOf_DVRCameraInfo; the BOOL-style fields are ints,
        /// so non-zero means set.
        /// </summary>
        public struct DVRCameraInfo
        {
            public int cbSize;
            public int bUseCamera;
            public int bUsePanTilt;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string lpszPositionName;
            public int dwSensorBit;
        }

        /// <summary>
        /// Three shorts and three bytes take 9 bytes, rounded to 10 for 2-byte alignment;
        /// nResolution holds a VideoResolutionType value narrowed to a byte.
        /// </summary>
        public struct DVRCameraInfoStructure
        {
            public short nPreAlarmTime;
            public short nMotionPostAlarmTime;
            public short nSensorPostAlarmTime;
            public byte nFrameRate;
            public byte nResolution; // VideoResolutionType
            public byte nQuality;
        }

        /// <summary>
        /// The two IntPtr buffers point into native memory with their sizes alongside; their
        /// contents must be copied before the memory is reused.
        /// </summary>
        public struct DVRCaptureData
        {
            public uint cbSize;
            public int nCameraNo;
            public int nWidth;
            public int nHeight;
            public SystemTime FrameTime;
            public IntPtr lpEncFrameData;
            public uint dwEncFrameSize;
            public uint dwDecFourCC;
            public IntPtr lpDecFrameData;
            public uint dwDecFrameSize;
        }

        /// <summary>
        /// Pack = 1 removes all padding: 4 + 4 + 40 + six 2-byte counts gives 60 bytes, the layout
        /// DVRDeviceAutoDetect writes into.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DVRDeviceInfo
        {
            public uint cbSize;
            public uint dwDeviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string szModelName;
            public ushort wPort;
            public ushort wDummy;
            public ushort wVideoCount;
            public ushort wAudioCount;
            public ushort wSensorCount;
            public ushort wRelayCount;
        }

        /// <summary>
        /// Five ints followed by 256 reserved bytes, 276 bytes in all; the reserved array is
        /// allocated by the marshaller when the struct comes back.
        /// </summary>
        public struct DVRHardwareInfo
        {
            public int cbSize;
            public int nCameraCount;
            public int nSensorCount;
            public int nRelayCount;
            public int nAudioCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] Reserved;
        }

        /// <summary>
        /// Time ranges come as SystemTime pairs, pre-alarm and post-alarm, filled by
        /// DVRSearchClipFirst and DVRSearchClipNext.
        /// </summary>
        public struct DVRIndexClipData
        {
            public int nIndexID;
            public int nFrameRate;
            public int nEventDwell;
            public int nEventType;
            public int nTotalFrames;
            public SystemTime PreBegin;
            public SystemTime PreEnd;
            public int nEventNum;
            public SystemTime PostBegin;
            public SystemTime PostEnd;
            public int nReserved;
        }

        /// <summary>
        /// Embeds a DVRResult per channel plus the wave format, so the audio bytes fetched
        /// afterwards by DVRSearchGetAudioData can be sized from AudioSize and interpreted with
        /// Wfx.
        /// </summary>
        public struct DVRSearchAudioResult
        {
            public int Channel;
            public DVRResult AudioResult;
            public int AudioSize;
            public SystemTime StartTime;
            public SystemTime EndTime;
            public WaveFormatEx Wfx;
        }

        /// <summary>
        /// Input to DVRSearchFirstEx, combining a start time with the SearchFormat to request.
        /// </summary>
        public struct DVRSearchOption
        {
            public uint cbSize;
            public SystemTime SearchTime;
            /// <summary>
            /// A C# bool field marshals as a 4-byte Win32 BOOL by default, not one byte, which
            /// keeps the following enum aligned.
            /// </summary>
            public bool IsDST;
            public SearchFormat VideoFormat;
        }

        /// <summary>
        /// Filled by the search calls; with default packing the layout is int, 16-byte SystemTime
        /// at 4, three ints at 20–31 and two shorts at 32–35, 36 bytes in all.
        /// </summary>
        public struct DVRSearchResult
        {
            public int nCamera;
            public SystemTime SearchTime;
            public int nSensorNo;
            public int nRecordType;
            public int dwImageSize;
            public short wWidth;
            public short wHeight;
        }

        /// <summary>
        /// Wraps the basic result and adds frame pointers and sizes; the pointed-to frame memory
        /// belongs to the native side.
        /// </summary>
        public struct DVRSearchResultEx
        {
            public DVRSearchResult Result;
            public bool IsDST;
            public bool IsKeyFrame;
            public IntPtr EncFrameData;
            public uint EncFrameSize;
            public uint DecFourCC;
            public IntPtr DecFrameData;
            public uint DecFrameSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Reserved;
        }

        public enum DVRSetupKind : int
        {
            DVRSetupKind_PositionName = 10,
            DVRSetupKind_FrameInfo = 20
        }

        /// <summary>
        /// cbSize is the first field, and SizeOf_DVRSiteInfo (248) gives the marshalled size of
        /// this layout.
        /// </summary>
        public struct DVRSiteInfo
        {
            public int cbSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 51)]
            public string szHost;
            public int nPort;
            public int nCameraCount;
            public int bIsPal;
            public short wMaxFrame;
            public int dwSiteVersion;
            public TimeZoneInformation TimeZoneInfo;
        }

        /// <summary>
        /// Holds 64 camera entries inline: cbSize 4, wSiteID at 4, the 640-byte array at 6, rounded
        /// to 648 bytes for 4-byte alignment.
        /// </summary>
        public struct DVRSiteInfoStructure
        {
            public int cbSize;
            public short wSiteID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public DVRCameraInfoStructure[] DvrCameraInfo;
        }

        /// <summary>
        /// Byte fields at 0–2 force one pad byte before EventTime at 4; the dummy blocks hold the
        /// rest of the native record.
        /// </summary>
        public struct DVRTransaction
        {
            public byte CameraNum;
            public byte SensorNum;
            public byte AlarmType;
            public SystemTime EventTime;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public uint[] DumyOne;
            [MarshalAs(UnmanagedType.Struct)]
            public DumyWord DumyTwo;
            public byte DumyThree;
        }

        public enum DVRVideoDataType : uint
        {
            DVRVideoDataType_Original = 0,
            DVRVideoDataType_Decompressed = 1
        }

        /// <summary>
        /// Capture start and stop parameters share the same 32-byte packed layout: cbSize 4, target
        /// 12, four reserved words 16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DVRVoiceCaptureStartParam
        {
            public uint cbSize;
            public DVRVoiceTarget CaptureTarget;
            public uint dwReserved1;
            public uint dwReserved2;
            public uint dwReserved3;
            public uint dwReserved4;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DVRVoiceCaptureStopParam
        {
            public uint cbSize;
            public DVRVoiceTarget CaptureTarget;
            public uint dwReserved1;
            public uint dwReserved2;
            public uint dwReserved3;
            public uint dwReserved4;
        }

        /// <summary>
        /// Content read through audioEventData for a notify event; NotifyID can be compared with
        /// DVRVOICECHAT_NOTIFY_DISCONNECTED.
        /// </summary>
        public struct DVRVoiceChatNotify
        {
            public uint cbSize;
            public int NotifyID;
            public int NotifyParam1;
            public int NotifyParam2;
        }

        /// <summary>
        /// Pack = 1 means each field starts right after the previous one, so offsets depend only on
        /// earlier sizes; the callback and dwUserInstance are pointer-sized, so the total differs
        /// between 32- and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DVRVoiceChatOpenParam
        {
            public uint cbSize;
            /// <summary>
            /// Marshalled as a bare function pointer; the delegate in this field must be kept
            /// referenced elsewhere while the chat is open, because the struct copy given to native
            /// code does not keep it alive.
            /// </summary>
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public VoiceChatCallBackDelegate callback;
            public IntPtr dwUserInstance;
            public uint dwOpenFlag;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szExternalModulePath;
            /// <summary>
            /// Fixed padding arrays; each must be a byte array of exactly its SizeConst, or
            /// marshalling throws.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] Dummy1;
            public int nAudioChannelCount;
            public AudioDeviceType supportedAudioDeviceTypes;
            public uint dwCaps2;
            public WaveFormatEx TalkWaveFormat;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 98)]
            public byte[] Dummy2;
        }

        /// <summary>
        /// Content read through audioEventData for a receive event; lpAudioData and dwAudioSize
        /// describe a native buffer valid only while the callback runs.
        /// </summary>
        public struct DVRVoiceChatRecvData
        {
            public uint cbSize;
            public SystemTime ServerTime;
            public SystemTime LocalTime;
            public int bDaylightSavingTime;
            public DVRVoiceTarget CaptureTarget;
            public IntPtr lpAudioData;
            public uint dwAudioSize;
            public WaveFormatEx CaptureWaveFormat;
        }

        /// <summary>
        /// Four-byte fields only, so the default layout matches the packed capture parameter
        /// structs byte for byte without Pack = 1.
        /// </summary>
        public struct DVRVoiceListenStartParam
        {
            public uint cbSize;
            public DVRVoiceTarget ListenTarget;
            public uint dwReserved1;
            public uint dwReserved2;
            public uint dwReserved3;
            public uint dwReserved4;
        }

        /// <summary>
        /// No target field, only cbSize and reserved words, 20 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DVRVoiceListenStopParam
        {
            public uint cbSize;
            public uint dwReserved1;
            public uint dwReserved2;
            public uint dwReserved3;
            public uint dwReserved4;
        }

        /// <summary>
        /// lpPCMData points to caller-owned PCM bytes, dwPCMSize long, that must stay valid for the
        /// duration of DVRVoiceTalkSend.
        /// </summary>
        public struct DVRVoiceTalkSendParam
        {
            public uint cbSize;
            public DVRVoiceTarget TalkTarget;
            public IntPtr lpPCMData;
            public uint dwPCMSize;
            public uint dwReserved1;
            public uint dwReserved2;
            public uint dwReserved3;
            public uint dwReserved4;
        }

        /// <summary>
        /// Query codes for DVRCheckDeviceCaps and DVRCheckSiteCaps; the first block is spaced in
        /// hundreds up to 5000, the second starts at 10001.
        /// </summary>
        public enum DeviceCaps : int
        {
            LiveVideo = 1000,
            LiveAudio = 1100,
            PTZControl = 1200,
            PTZAbolsuteGet = 1210,
            PTZAbsoluteSet = 1211,
            SensorFire = 1300,
            RelayControl = 1400,
            Talk = 1500,
            RemoteSearch = 1600,
            SpeedControlType = 1601,
            RecordStatusDay = 1602,
            RecordStatusMonth = 1603,
            SpeedMin = 1604,
            SpeedMax = 1605,
            ForceIntensive = 1700,
            InstantRecording = 1800,
            ForceFullScreen = 1900,
            ForceDivision = 1901,
            AlarmMonitor = 2000,
            HealthCheck = 2100,
            FrameSetup = 3000,
            LogView = 3100,
            CMD_DeviceSetup = 5000,

            TVOut1 = 10001,
            TVOut2 = 10002,
            LocalSearch = 10100,
            TransactionSearch = 10101,
            ClipSearch = 10102,
            TowayAudio = 10200,
            AutoLogin = 10300,
            AudioSearch = 10400
        }

        /// <summary>
        /// Four shorts giving an 8-byte filler inside DVRTransaction.
        /// </summary>
        public struct DumyWord
        {
            public short one;
            public short two;
            public short three;
            public short four;
        }

        /// <summary>
        /// Sensor and Motion match the class constants Sensor and MOTION; the pre- and post-alarm
        /// variants sit at 2, 4, 10 and 11, so the set is not contiguous.
        /// </summary>
        public enum EventType : int
        {
            Sensor = 1,
            SensorPreAlarm = 2,
            Motion = 3,
            MotionPreAlarm = 4,
            Instant = 5,
            All = 6,
            SensorPostAlarm = 10,
            MotionPostAlarm = 11
        }

        /// <summary>
        /// Contiguous codes from 0 to 0x25 with OK as zero, so success is a test against OK alone
        /// and every other value counts as an error.
        /// </summary>
        public enum DVRResult : uint
        {
            OK = 0x0000,
            InvalidHandle = 0x0001,
            InvalidOperation = 0x0002,
            InvalidParam = 0x0003,
            NotImplemented = 0x0004,
            UserError = 0x0005,
            PassError = 0x0006,
            OperationFail = 0x0007,
            SocketError = 0x0008,
            ConnectTimeout = 0x0009,
            SocketReadTimeout = 0x000A,
            ExistsConnection = 0x000B,
            NoExistConnection = 0x000C,
            SearchNoFile = 0x000D,
            NoImage = 0x000E,
            SearchSeekTime = 0x000F,
            AlreadyInUse = 0x0010,
            AlreadyOpen = 0x0011,
            NotOpened = 0x0012,
            PermissionDenied = 0x0013,
            ConnectionRefused = 0x0014,
            LocalSearch_Fail = 0x0015,
            LocalSearch_NoSearch = 0x0016,
            LocalSearch_NoLogin = 0x0017,
            LocalSearch_OnSetup = 0x0018,
            LocalSearch_OnMessageWnd = 0x0019,
            LocalSearch_OnSearch = 0x1A,
            LocalSearch_OutSearch = 0x1B,
            DatabaseOpenFail = 0x1C,
            DatabaseNotExist = 0x1D,
            CannotStart = 0x1E,
            NotStarted = 0x1F,
            ModuleNotLoaded = 0x20,
            Warning = 0x21,
            TimedOut = 0x22,
            NotSupport = 0x23,
            MaxConnectionExceed = 0x24,
            UnsupportFirmware = 0x25
        }

        /// <summary>
        /// Sent as an int to DVROpenConnection2, DVRCheckDevice and DVRCheckDeviceCaps; AutoDetect
        /// is the only negative value.
        /// </summary>
        public enum DEVICETYPE : int
        {
            AutoDetect = -1,
            NORMALDVR = 0x00000000,
            VS3001 = 0x00010001,
            VS3004 = 0x00010002,
            VS3104 = 0x00010003,
            XM3100 = 0x00020001,
            XM5000 = 0x00020002,
            XM7000 = 0x00020003,
            NVSRecorder = 0x00030001,
            NVSStreamer = 0x00030002,
            TRIUMU = 0x00040001,
            TRIUMT = 0x00050001,
            TRIUMT_V2 = 0x00050002,
            TRIUMH_V2 = 0x00060002,
            CLEBOPM20S = 0x00070001,
            CLEBOPM10S = 0x00070002,
            /// <summary>
            /// Shares 0x00070002 with CLEBOPM10S, so the two compare equal and a switch cannot have
            /// a separate case for each.
            /// </summary>
            CLEBOPM10HT = 0x00070002,
            CLEBOETSON = 0x00070003,
            CLEBOMT = 0x00070004,
            CLEBOMD = 0x00070005,
            TRIUMSH = 0x00080001,
            LEGACY = 0x00090001,
        }

        /// <summary>
        /// Negative values are failures, 0 means still searching, and positive values are progress
        /// states, so a status below zero can end a clip search loop.
        /// </summary>
        public enum ClipSearchStatus : int
        {
            SocketError = -3,
            InvalidData = -2,
            Fail = -1,
            Searching = 0,
            Finish = 1,
            Find = 2,
            Formatting = 3,
        }

        /// <summary>
        /// Passed as LogCmd to DVRLogExport; by name, LogOpen and LogOpenResult go with Open, and
        /// LogRead and LogReadResult with Read.
        /// </summary>
        public enum LogCommand : int
        {
            Open = 0x0000,
            Read = 0x0001,
            Close = 0x0002,
        }

        /// <summary>
        /// Given to DVRLogExport through an IntPtr, so it must be copied into unmanaged memory with
        /// Marshal.StructureToPtr first.
        /// </summary>
        public struct LogOpen
        {
            public int cbSize;
            public int LogType;        // 0 for all logs
            public SystemTime ExportDate;
        }

        public struct LogOpenResult
        {
            public int cbSize;
            public int LogRecCount;
            public int LogVersion;
        }

        public struct LogRead
        {
            public int cbSize;
            public int RequestCount;
        }

        public struct LogReadResult
        {
            public int cbSize;
            public int LogRecNo;
            public IntPtr LogBuffer;
            public int LogSize;
        }

        /// <summary>
        /// Stop is 0 and the eight directions run 1–8; passed with a speed to DVRPanTiltMove.
        /// </summary>
        public enum PTZMoveDirection : int
        {
            Stop = 0,
            MoveUp = 1,
            MoveDown = 2,
            MoveLeft = 3,
            MoveRight = 4,
            MoveUpRight = 5,
            MoveUpLeft = 6,
            MoveDownRight = 7,
            MoveDownLeft = 8
        }

        /// <summary>
        /// Bits combine for DVRPanTiltSetSpeed's TypeBitSet, e.g. ZoomIn | ZoomOut is 0x0C.
        /// </summary>
        public enum PTZSpeedType : int
        {
            PTZSpeedPanMove = 0x01,    // Setting Pan and Tilt speed values together.
            PTZSpeedTiltMove = 0x02, // Setting Tilt speed value separately.
            PTZSpeedZoomIn = 0x04, // Setting Zoom In speed value separately.
            PTZSpeedZoomOut = 0x08, // Setting Zoom Out speed value separately.
            PTZSpeedFocusIn = 0x10, // Setting Focus In speed value separately.
            PTZSpeedFocusOut = 0x20, // Setting Focus Out speed value separately.
            /// <summary>
            /// 0xff sets every bit in the low byte, covering the six single bits (0x3F) and two
            /// more.
            /// </summary>
            PTZSpeedAllValue = 0xff // Setting all speed values.
        }

        /// <summary>
        /// Four 32-bit words, 128 bits in all, filled through DVRGetHydChannelMask's out parameter,
        /// where the marshaller creates the array.
        /// </summary>
        public struct QuadDWORD
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public int[] dwValue;
        }

        /// <summary>
        /// sndPlaySound flags: SND_MEMORY makes the pointer an in-memory wave image rather than a
        /// name, and SND_ASYNC returns before playback ends, so the two together need the buffer
        /// kept alive while it plays.
        /// </summary>
        public enum SND : int
        {
            SND_SYNC = 0,
            SND_ASYNC = 0x0001,
            SND_MEMORY = 0x0004
        }

        /// <summary>
        /// ORIGINAL through DECOMPRESSED are 1–3 while the force values are 0x80 and 0xF1–0xF2, so
        /// these are distinct choices rather than combinable flags.
        /// </summary>
        public enum SearchFormat : uint
        {
            ORIGINAL = 0x00000001,     //Search Original BitStream
            COMPRESSED = 0x00000002,   //Search Compressed BitStream
            DECOMPRESSED = 0x00000003, //Requst Uncompressed Image
            FORCE_JPEG = 0x00000080,   //Force-Request JPEG Image
            FORCE_RGB24 = 0x000000F1,  //Force_Request RGB24 Image
            FORCE_YUV422 = 0x000000F2, //Force_Request YUV422 Image
        }

        /// <summary>
        /// Argument struct for DVRSetupGet and DVRSetupSet, which take IntPtr, so it goes through
        /// Marshal.StructureToPtr and back through Marshal.PtrToStructure.
        /// </summary>
        public struct SetupArg_FrameInfo
        {
            public int cbSize;
            public int nCameraNo;
            public int dwSettingEffect;
        }

        public struct SetupArg_PositionName
        {
            public int cbSize;
            public int nCameraNo;
        }

        public struct SetupValue_FrameInfo
        {
            public int cbSize;
            public int nFPS;
            public int nSaveFPS;
            public int nResolution;
            public int nQuality;
            public int nSensitivity;
        }

        public struct SetupValue_PositionName
        {
            public int cbSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string szPositionName;
        }

        /// <summary>
        /// Same eight 16-bit fields as Win32 SYSTEMTIME, 16 bytes with 2-byte alignment.
        /// </summary>
        public struct SystemTime
        {
            public Int16 wYear;
            public Int16 wMonth;
            public Int16 wDayOfWeek;
            public Int16 wDay;
            public Int16 wHour;
            public Int16 wMinute;
            public Int16 wSecond;
            public Int16 wMilliseconds;
        }

        /// <summary>
        /// The 128-element char array is laid out inline in the struct's character set;
        /// TIDSearchReal keeps the same text field but stores the time as an int.
        /// </summary>
        public struct TIDSearch
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public char[] SearchTID;
            public SystemTime SearchTime;
        }

        public struct TIDSearchReal
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public char[] SearchTID;
            public int SearchTime;
        }

        /// <summary>
        /// Mirrors Win32 TIME_ZONE_INFORMATION: the names are 32 UTF-16 units as shorts and the
        /// biases are minutes, 172 bytes in all.
        /// </summary>
        public struct TimeZoneInformation
        {
            public int Bias;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public short[] StandardName;
            [MarshalAs(UnmanagedType.Struct)]
            public SystemTime StandardDate;
            public int StandardBias;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public short[] DaylightName;
            [MarshalAs(UnmanagedType.Struct)]
            public SystemTime DaylightDate;
            public int DaylightBias;
        }

        public enum VideoQualityTypeForSetup : int
        {
            Low = 0,
            Middle = 1,
            Fine = 2,
            SuperFine = 3,
            UltraFine = 4
        }

        public enum VideoResolutionType : int
        {
            Quad = 0,
            Half = 1,
            Full = 2
        }

        public enum VoiceChatEvent : uint
        {
            DVRVOICECHAT_EVENT_RECVDATA = 0x00000001,
            DVRVOICECHAT_EVENT_NOTIFY = 0x00000002,
        }

        /// <summary>
        /// Mirrors WAVEFORMATEX packed to 18 bytes; nAvgBytesPerSec equals nSamplesPerSec ×
        /// nBlockAlign, e.g. 8000 Hz mono 16-bit gives a block align of 2 and 16000 bytes per
        /// second, and cbSize counts any extra bytes after the struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WaveFormatEx
        {
            public ushort wFormatTag;
            public ushort nChannels;
            public uint nSamplesPerSec;
            public uint nAvgBytesPerSec;
            public ushort nBlockAlign;
            public ushort wBitsPerSample;
            public ushort cbSize;
        }

        /// <summary>
        /// Only WM_CLOSE (0x10), the standard Win32 close message.
        /// </summary>
        public enum Windows : int
        {
            WM_CLOSE = 0x0010
        }

        /// <summary>
        /// ANSI entry points of the standard window procedure helpers, with handles held as 32-bit
        /// ints.
        /// </summary>
        [DllImport("user32", EntryPoint = "DefWindowProcA")]
        private static extern int DefWindowProc(int hwnd, int wMsg, int wParam, int lParam);

        [DllImport("user32", EntryPoint = "CallWindowProcA")]
        private static extern int CallWindowProc(int lpPrevWndFunc, int hwnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// Two signatures over one export: this one installs a managed window procedure, and the
        /// int overload below writes a plain value, such as a previously saved procedure address,
        /// back.
        /// </summary>
        [DllImport("user32", EntryPoint = "SetWindowLongA")]
        private static extern int SetWindowLong(int hwnd, int nIndex, WindowProcDelegate dwNewLong);

        /// <summary>
        /// Returns the value it replaced, which CallWindowProc can use to forward messages to the
        /// previous procedure.
        /// </summary>
        [DllImport("user32", EntryPoint = "SetWindowLongA")]
        private static extern int SetWindowLongPrev(int hwnd, int nIndex, int dwNewLong);

        /// <summary>
        /// The ref long passes the address of a 64-bit value as lParam, not the value itself.
        /// </summary>
        [DllImport("user32", EntryPoint = "PostMessageA")]
        public static extern int PostMessage(int hwnd, int wMsg, int wParam, ref long lParam);

        /// <summary>
        /// Takes an IntPtr so either a string pointer or a memory wave image can be given,
        /// depending on the SND flags.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "sndPlaySoundA")]
        public static extern bool sndPlaySound(IntPtr lpszSoundName, int uFlags);
        /// <summary>
        /// The bool marshals as a 4-byte BOOL; the library reports success as its own bool result
        /// rather than a DVRResult.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRInitLibrary")]
        public static extern bool DVRInitLibrary(bool isWindowApp);

        [DllImport("EvlaVex", EntryPoint = "DVRFreeLibrary")]
        public static extern void DVRFreeLibrary();

        [DllImport("EvlaVex", EntryPoint = "DVRGetLibraryVersion")]
        public static extern uint DVRGetLibraryVersion();

        /// <summary>
        /// Fills DVRDeviceInfo in place, including its packed 40-byte model name.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRDeviceAutoDetect")]
        public static extern DVRResult DVRDeviceAutoDetect(string SiteIP, ushort WebPort, ref DVRDeviceInfo DeviceInfo);

        [DllImport("EvlaVex", EntryPoint = "DVRCheckDevice")]
        public static extern bool DVRCheckDevice(int DeviceType);

        /// <summary>
        /// Returns an int rather than a bool, so the answer is a number for the queried capability.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRCheckDeviceCaps")]
        public static extern int DVRCheckDeviceCaps(int DeviceType, DeviceCaps Capability);

        [DllImport("EvlaVex", EntryPoint = "DVRCheckSiteCaps")]
        public static extern int DVRCheckSiteCaps(int Handle, DeviceCaps Capability);


        /// <summary>
        /// Returns the connection handle used by the site-level calls; DVRCloseConnection takes
        /// that handle back.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVROpenConnection")]
        public static extern int DVROpenConnection();

        [DllImport("EvlaVex", EntryPoint = "DVROpenConnection2")]
        public static extern int DVROpenConnection2(int DeviceType);

        [DllImport("EvlaVex", EntryPoint = "DVRCloseConnection")]
        public static extern DVRResult DVRCloseConnection(int Handle);

        /// <summary>
        /// Strings marshal as ANSI with the default character set; AReadTimeOut is passed straight
        /// through as an int.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRConnectSite")]
        public static extern DVRResult DVRConnectSite(int Handle, string SiteIP, int SitePort, string UserID, string Password, int AReadTimeOut);

        [DllImport("EvlaVex", EntryPoint = "DVRDisconnectSite")]
        public static extern DVRResult DVRDisconnectSite(int Handle);

        [DllImport("EvlaVex", EntryPoint = "DVRSetCallbackFlag")]
        public static extern DVRResult DVRSetCallbackFlag(int Handle, int CallbackFlag);

        /// <summary>
        /// Two overloads map to one export: this one passes the window and callback as raw ints,
        /// the next passes a managed delegate that must stay referenced while live video runs.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRStartLive")]
        public static extern DVRResult DVRStartLive(int Handle, int WindowHandle, int CallBack, int CallbackInstance);

        /// <summary>
        /// The second argument is unused here, and the delegate is marshalled as a StdCall function
        /// pointer.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRStartLive")]
        public static extern DVRResult DVRStartLive(int Handle, int dummy, LiveCallBackDelegate CallBack, int CallbackInstance);

        /// <summary>
        /// DataType chooses between original and decompressed frames for the callback given as an
        /// int.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRStartLiveEx")]
        public static extern DVRResult DVRStartLiveEx(int Handle, int CallBack, int CallbackInstance, DVRVideoDataType DataType);

        [DllImport("EvlaVex", EntryPoint = "DVRStopLive")]
        public static extern DVRResult DVRStopLive(int Handle);

        [DllImport("EvlaVex", EntryPoint = "DVRSetLiveMask")]
        public static extern DVRResult DVRSetLiveMask(int Handle, int dwLiveMask);

        [DllImport("EvlaVex", EntryPoint = "DVRSetLiveMaskEx")]
        public static extern DVRResult DVRSetLiveMaskEx(int Handle, int nMaskIndex, int dwLiveMask);

        [DllImport("EvlaVex", EntryPoint = "DVRSetImageFormat")]
        public static extern DVRResult DVRSetImageFormat(int Handle, int Format);

        [DllImport("EvlaVex", EntryPoint = "DVRGetImageFormat")]
        public static extern DVRResult DVRGetImageFormat(int Handle, out int Format);

        /// <summary>
        /// The byte array is passed as a pointer to its first element; size comes back as an out
        /// int for the bytes written.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRGetLiveImage")]
        public static extern DVRResult DVRGetLiveImage(int Handle, int CameraNo, [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, out int size);

        [DllImport("EvlaVex", EntryPoint = "DVRDrawLiveImage")]
        public static extern DVRResult DVRDrawLiveImage(int Handle, int CameraNo, int DestDC, [MarshalAs(UnmanagedType.Struct)] ref RECT DestRect);

        [DllImport("EvlaVex", EntryPoint = "DVRGetSiteInfo")]
        public static extern DVRResult DVRGetSiteInfo(int Handle, [MarshalAs(UnmanagedType.Struct)] ref DVRSiteInfo lpSiteInfo);

        [DllImport("EvlaVex", EntryPoint = "DVRGetCameraInfo")]
        public static extern DVRResult DVRGetCameraInfo(int Handle, int CameraNo, [MarshalAs(UnmanagedType.Struct)] ref DVRCameraInfo lpCameraInfo);

        /// <summary>
        /// Status words come back through ref uint; test them with the CAM_STAT and SITE_STAT
        /// masks.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRGetCameraStatus")]
        public static extern DVRResult DVRGetCameraStatus(int Handle, int CameraNo, ref uint lpdwStatus);

        [DllImport("EvlaVex", EntryPoint = "DVRGetRelayStatus")]
        public static extern DVRResult DVRGetRelayStatus(int Handle, ref uint lpdwStatus);

        [DllImport("EvlaVex", EntryPoint = "DVRGetSensorStatus")]
        public static extern DVRResult DVRGetSensorStatus(int Handle, ref uint lpdwStatus);

        [DllImport("EvlaVex", EntryPoint = "DVRGetSiteStatus")]
        public static extern DVRResult DVRGetSiteStatus(int Handle, ref uint lpdwStatus);

        [DllImport("EvlaVex", EntryPoint = "DVRForceFullScreen")]
        public static extern DVRResult DVRForceFullScreen(int Handle, int CameraNo);

        [DllImport("EvlaVex", EntryPoint = "DVRForceScreenDivision")]
        public static extern DVRResult DVRForceScreenDivision(int Handle, int nDivision, int nBoard);

        [DllImport("EvlaVex", EntryPoint = "DVRForceIntensive")]
        public static extern DVRResult DVRForceIntensive(int Handle, int CameraNo);

        [DllImport("EvlaVex", EntryPoint = "DVRSetInstantRecordStatus")]
        public static extern DVRResult DVRSetInstantRecordStatus(int Handle, int CameraNo, bool bOnOff);

        [DllImport("EvlaVex", EntryPoint = "DVRGetLiveTransResolution")]
        public static extern DVRResult DVRGetLiveTransResolution(int Handle, int CameraNo, out int nResolution);

        [DllImport("EvlaVex", EntryPoint = "DVRSetLiveTransResolution")]
        public static extern DVRResult DVRSetLiveTransResolution(int Handle, int CameraNo, int nResolution);

        [DllImport("EvlaVex", EntryPoint = "DVRSetRelay")]
        public static extern DVRResult DVRSetRelay(int Handle, int RelayNo, bool bOnOff);

        [DllImport("EvlaVex", EntryPoint = "DVRSensorFire")]
        public static extern DVRResult DVRSensorFire(int Handle, int SensorNo, bool bOnOff);

        /// <summary>
        /// Three overloads over one export: a raw pointer, a StringBuilder the native side may
        /// write into, and a read-only string.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRControlDevice")]
        public static extern DVRResult DVRControlDevice(int Handle, int nControlCmd, IntPtr pControlData);

        /// <summary>
        /// The native buffer is sized from the StringBuilder's Capacity, so capacity must be set
        /// before the call for any reply text.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRControlDevice")]
        public static extern DVRResult DVRControlDevice(int Handle, int nControlCmd, [MarshalAs(UnmanagedType.LPStr)] StringBuilder pControlData);

        /// <summary>
        /// Copied out as an ANSI string only; changes made natively are not returned.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRControlDevice")]
        public static extern DVRResult DVRControlDevice(int Handle, int nControlCmd, string pControlData);

        [DllImport("EvlaVex", EntryPoint = "DVRQueryDevice")]
        public static extern DVRResult DVRQueryDevice(int Handle, int nQueryCmd, int nArg, IntPtr pQueryData);

        [DllImport("EvlaVex", EntryPoint = "DVRGetAlarmInfo")]
        public static extern DVRResult DVRGetAlarmInfo(int Handle, [MarshalAs(UnmanagedType.Struct)] ref DVRTransaction DVRTrans);

        [DllImport("EvlaVex", EntryPoint = "DVRSetTransactionID")]
        public static extern DVRResult DVRSetTransactionID(int Handle, string TID, IntPtr DVRTrans);

        /// <summary>
        /// ptrAddr carries an address as a 32-bit int.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRSetupCommand")]
        public static extern DVRResult DVRSetupCommand(int Handle, int SetupIndex, int CmdKind, int ptrAddr);

        /// <summary>
        /// CameraNo goes by ref as a short, so the native side can write a value back into it.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRStartLiveDisplay")]
        public static extern DVRResult DVRStartLiveDisplay(int Handle, ref short CameraNo, [MarshalAs(UnmanagedType.Struct)] ref RECT DestRect, int Handle2, int Size, byte DrawOpt);

        [DllImport("EvlaVex", EntryPoint = "DVRStopLiveDisplay")]
        public static extern DVRResult DVRStopLiveDisplay(int Handle, int DisplayID);

        [DllImport("EvlaVex", EntryPoint = "DVRSetInstallCode")]
        public static extern void DVRSetInstallCode(int Handle, int InstallCode, int SubInstallCode);

        [DllImport("EvlaVex", EntryPoint = "DVRGetSiteInfoStructure")]
        public static extern DVRResult DVRGetSiteInfoStructure(int Handle, [MarshalAs(UnmanagedType.Struct)] ref DVRSiteInfoStructure SiteInfoStructure);

        /// <summary>
        /// Returns a channel count and the 128-bit QuadDWORD mask together through out parameters.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRGetHydChannelMask")]
        public static extern DVRResult DVRGetHydChannelMask(int Handle, out int dwChannelCount, [MarshalAs(UnmanagedType.Struct)] out QuadDWORD HydChannelMask);

        [DllImport("EvlaVex", EntryPoint = "DVRGetHardwareInfo")]
        public static extern DVRResult DVRGetHardwareInfo(int Handle, [MarshalAs(UnmanagedType.Struct)] ref DVRHardwareInfo HardwareInfo);


        /// <summary>
        /// The search handle comes back through ref int; DVRSearchClose ends that search session.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRSearchOpen")]
        public static extern DVRResult DVRSearchOpen(int Handle, ref int lpSearchHandle);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchClose")]
        public static extern DVRResult DVRSearchClose(int SearchHandle);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchSetCamera")]
        public static extern DVRResult DVRSearchSetCamera(int SearchHandle, int dwCamera);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchSetCameraEx")]
        public static extern DVRResult DVRSearchSetCameraEx(int SearchHandle, int nMaskIndex, int dwCamera);

        /// <summary>
        /// First/Next pairs walk recorded frames from a start time, with bBackward choosing the
        /// direction and Skip the step size on Next.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRSearchFirst")]
        public static extern DVRResult DVRSearchFirst(int SearchHandle, ref SystemTime ADateTime, bool bBackward, [MarshalAs(UnmanagedType.Struct)] ref DVRSearchResult SearchResult);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchNext")]
        public static extern DVRResult DVRSearchNext(int SearchHandle, bool bBackward, int Skip, [MarshalAs(UnmanagedType.Struct)] ref DVRSearchResult lpSearchResult);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchFirstEx")]
        public static extern DVRResult DVRSearchFirstEx(int SearchHandle, [MarshalAs(UnmanagedType.Struct)] ref DVRSearchOption SearchOption, bool bBackward, [MarshalAs(UnmanagedType.Struct)] ref DVRSearchResultEx SearchResult);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchNextEx")]
        public static extern DVRResult DVRSearchNextEx(int SearchHandle, bool bBackward, int Skip, [MarshalAs(UnmanagedType.Struct)] ref DVRSearchResultEx lpSearchResult);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchFirstAudio")]
        public static extern DVRResult DVRSearchFirstAudio(int SearchHandle, int Channel, ref SystemTime ADateTime, [MarshalAs(UnmanagedType.Struct)] ref DVRSearchAudioResult lpSearchAudioResult);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchNextAudio")]
        public static extern DVRResult DVRSearchNextAudio(int SearchHandle, [MarshalAs(UnmanagedType.Struct)] ref DVRSearchAudioResult lpSearchAudioResult);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchGetAudioData")]
        public static extern DVRResult DVRSearchGetAudioData(int SearchHandle, IntPtr lpAudioBuffer);

        /// <summary>
        /// Two overloads over one export: raw memory or a managed byte array; nBufferSize should
        /// match the bytes really available.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRSearchGetImage")]
        public static extern DVRResult DVRSearchGetImage(int SearchHandle, int nCamera, IntPtr lpBuffer, int nBufferSize);

        /// <summary>
        /// The array goes as a pointer to its first element, so its Length must be at least
        /// nBufferSize.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRSearchGetImage")]
        public static extern DVRResult DVRSearchGetImage(int SearchHandle, int nCamera, [MarshalAs(UnmanagedType.LPArray)] Byte[] lpBuffer, int nBufferSize);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchDrawImage")]
        public static extern DVRResult DVRSearchDrawImage(int SearchHandle, int nCamera, int DestDC, [MarshalAs(UnmanagedType.Struct)] ref RECT DestRect);

        /// <summary>
        /// ClipSearchStatus comes back by ref next to the DVRResult, so both must be checked on
        /// each call.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRSearchClipFirst")]
        public static extern DVRResult DVRSearchClipFirst(int SearchHandle, [MarshalAs(UnmanagedType.Struct)] ref SystemTime StartTime, [MarshalAs(UnmanagedType.Struct)] ref SystemTime EndTime, int EntityType, ref DVRIndexClipData Result, ref ClipSearchStatus SearchStatus);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchClipNext")]
        public static extern DVRResult DVRSearchClipNext(int SearchHandle, [MarshalAs(UnmanagedType.Struct)] ref DVRIndexClipData Result, ref ClipSearchStatus SearchStatus);
        [DllImport("EvlaVex", EntryPoint = "DVRSearchClipData")]
        public static extern DVRResult DVRSearchClipData(int SearchHandle, int nClipID, int nSMIndex, [MarshalAs(UnmanagedType.Struct)] ref DVRSearchResult lpSearchResult);

        /// <summary>
        /// TIDSearch is passed by value, so native code gets a copy and cannot change it.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRSearchTransactionID")]
        public static extern DVRResult DVRSearchTransactionID(int SearchHandle, [MarshalAs(UnmanagedType.Struct)] TIDSearch ATIDSearch, [MarshalAs(UnmanagedType.Struct)] ref DVRSearchResult SearchResult);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchStartOfEvent")]
        public static extern DVRResult DVRSearchStartOfEvent(int SearchHandle, [MarshalAs(UnmanagedType.Struct)] ref DVRSearchResult SearchResult);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchEndOfEvent")]
        public static extern DVRResult DVRSearchEndOfEvent(int SearchHandle, [MarshalAs(UnmanagedType.Struct)] ref DVRSearchResult SearchResult);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchGetStatusInMonth")]
        public static extern DVRResult DVRSearchGetStatusInMonth(int SearchHandle, int nYear, int nMonth, ref int SearchResult);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchGetStatusInDay")]
        public static extern DVRResult DVRSearchGetStatusInDay(int SearchHandle, int nYear, int nMonth, int nDay, IntPtr pSearchResult);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchGetTransResolution")]
        public static extern DVRResult DVRSearchGetTransResolution(int SearchHandle, int nCamera, ref int nResolution);

        [DllImport("EvlaVex", EntryPoint = "DVRSearchSetTransResolution")]
        public static extern DVRResult DVRSearchSetTransResolution(int SearchHandle, int nCamera, int nResolution);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltLock")]
        public static extern DVRResult DVRPanTiltLock(int Handle);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltUnLock")]
        public static extern DVRResult DVRPanTiltUnLock(int Handle);

        /// <summary>
        /// Bool marshals as BOOL; the repeat interval goes as an unsigned 32-bit value.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltEnableAsyncControl")]
        public static extern DVRResult DVRPanTiltEnableAsyncControl(int Handle, bool bEnable, uint nAutoRepeatInterval);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltCameraSelect")]
        public static extern DVRResult DVRPanTiltCameraSelect(int Handle, int CameraNo);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltMove")]
        public static extern DVRResult DVRPanTiltMove(int Handle, PTZMoveDirection nDirection, int nSpeed);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltMovePreset")]
        public static extern DVRResult DVRPanTiltMovePreset(int Handle, int nPreset);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltSetPreset")]
        public static extern DVRResult DVRPanTiltSetPreset(int Handle, int nPreset);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltClearPreset")]
        public static extern DVRResult DVRPanTiltClearPreset(int Handle, int nPreset);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltZoomIn")]
        public static extern DVRResult DVRPanTiltZoomIn(int Handle);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltZoomOut")]
        public static extern DVRResult DVRPanTiltZoomOut(int Handle);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltFocusIn")]
        public static extern DVRResult DVRPanTiltFocusIn(int Handle);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltFocusOut")]
        public static extern DVRResult DVRPanTiltFocusOut(int Handle);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltIrisOpen")]
        public static extern DVRResult DVRPanTiltIrisOpen(int Handle);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltIrisClose")]
        public static extern DVRResult DVRPanTiltIrisClose(int Handle);

        /// <summary>
        /// TypeBitSet takes PTZSpeedType bits, so one call can set several speeds at once.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltSetSpeed")]
        public static extern DVRResult DVRPanTiltSetSpeed(int Handle, int TypeBitSet, int Camera, int Speed);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltControlWiper")]
        public static extern DVRResult DVRPanTiltControlWiper(int Handle, int Camera);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltControlLight")]
        public static extern DVRResult DVRPanTiltControlLight(int Handle, int Camera);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltControlTour")]
        public static extern DVRResult DVRPanTiltControlTour(int Handle, int Camera);

        /// <summary>
        /// Same struct for reading and writing absolute position; dwSetFlag sits in the first 4
        /// bytes with cbSize.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltAbsoluteGet")]
        public static extern DVRResult DVRPanTiltAbsoluteGet(int Handle, [MarshalAs(UnmanagedType.Struct)] ref DVRAbsolutePTZ lpAbsolutePTZ);

        [DllImport("EvlaVex", EntryPoint = "DVRPanTiltAbsoluteSet")]
        public static extern DVRResult DVRPanTiltAbsoluteSet(int Handle, [MarshalAs(UnmanagedType.Struct)] ref DVRAbsolutePTZ lpAbsolutePTZ);

        /// <summary>
        /// Start, apply and end calls bracket a setup session on the connection handle, separate
        /// from the Get/Set calls below.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRSetupStart")]
        public static extern DVRResult DVRSetupStart(int Handle);

        [DllImport("EvlaVex", EntryPoint = "DVRSetupEnd")]
        public static extern DVRResult DVRSetupEnd(int Handle);

        [DllImport("EvlaVex", EntryPoint = "DVRSetupApply")]
        public static extern DVRResult DVRSetupApply(int Handle);

        /// <summary>
        /// nSetupKind takes a DVRSetupKind value; arg and value travel through unmanaged memory the
        /// caller allocates and frees.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRSetupGet")]
        public static extern DVRResult DVRSetupGet(int Handle, int nSetupKind, IntPtr setupArg, IntPtr setupValue);

        [DllImport("EvlaVex", EntryPoint = "DVRSetupSet")]
        public static extern DVRResult DVRSetupSet(int Handle, int nSetupKind, IntPtr setupArg, IntPtr setupValue);

        /// <summary>
        /// LogCmd takes a LogCommand value; the param and result pointers are caller-allocated
        /// copies of the matching Log structs.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRLogExport")]
        public static extern DVRResult DVRLogExport(int Handle, int LogCmd, IntPtr LogParam, IntPtr LogResult);

        /// <summary>
        /// The open parameter is passed by ref and holds the callback delegate that carries voice
        /// events.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRVoiceChatOpen")]
        public static extern DVRResult DVRVoiceChatOpen(int Handle, [MarshalAs(UnmanagedType.Struct)] ref DVRVoiceChatOpenParam lpstOpenParam);

        [DllImport("EvlaVex", EntryPoint = "DVRVoiceChatClose")]
        public static extern DVRResult DVRVoiceChatClose(int Handle);

        [DllImport("EvlaVex", EntryPoint = "DVRVoiceCaptureStart")]
        public static extern DVRResult DVRVoiceCaptureStart(int Handle, [MarshalAs(UnmanagedType.Struct)] ref DVRVoiceCaptureStartParam lpStartParam);

        [DllImport("EvlaVex", EntryPoint = "DVRVoiceCaptureStop")]
        public static extern DVRResult DVRVoiceCaptureStop(int Handle, [MarshalAs(UnmanagedType.Struct)] ref DVRVoiceCaptureStopParam lpStopParam);

        [DllImport("EvlaVex", EntryPoint = "DVRVoiceListenStart")]
        public static extern DVRResult DVRVoiceListenStart(int Handle, [MarshalAs(UnmanagedType.Struct)] ref DVRVoiceListenStartParam lpStartParam);

        [DllImport("EvlaVex", EntryPoint = "DVRVoiceListenStop")]
        public static extern DVRResult DVRVoiceListenStop(int Handle, [MarshalAs(UnmanagedType.Struct)] ref DVRVoiceListenStopParam lpStopParam);

        [DllImport("EvlaVex", EntryPoint = "DVRVoiceTalkSend")]
        public static extern DVRResult DVRVoiceTalkSend(int Handle, [MarshalAs(UnmanagedType.Struct)] ref DVRVoiceTalkSendParam lpSendParam);


        /// <summary>
        /// Paths marshal as ANSI; AppHandle is a 32-bit int.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRTwowayAudioStart")]
        public static extern DVRResult DVRTwowayAudioStart(int Handle, string szExePath, int AppHandle);

        [DllImport("EvlaVex", EntryPoint = "DVRTwowayAudioStop")]
        public static extern DVRResult DVRTwowayAudioStop(int Handle);

        /// <summary>
        /// Takes no connection handle; the callback is a raw int address plus its instance value.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRAlarmMonitorStart")]
        public static extern DVRResult DVRAlarmMonitorStart(int Port, string SavePath, string DBPath, int AlarmCallBack, int AlarmCallBackInstance);

        [DllImport("EvlaVex", EntryPoint = "DVRAlarmMonitorStop")]
        public static extern DVRResult DVRAlarmMonitorStop();

        /// <summary>
        /// resultSize goes by ref, so the native side can write a size back; pCheckFrom is a
        /// SystemTime by ref.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRHealthCheckRun")]
        public static extern DVRResult DVRHealthCheckRun(int Handle, string SiteIP, int SitePort, string UserID, string Password, [MarshalAs(UnmanagedType.Struct)] ref SystemTime pCheckFrom, ref UInt32 resultSize);

        /// <summary>
        /// Same export with the start time as a raw pointer, which allows IntPtr.Zero when no start
        /// time is given.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRHealthCheckRun")]
        public static extern DVRResult DVRHealthCheckRun(int Handle, string SiteIP, int SitePort, string UserID, string Password, IntPtr pCheckFrom, ref UInt32 resultSize);

        /// <summary>
        /// Text is copied into the StringBuilder as ANSI; its Capacity must cover resultSize for
        /// the reply to fit.
        /// </summary>
        [DllImport("EvlaVex", EntryPoint = "DVRHealthCheckGetResult")]
        public static extern DVRResult DVRHealthCheckGetResult(int Handle, [MarshalAs(UnmanagedType.LPStr)] StringBuilder resultData, UInt32 resultSize);

        /// <summary>
        /// Maps each named DVRResult to a fixed message through the switch, one case per enum
        /// member.
        /// </summary>
        public static string DVRResultToString(DVRResult err)
        {
            switch (err)
            {
                case DVRResult.OK:
                    return "Routine completed successfully";
                case DVRResult.InvalidHandle:
                    return "Invalid Windows handle value";
                case DVRResult.InvalidOperation:
                    return "Invalid command";
                case DVRResult.InvalidParam:
                    return "Invalid parameter value";
                case DVRResult.NotImplemented:
                    return "Not implemented yet";
                case DVRResult.UserError:
                    return "Invalid Login";
                case DVRResult.PassError:
                    return "Invalid Password";
                case DVRResult.OperationFail:
                    return "Operation failed";
                case DVRResult.SocketError:
                    return "TCP/IP Socket connection error";
                case DVRResult.ConnectTimeout:
                    return "TCP/IP Socket connection Timed out";
                case DVRResult.SocketReadTimeout:
                    return "TCP/IP Socket reading operation timed out";
                case DVRResult.ExistsConnection:
                    return "Another connection is already established.";
                case DVRResult.NoExistConnection:
                    return "No connection yet, please make a connection first.";
                case DVRResult.SearchNoFile:
                    return "Search File but, no exist.";
                case DVRResult.NoImage:
                    return "Invalid Setup Command";
                case DVRResult.SearchSeekTime:
                    return "End of data file!";
                case DVRResult.AlreadyInUse:
                    return "Already in use!";
                case DVRResult.AlreadyOpen:
                    return "Already opened!";
                case DVRResult.NotOpened:
                    return "Not opened!";
                case DVRResult.PermissionDenied:
                    return "Permission denied!";
                case DVRResult.ConnectionRefused:
                    return "Connection refused!";
                case DVRResult.LocalSearch_Fail:
                    return "Local Search - Fail";
                case DVRResult.LocalSearch_NoSearch:
                    return "Local Search - No Search";
                case DVRResult.LocalSearch_NoLogin:
                    return "Local Search - No Login";
                case DVRResult.LocalSearch_OnSetup:
                    return "Local Search - On Setup";
                case DVRResult.LocalSearch_OnMessageWnd:
                    return "Local Search - On Message Window";
                case DVRResult.LocalSearch_OnSearch:
                    return "Local Search - On Search";
                case DVRResult.LocalSearch_OutSearch:
                    return "Local Search - Out Search";
                case DVRResult.DatabaseOpenFail:
                    return "Database Open Fail!";
                case DVRResult.DatabaseNotExist:
                    return "Database not exists!";
                case DVRResult.CannotStart:
                    return "Can not start!";
                case DVRResult.NotStarted:
                    return "Not Started!";
                case DVRResult.ModuleNotLoaded:
                    return "Module not loaded!";
                case DVRResult.Warning:
                    return "Warning evoked!";
                case DVRResult.TimedOut:
                    return "Timed out!";
                case DVRResult.NotSupport:
                    return "Not Supported";
                case DVRResult.MaxConnectionExceed:
                    return "Max connection exceed";
                case DVRResult.UnsupportFirmware:
                    return "Firmware version unsupported!";
                // Reached for any value outside the named members, e.g. (DVRResult)0x26.
                default:
                    return "Unknown error!";
            }
        }
    }
}
