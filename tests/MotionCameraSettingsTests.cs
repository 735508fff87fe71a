/*
 * Drives MotionCameraSettings against the camera server StandIn starts on ControlPort, reading
 * values back through a separate MotionHttp to see what reached the server. All tests share that
 * server and its settings for the rest of the run, and StandIn turns off parallel test runs.
 */
using System.IO;
using System.Windows.Forms;
using PritaNix.Motion;
using Xunit;

namespace Tests
{
	public class MotionCameraSettingsTests
	{
		/// <summary>
		/// User and password are empty because the ControlPort server asks for none.
		/// </summary>
		static MotionHttp Camera(string camera)
		{
			return StandIn.Http(StandIn.ControlPort, camera, "", "");
		}

		[Fact]
		public void ASetterPushesItsValueAndOnOffIsSentAsWords()
		{
			MotionCameraSettings settings = new MotionCameraSettings(Camera("1"));
			settings.Threshold = 1234;
			settings.Locate = false;
			Assert.Equal("1234", Camera("1").getSetting("threshold"));
			// A false bool reaches the server as the word off.
			Assert.Equal("off", Camera("1").getSetting("locate"));
		}

		[Fact]
		public void WithUpdatesOffNothingIsSentUntilSendAllSettings()
		{
			MotionCameraSettings settings = new MotionCameraSettings(Camera("2"));
			settings.UpdateMotionOnValueChange = false;
			settings.NoiseLevel = 42;
			settings.Input = 3;
			settings.SwitchFilter = true;
			settings.Frequency = 7;
			settings.ControlLocalhost = true;
			// An option the server lacks reads back as an empty string, so this shows nothing was
			// sent.
			Assert.Equal("", Camera("2").getSetting("noise_level"));

			settings.SendAllSettings();
			// SendAllSettings also sends nothing while updates are off.
			Assert.Equal("", Camera("2").getSetting("noise_level"));
			settings.UpdateMotionOnValueChange = true;
			settings.SendAllSettings();
			Assert.Equal("42", Camera("2").getSetting("noise_level"));
			Assert.Equal(new[] { "on", "7", "on" }, new[] { Camera("2").getSetting("switchfilter"), Camera("2").getSetting("frequency"), Camera("2").getSetting("control_localhost") });
			Assert.Equal("", Camera("2").getSetting("input"));	// not one of the settings it sends
		}

		[Fact]
		public void LoadSettingsReadsTheServersValues()
		{
			// changeSettings takes the value first and the name second.
			Camera("1").changeSettings("on", "ppm");
			Camera("1").changeSettings("my camera", "text_left");
			MotionCameraSettings settings = new MotionCameraSettings(Camera("1"));
			settings.LoadSettings();
			// The server gives camera n the stream port ControlPort + n, here 18081.
			Assert.Equal(18081, settings.WebcamPort);
			Assert.True(settings.PPM);
			Assert.Equal("my camera", settings.TextLeft);
			// Settings the server does not answer keep their values.
			Assert.Equal(127, settings.Hue);
			Assert.True(settings.NoiseTune);
			Assert.Equal("on", settings.OutputNormal);
		}

		[Fact]
		public void SettingsFileRoundTripsIntoAnotherInstanceWithoutSending()
		{
			MotionHttp http = Camera("2");
			MotionCameraSettings saved = new MotionCameraSettings(http);
			saved.UpdateMotionOnValueChange = false;
			saved.Gap = 77;
			saved.TextRight = "right text";
			// Turning updates back on does not send the values set while they were off, as the
			// last assertion shows.
			saved.UpdateMotionOnValueChange = true;
			saved.SaveSettingsToFile();
			// The file name is built from the host without its dots, the control port and the
			// camera.
			string file = Path.Combine(Application.StartupPath, "127001_18080_2.settings");
			Assert.True(File.Exists(file));

			MotionCameraSettings loaded = new MotionCameraSettings(http);
			loaded.LoadSettingsFromFile();
			Assert.Equal(77, loaded.Gap);
			Assert.Equal("right text", loaded.TextRight);
			Assert.Same(http, loaded.http);
			Assert.Equal("", http.getSetting("gap"));
			File.Delete(file);
		}

		[Fact]
		public void SaveSettingsMakesTheServerWriteItsConfig()
		{
			// The server writes threadN.conf into its own base directory, which is this one
			// because StandIn starts MotionServer.exe from here. Deleting the file first makes
			// sure the check sees a fresh write.
			string file = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "thread1.conf");
			File.Delete(file);
			new MotionCameraSettings(Camera("1")).SaveSettings();
			Assert.Contains("webcam_port 18081", File.ReadAllLines(file));
		}
	}
}
