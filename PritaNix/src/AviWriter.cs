/*
 * Writes Bitmaps into an AVI file through the Video for Windows API in avifil32.dll. The
 * constructor's steps depend on each other in order: start the library, create the file, add one
 * video stream running at fps frames per second, wrap it in a stream that compresses with the
 * given FOURCC codec, then give that stream the 24-bit bottom-up format of the frames it will
 * receive. WriteFrame scales, flips and appends one frame per call at the next position. Close
 * releases the three handles in the reverse of their creation order and ends the library session.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PritaNix
{
	/// <summary>
	/// Writes Bitmaps as the frames of an AVI file through Windows' avifil32.dll: one video stream
	/// at the given fps and size, compressed with the given codec (see AviCompression).
	/// </summary>
	public class AviWriter
	{
		/// <summary>
		/// Handles from avifil32; IntPtr.Zero means none is held.
		/// </summary>
		private IntPtr file = IntPtr.Zero;
		private IntPtr stream = IntPtr.Zero;
		private IntPtr compressedStream = IntPtr.Zero;
		private int width;
		private int height;
		/// <summary>
		/// Bytes in one uncompressed frame. Width 10 gives 30 bytes a row, which rounds up to 32,
		/// so a height of 5 gives 160.
		/// </summary>
		private int frameBytes;
		/// <summary>
		/// Index of the next frame in the stream; each successful WriteFrame writes one sample
		/// there and then adds one.
		/// </summary>
		private int position = 0;

		public AviWriter(string fileName, uint codec, uint fps, int width, int height)
		{
			this.width = width;
			this.height = height;
			// 24-bit rows are padded to a multiple of four bytes.
			frameBytes = ((width * 3 + 3) & ~3) * height;

			// Must come before every other avifil32 call; Close pairs it with AVIFileExit.
			AVIFileInit();
			Check(AVIFileOpen(out file, fileName, (int)AviOpenMode.CreateWrite, IntPtr.Zero), "AVIFileOpen");

			AVISTREAMINFO info = new AVISTREAMINFO();
			info.fccType = streamtypeVIDEO;
			info.fccHandler = codec;
			// Rate divided by scale is the frame rate, so a scale of 1 makes dwRate exactly fps.
			info.dwScale = 1;
			info.dwRate = fps;
			info.dwSuggestedBufferSize = frameBytes;
			info.rcFrame.right = width;
			info.rcFrame.bottom = height;
			Check(AVIFileCreateStream(file, out stream, ref info), "AVIFileCreateStream");

			AVICOMPRESSOPTIONS options = new AVICOMPRESSOPTIONS();
			options.fccType = streamtypeVIDEO;
			options.fccHandler = codec;
			// Frames written to compressedStream pass through the codec before they reach stream.
			Check(AVIMakeCompressedStream(out compressedStream, stream, ref options, IntPtr.Zero), "AVIMakeCompressedStream");

			BITMAPINFOHEADER format = new BITMAPINFOHEADER();
			format.biSize = Marshal.SizeOf(format);
			format.biWidth = width;
			format.biHeight = height;
			format.biPlanes = 1;
			format.biBitCount = 24;
			format.biSizeImage = frameBytes;
			// This is the format of the frames handed in: uncompressed 24-bit RGB, since
			// biCompression is left at 0. A positive biHeight marks the rows as bottom-up.
			Check(AVIStreamSetFormat(compressedStream, 0, ref format, format.biSize), "AVIStreamSetFormat");
		}

		/// <summary>
		/// Draws the bitmap at the stream's width and height and writes it as the next frame.
		/// </summary>
		public void WriteFrame(Bitmap bitmap)
		{
			// Drawing into a fresh 24-bit bitmap converts the pixel format and scales the source
			// to the stream size, so input of any size or format works.
			using (Bitmap frame = new Bitmap(width, height, PixelFormat.Format24bppRgb))
			{
				using (Graphics g = Graphics.FromImage(frame))
				{
					g.DrawImage(bitmap, 0, 0, width, height);
				}
				// A DIB holds its rows bottom-up.
				frame.RotateFlip(RotateFlipType.RotateNoneFlipY);
				// GDI+ pads each locked 24-bit row to four bytes, as frameBytes assumes, so the
				// buffer at Scan0 holds exactly frameBytes bytes.
				BitmapData data = frame.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
				try
				{
					// Every frame is flagged as a key frame. Check throws before position++ when
					// the write fails, so position counts only frames that were written.
					Check(AVIStreamWrite(compressedStream, position, 1, data.Scan0, frameBytes, AVIIF_KEYFRAME, IntPtr.Zero, IntPtr.Zero), "AVIStreamWrite");
					position++;
				}
				finally
				{
					frame.UnlockBits(data);
				}
			}
		}

		/// <summary>
		/// Releases the streams and the file, which finishes writing it.
		/// </summary>
		public void Close()
		{
			if (compressedStream != IntPtr.Zero) AVIStreamRelease(compressedStream);
			if (stream != IntPtr.Zero) AVIStreamRelease(stream);
			if (file != IntPtr.Zero) AVIFileRelease(file);
			// Zeroing the handles keeps a second Close from releasing them again.
			compressedStream = stream = file = IntPtr.Zero;
			AVIFileExit();
		}

		/// <summary>
		/// Turns a nonzero HRESULT into an ApplicationException that names the call and gives the
		/// code as eight hex digits.
		/// </summary>
		private static void Check(int result, string call)
		{
			if (result != 0)
				throw new ApplicationException(call + " failed: 0x" + result.ToString("X8"));
		}

		#region avifil32.dll

		private const uint streamtypeVIDEO = 0x73646976; // "vids"
		private const int AVIIF_KEYFRAME = 0x10;

		[StructLayout(LayoutKind.Sequential)]
		private struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		/// <summary>
		/// These structs are passed by reference to native calls, so field order and types follow
		/// the native layout, and Sequential keeps that order.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct AVISTREAMINFO
		{
			public uint fccType;
			public uint fccHandler;
			public int dwFlags;
			public int dwCaps;
			public short wPriority;
			public short wLanguage;
			public int dwScale;
			public uint dwRate;
			public int dwStart;
			public int dwLength;
			public int dwInitialFrames;
			public int dwSuggestedBufferSize;
			public int dwQuality;
			public int dwSampleSize;
			public RECT rcFrame;
			public int dwEditCount;
			public int dwFormatChangeCount;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string szName;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct AVICOMPRESSOPTIONS
		{
			public uint fccType;
			public uint fccHandler;
			public int dwKeyFrameEvery;
			public int dwQuality;
			public int dwBytesPerSecond;
			public int dwFlags;
			public IntPtr lpFormat;
			public int cbFormat;
			public IntPtr lpParms;
			public int cbParms;
			public int dwInterleaveEvery;
		}

		/// <summary>
		/// Windows BITMAPINFOHEADER layout. Its size, stored in biSize from Marshal.SizeOf, is also
		/// passed as cbFormat.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct BITMAPINFOHEADER
		{
			public int biSize;
			public int biWidth;
			public int biHeight;
			public short biPlanes;
			public short biBitCount;
			public int biCompression;
			public int biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public int biClrUsed;
			public int biClrImportant;
		}

		[DllImport("avifil32.dll")]
		private static extern void AVIFileInit();

		[DllImport("avifil32.dll")]
		private static extern void AVIFileExit();

		[DllImport("avifil32.dll")]
		private static extern int AVIFileOpen(out IntPtr ppfile, string szFile, int uMode, IntPtr pclsidHandler);

		[DllImport("avifil32.dll")]
		private static extern int AVIFileCreateStream(IntPtr pfile, out IntPtr ppavi, ref AVISTREAMINFO psi);

		[DllImport("avifil32.dll")]
		private static extern int AVIMakeCompressedStream(out IntPtr ppsCompressed, IntPtr ppsSource, ref AVICOMPRESSOPTIONS lpOptions, IntPtr pclsidHandler);

		[DllImport("avifil32.dll")]
		private static extern int AVIStreamSetFormat(IntPtr pavi, int lPos, ref BITMAPINFOHEADER lpFormat, int cbFormat);

		[DllImport("avifil32.dll")]
		private static extern int AVIStreamWrite(IntPtr pavi, int lStart, int lSamples, IntPtr lpBuffer, int cbBuffer, int dwFlags, IntPtr plSampWritten, IntPtr plBytesWritten);

		[DllImport("avifil32.dll")]
		private static extern int AVIStreamRelease(IntPtr pavi);

		[DllImport("avifil32.dll")]
		private static extern int AVIFileRelease(IntPtr pfile);

		#endregion
	}
}
