/*
 * Writes five frames to a temporary AVI and checks its header fields in the raw bytes. Each chunk
 * is found by the first occurrence of its FOURCC, and its data starts 8 bytes further on, past the
 * id and the size.
 */
using System;
using System.Drawing;
using System.IO;
using PritaNix;
using Xunit;

namespace Tests
{
	public class AviWriterTests
	{
		[Fact]
		public void WritesEachFrameWithTheRateAndSizeItWasGiven()
		{
			string file = Path.Combine(Path.GetTempPath(), "aviwriter-test.avi");
			AviWriter writer = new AviWriter(file, AviCompression.XviD, 12, 64, 48);
			using (Bitmap frame = new Bitmap(100, 80))
			{
				for (int i = 0; i < 5; i++) writer.WriteFrame(frame);
			}
			writer.Close();

			byte[] avi = File.ReadAllBytes(file);
			Func<string, int> at = fourcc => IndexOf(avi, fourcc) + 8;
			// The RIFF size field counts everything after its own 8 bytes.
			Assert.Equal(avi.Length - 8, BitConverter.ToInt32(avi, 4));
			// avih starts with microseconds per frame: 1000000 / 12 = 83333.
			Assert.Equal(1000000 / 12, BitConverter.ToInt32(avi, at("avih")));
			Assert.Equal(5, BitConverter.ToInt32(avi, at("avih") + 16));			// total frames
			Assert.Equal(new[] { 64, 48 }, new[] { BitConverter.ToInt32(avi, at("avih") + 32), BitConverter.ToInt32(avi, at("avih") + 36) });
			Assert.Equal(12, BitConverter.ToInt32(avi, at("strh") + 24));			// rate
			Assert.Equal(5, BitConverter.ToInt32(avi, at("strh") + 32));			// length
			Assert.Equal(24, BitConverter.ToInt16(avi, at("strf") + 14));			// bits per pixel
			Assert.Equal(5 * 16, BitConverter.ToInt32(avi, at("idx1") - 4));		// one index entry a frame
			// The 100 x 80 source is scaled to 64 x 48. Its 64 * 3 = 192-byte rows are already a
			// multiple of four, so the chunk holds 9216 bytes.
			Assert.Equal(64 * 3 * 48, BitConverter.ToInt32(avi, at("00db") - 4));	// rows of 192 bytes
		}

		static int IndexOf(byte[] data, string fourcc)
		{
			for (int i = 0; i + 4 <= data.Length; i++)
				if (data[i] == fourcc[0] && data[i + 1] == fourcc[1] && data[i + 2] == fourcc[2] && data[i + 3] == fourcc[3])
					return i;
			return -1;
		}
	}
}
