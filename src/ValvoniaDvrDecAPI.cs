/*
 * Declares P/Invoke bindings to a native DVR decoding library: result codes, flip modes, a
 * prepare-info struct, output format codes and the exported functions. DVRDecoderOpen yields an
 * integer handle that every other decoder call takes, several with a channel number too. The class
 * keeps no state, so the caller holds the handle until DVRDecoderClose.
 */
using System;
using System.Runtime.InteropServices;

namespace EvlaVex
{
	public static class ValvoniaDvrDecAPI
	{

		#region Enumerations

		/// <summary>
		/// Native functions return this as a 32-bit integer, so each explicit value must equal the
		/// number the library returns; 0 means success.
		/// </summary>
		public enum DECResult
		{
			DECRESULT_OK = 0,
			DECRESULT_INVALID_HANDLE = 1,
			DECRESULT_INVALID_PARAM = 2,
			DECRESULT_DCODING_PROGRESS = 3,
			DECRESULT_INVALID_CODECID = 4,
			DECRESULT_INVALID_CODECDATA = 5,
			DECRESULT_INVALID_FRAMEDATA = 6,
			DECRESULT_DECODEING_FAIL = 7,
			DECRESULT_KEYFRAME_NEEDED = 8,
			DECRESULT_MEMORY_ERROR = 9,
			DECRESULT_INITIALIZE_FAIL = 10,
			DECRESULT_GNERNAL_ERROR = 11,
			DECRESULT_SEQUENCE_ERROR = 12,
			DECRESULT_ENCODEING_FAIL = 13,
			DECRESULT_DECODING_GREEN = 14,
			DECRESULT_ALREADY_OPEN = 15,
			DECRESULT_DLL_NOT_FOUND = 16,
			DECRESULT_INVALID_DLL = 17,
			DECRESULT_UNKNOWN = 18,
			DECRESULT_NOMOREFRAME = 19,
			DECRESULT_EXCEPTION = 20,		// 예외가 발생했른지 여부
			DECRESULT_UNSUPPORTED = 21	// 지원하지 않음
		}

		/// <summary>
		/// Passed as its int value, implicitly Default 0, Normal 1 and Vertical 2, so reordering
		/// members changes what the library receives.
		/// </summary>
		public enum FlipMode
		{
			Default,	// 기본 방식이 전달해준 순방향이라면 해당 방식을 유지하고 역방향이라면 역전킴
			Normal,		// 순방향
			Vertical	// 역방향
		}

		#endregion

		#region Structures

		/// <summary>
		/// Sequential layout keeps the five 4-byte fields in declared order, 20 bytes in all, when
		/// passed by ref to DVRDecoderPrepare.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct DVRDecoderPrepareInfo
		{
			public UInt32 cbSize;
			public Int32 nChannelNo;
			public Int32 nWidth;
			public Int32 nHeight;
			public UInt32 dwDecodeSize;
		}

		#endregion

		public const UInt32 FOURCC_UNKNOWN = 0;

		public const UInt32 FOURCC_YUY2 = 0x32595559; // = 844715353,
		public const uint FOURCC_RGB24 = 0x32424752; // 843204434;



		/// <summary>
		/// Returns the handle directly rather than a DECResult.
		/// </summary>
		[DllImport("ValvoniaDvrDecLib.dll")]
		public static extern Int32 DVRDecoderOpen();
		[DllImport("ValvoniaDvrDecLib.dll")]
		public static extern DECResult DVRDecoderClose(Int32 hDecoder);
		[DllImport("ValvoniaDvrDecLib.dll")]
		public static extern DECResult DVRDecoderInitChannel(Int32 hDecoder, Int32 nChannelNo);
		[DllImport("ValvoniaDvrDecLib.dll")]
		public static extern DECResult DVRDecoderSetFormat(Int32 hDecoder, Int32 nChannelNo, UInt32 nOutCodecID, FlipMode flipMode);
		[DllImport("ValvoniaDvrDecLib.dll")]
		public static extern DECResult DVRDecoderPush(Int32 hDecoder, Int32 nChannelNo, IntPtr pEncodedData, UInt32 dwEncodedSize);
		[DllImport("ValvoniaDvrDecLib.dll")]
		public static extern DECResult DVRDecoderPrepare(Int32 hDecoder, [MarshalAs(UnmanagedType.Struct)] ref DVRDecoderPrepareInfo pPrepareInfo);
		/// <summary>
		/// Only the array's pointer is passed, with no length, so this call does not check the
		/// buffer size; the output format code comes back through nOutCodecID.
		/// </summary>
		[DllImport("ValvoniaDvrDecLib.dll")]
		public static extern DECResult DVRDecoderPop(Int32 hDecoder, [MarshalAs(UnmanagedType.LPArray)] byte[] pDecodeBuffer, ref UInt32 nOutCodecID);

		/// <summary>
		/// The four overloads bind one export, differing only in whether each buffer is a managed
		/// array or a raw pointer; bool marshals as a 4-byte BOOL.
		/// </summary>
		[DllImport("ValvoniaDvrDecLib.dll")]
		public static extern DECResult DVRConvertYUV2RGB([MarshalAs(UnmanagedType.LPArray)] byte[] YUVbuf, [MarshalAs(UnmanagedType.LPArray)] byte[] RGBbuf, int nW, int nH, bool bVerticalFlip);
		[DllImport("ValvoniaDvrDecLib.dll")]
		public static extern DECResult DVRConvertYUV2RGB(IntPtr YUVbuf, [MarshalAs(UnmanagedType.LPArray)] byte[] RGBbuf, int nW, int nH, bool bVerticalFlip);
		[DllImport("ValvoniaDvrDecLib.dll")]
		public static extern DECResult DVRConvertYUV2RGB(IntPtr YUVbuf, IntPtr RGBbuf, int nW, int nH, bool bVerticalFlip);
		[DllImport("ValvoniaDvrDecLib.dll")]
		public static extern DECResult DVRConvertYUV2RGB([MarshalAs(UnmanagedType.LPArray)] byte[] YUVbuf, IntPtr RGBbuf, int nW, int nH, bool bVerticalFlip);
	}
}
