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
				ArrayList pics = (ArrayList)typeof(Form1).GetField("pics", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				Assert.Equal(2, pics.Count);
				cameraView first = (cameraView)pics[0];
				cameraView second = (cameraView)pics[1];
				Assert.Equal(new[] { firstPort, firstPort + 1 }, new[] { first.port, second.port });
				Assert.True(first.isPrimary);
				Assert.False(second.isPrimary);
				Assert.Equal(0, first.cam.MaxGoodFrames);
				Assert.Equal(1, second.cam.MaxGoodFrames);
				Assert.True(form.Controls.Contains(first.Picture));
				foreach (cameraView view in pics) view.cam.Close();
			}
		}

		[Fact]
		public void RecordImagesSavesEachFrameAsAJpegInTheProgramsFolder()
		{
			string[] before = Directory.GetFiles(Application.StartupPath, "*_18082_127001.jpg");
			cameraView view = new cameraView(0, 0, "127.0.0.1", StandIn.ControlPort + 2, 2, 160, 120, AviCompression.DivX, 15, 320, 240);
			view.saveAsJpeg = true;
			StandIn.RunToEnd(view.cam);
			string[] after = Directory.GetFiles(Application.StartupPath, "*_18082_127001.jpg");
			Assert.Equal(before.Length + 2, after.Length);
			foreach (string file in after) File.Delete(file);
		}
	}
}
