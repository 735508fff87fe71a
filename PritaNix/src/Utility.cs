using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PritaNix
{
	public class Utility
	{
		/// <summary>
		/// Changes the bitmap in place: brightness (-255..255) is added to each channel, then
		/// contrast (-255..255, 0 leaves it) spreads values away from middle grey or pulls them
		/// toward it, then greyScale makes each pixel its luminance and invert takes each channel
		/// from 255. Every step is clamped to 0..255.
		/// </summary>
		public static void ManipulateImage(Bitmap image, int brightness, bool invert, bool greyScale, int contrast)
		{
			// One table maps a channel value through brightness and contrast.
			double factor = (259.0 * (contrast + 255)) / (255.0 * (259 - contrast));
			byte[] table = new byte[256];
			for (int i = 0; i < 256; i++)
			{
				int bright = Clamp(i + brightness);
				table[i] = (byte)Clamp((int)Math.Round(factor * (bright - 128) + 128));
			}

			Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
			BitmapData data = image.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			byte[] pixels = new byte[data.Stride * data.Height];
			Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
			// Each pixel is stored as blue, green, red, alpha.
			for (int p = 0; p < pixels.Length; p += 4)
			{
				int b = table[pixels[p]];
				int g = table[pixels[p + 1]];
				int r = table[pixels[p + 2]];
				if (greyScale)
				{
					r = g = b = (299 * r + 587 * g + 114 * b) / 1000;
				}
				if (invert)
				{
					r = 255 - r;
					g = 255 - g;
					b = 255 - b;
				}
				pixels[p] = (byte)b;
				pixels[p + 1] = (byte)g;
				pixels[p + 2] = (byte)r;
			}
			Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
			image.UnlockBits(data);
		}

		private static int Clamp(int value)
		{
			return Math.Max(0, Math.Min(255, value));
		}
	}
}
