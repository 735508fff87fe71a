/*
 * Builds Form1 and cameraView objects against the StandIn servers and checks camera discovery,
 * which view is primary, how a thumbnail click swaps the views and lays them out, and that
 * recording writes one JPEG per frame. The form's private pics list is read through reflection,
 * and each test closes every camera it opened.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MotionCamViewerToy;
using PritaNix;
using Xunit;

namespace Tests
{
	public class ViewerTests
	{
		[Fact]
		public void StartFindsEachCameraAndMakesTheFirstPrimary()
		{
			int firstPort = StandIn.ControlPort + 1;	// starts the server before the form asks it
			using (Form1 form = new Form1())
			{
				// The field is private, so the name here must match Form1's field or GetField
				// returns null.
				ArrayList pics = (ArrayList)typeof(Form1).GetField("pics", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				Assert.Equal(3, pics.Count);
				cameraView first = (cameraView)pics[0];
				cameraView second = (cameraView)pics[1];
				// The expected ports are the two after the control server's port, then the one
				// after the single-camera server's port.
				Assert.Equal(new[] { firstPort, firstPort + 1, StandIn.SingleCameraPort + 1 }, new[] { first.port, second.port, ((cameraView)pics[2]).port });
				Assert.True(first.isPrimary);
				Assert.False(second.isPrimary);
				// The primary is left with a cap of 0 and a thumbnail with 60.
				Assert.Equal(0, first.cam.MaxGoodFrames);
				Assert.Equal(60, second.cam.MaxGoodFrames);
				Assert.True(form.Controls.Contains(first.Picture));
				foreach (cameraView view in pics) view.cam.Close();
			}
		}

		[Fact]
		public void ClickingAThumbnailMakesItAStreamingPrimaryBesideTheOthers()
		{
			StandIn.Http(StandIn.ControlPort, "", "", "");	// starts the servers before the form asks them
			using (Form1 form = new Form1())
			{
				ArrayList pics = (ArrayList)typeof(Form1).GetField("pics", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				cameraView first = (cameraView)pics[0];
				cameraView second = (cameraView)pics[1];
				// Set before the click so the menu check below shows the form taking its greyscale
				// state from the new primary; OnClick is protected, so it is called through
				// reflection.
				second.GreyScale = true;
				// A click on the thumbnail while it still takes its refresh frames.
				typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(second.Picture, new object[] { System.EventArgs.Empty });

				Assert.True(second.isPrimary);
				Assert.False(first.isPrimary);
				Assert.Equal(0, second.cam.MaxGoodFrames);
				Assert.True(((MenuItem)typeof(Form1).GetField("menuItem_GreyScale", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Checked);
				// The primary ends where the column of thumbnails begins, with servers of one camera too.
				Assert.Equal(0, second.Picture.Left);
				// The old primary has moved into that column, so its left edge equals the new
				// primary's width.
				Assert.Equal(first.Picture.Left, second.Picture.Width);
				Assert.Equal(first.Picture.Left, ((cameraView)pics[2]).Picture.Left);
				foreach (cameraView view in pics) view.cam.Close();
			}
		}

		[Fact]
		public void RecordImagesSavesEachFrameAsAJpegInTheProgramsFolder()
		{
			// Matching files are counted first so that files left from earlier runs don't upset
			// the count.
			string[] before = Directory.GetFiles(Application.StartupPath, "*_18082_127001.jpg");
			cameraView view = new cameraView(0, 0, "127.0.0.1", StandIn.ControlPort + 2, 2, 160, 120, AviCompression.DivX, 15, 320, 240);
			view.saveAsJpeg = true;
			StandIn.RunToEnd(view.cam);
			string[] after = Directory.GetFiles(Application.StartupPath, "*_18082_127001.jpg");
			// Two new files means two frames were saved, one file each.
			Assert.Equal(before.Length + 2, after.Length);
			// Deletes every match, including older files.
			foreach (string file in after) File.Delete(file);
		}
	}
}
