/*
 * Fills a three-by-two bitmap with one colour, runs Utility.ManipulateImage on it in place, and
 * checks the resulting colour for each adjustment on its own: brightness, inversion, greyscale and
 * contrast.
 */
using System.Drawing;
using PritaNix;
using Xunit;

namespace Tests
{
	public class UtilityTests
	{
		static Color Adjusted(Color pixel, int brightness, bool invert, bool greyScale, int contrast)
		{
			using (Bitmap image = new Bitmap(3, 2))
			{
				for (int x = 0; x < 3; x++)
					for (int y = 0; y < 2; y++)
						image.SetPixel(x, y, pixel);
				Utility.ManipulateImage(image, brightness, invert, greyScale, contrast);
				Color result = image.GetPixel(2, 1);
				// Comparing opposite corners checks that the whole bitmap was changed alike, not
				// just one pixel.
				Assert.Equal(result, image.GetPixel(0, 0));
				// Rebuilt from red, green and blue so the asserts compare only those channels.
				return Color.FromArgb(result.R, result.G, result.B);
			}
		}

		[Fact]
		public void EachAdjustmentChangesThePixelsInPlace()
		{
			Color pixel = Color.FromArgb(200, 100, 50);
			Assert.Equal(pixel, Adjusted(pixel, 0, false, false, 0));
			// 200+60 is clamped to 255, while 100+60 and 50+60 give 160 and 110.
			Assert.Equal(Color.FromArgb(255, 160, 110), Adjusted(pixel, 60, false, false, 0));
			Assert.Equal(Color.FromArgb(0, 0, 0), Adjusted(pixel, -255, false, false, 0));
			// Each channel becomes 255 minus itself: 255-200, 255-100 and 255-50.
			Assert.Equal(Color.FromArgb(55, 155, 205), Adjusted(pixel, 0, true, false, 0));
			Assert.Equal(Color.FromArgb(124, 124, 124), Adjusted(pixel, 0, false, true, 0));

			Color raised = Adjusted(pixel, 0, false, false, 120);
			Assert.True(raised.R > 200 && raised.G < 100 && raised.B < 50);
			// Contrast at -255 flattens every channel to the same middle grey.
			Assert.Equal(Color.FromArgb(128, 128, 128), Adjusted(pixel, 0, false, false, -255));
		}
	}
}
