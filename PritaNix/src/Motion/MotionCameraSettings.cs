/*
 * Keeps a local copy of one camera's motion options as private fields with defaults, each exposed
 * through a property whose setter stores the value and then hands it, with the option's name, to
 * an overloaded setOption that passes text to http.changeSettings. All three setOption overloads
 * read the shared UpdateMotion flag, so with it false the setters and SendAllSettings change only
 * local fields. LoadSettings fills the fields from http.getSetting through getOption overloads
 * that keep the current value on an empty reply or an exception. SaveSettingsToFile and
 * LoadSettingsFromFile store the fields with BinaryFormatter in a per-camera file named from
 * http's host, port and camera, so http must be set before those calls as well.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace PritaNix.Motion
{
	/// <summary>
	/// Every property setter pushes its new value to the service at once through http, unless
	/// UpdateMotionOnValueChange is false, in which case only the local field changes.
	/// </summary>
	[Serializable]
	public class MotionCameraSettings
	{
		/// <summary>
		/// Not serialized, so a deserialized instance has a null http and must be given one before
		/// any setter, LoadSettings or SendAllSettings runs.
		/// </summary>
		[NonSerialized]
		public Motion.MotionHttp http;

		/// <summary>
		/// Only stores the connection; nothing is read from or sent to the service here, so the
		/// fields hold the defaults below until LoadSettings or LoadSettingsFromFile runs. A null
		/// mhttp is accepted here, and fails later with NullReferenceException at the first send,
		/// read or file call.
		/// </summary>
		public MotionCameraSettings(Motion.MotionHttp mhttp)
		{
			http = mhttp;
		}

		// Motion Variables
		private string output_normal = "on";
		/// <summary>
		/// Booleans are held as bool and turned into the words on and off only when sent; these
		/// defaults are what a fresh instance reports before any load.
		/// </summary>
		private bool output_all = false;
		private bool output_motion = false;
		private bool daemon = false;
		private bool setup_mode = false;
		private bool auto_brightness = false;
		private bool switchfilter = false;
		private bool threshold_tune = true;
		private bool noise_tune = true;
		private bool night_compensate = false;
		private bool ppm = false;
		private bool locate = true;
		private bool webcam_motion = false;
		private bool text_changes = true;
		private bool webcam_localhost = false;
		private bool control_localhost = false;
		private bool control_html_output = true;
		private bool quiet = false;
		private bool sql_log_image = false;
		private bool sql_log_snapshot = false;
		private bool sql_log_mpeg = false;
		private bool sql_log_timelapse = false;
		/// <summary>
		/// Integer options have no range check in their setters, so any int, negative or zero
		/// included, is stored and sent as given.
		/// </summary>
		private int input = 8;
		private int norm = 1;
		private int frequency = 0;
		private int rotate = 0;
		private int width = 320;
		private int height = 240;
		private int framerate = 10;
		private int brightness = 127;
		private int contrast = 127;
		private int saturation = 127;
		private int hue = 127;
		private int roundrobin_frames = 2;
		private int roundrobin_skip = 1;
		private int threshold = 200;
		private int noise_level = 15;
		private int smart_mask_speed = 0;
		private int lightswitch = 50;
		private int minimum_motion_frames = 1;
		private int pre_capture = 0;
		private int post_capture = 0;
		private int gap = 60;
		private int minimum_gap = 0;
		private int max_mpeg_time = 3600;
		private int low_cpu = 50;
		private int quality = 75;
		private int snapshot_interval = 0;
		private int webcam_port = 8181;
		private int webcam_quality = 75;
		private int webcam_maxrate = 5;
		private int webcam_limit = 0;
		private int control_port = 8081;
		private int track_type = 0;
		private int track_motorx = 0;
		private int track_maxx = 0;
		private int track_iomojo_id = 0;
		private int track_speed = 255;
		private int track_stepsize = 40;
		private int thread = 0;
		/// <summary>
		/// String options are sent as they are, so an empty default like this one is sent as empty
		/// by its setter. In LoadSettings, though, an empty reply leaves the field unchanged.
		/// </summary>
		private string track_port = "";
		private string videodevice = "";
		private string netcam_url = "";
		private string netcam_userpass = "";
		private string despeckle = "EedDl";
		private string mask_file = "";
		/// <summary>
		/// The doubled backslash puts a literal backslash followed by the letter n into the string,
		/// not a newline character.
		/// </summary>
		private string text_right = "%Y-%m-%d\\n%T-%q";
		private string text_left = "Cam";
		private string target_dir = "";
		private string snapshot_filename = "%v-%Y%m%d%H%M%S-snapshotcam";
		private string jpeg_filename = "%v-%Y%m%d%H%M%S-%qcam";
		private string control_authentication = "";
		private string on_event_start = "";
		private string on_event_end = "";
		private string on_picture_save = "";
		private string on_motion_detected = "";
		/// <summary>
		/// These database defaults are not part of SendAllSettings, so they reach the service only
		/// through their own setters.
		/// </summary>
		private string mysql_db = "motion";
		private string mysql_host = "localhost";
		private string mysql_user = "cam";
		private string mysql_password = "webcam";
		private string video_pipe = "";
		private string motion_video_pipe = "";

		/// <summary>
		/// Set this to false to change many properties without one request each, then call
		/// SendAllSettings to push the whole set in one pass.
		/// </summary>
		public bool UpdateMotionOnValueChange
		{
			get { return UpdateMotion; }
			// Switching this back to true sends nothing by itself. Fields changed while it was
			// false reach the service only through SendAllSettings or by being set again.
			set { UpdateMotion = value; }
		}

		/// <summary>
		/// This flag is not marked NonSerialized, so SaveSettingsToFile writes it and
		/// LoadSettingsFromFile restores it along with the options. A file load can therefore turn
		/// sending on or off.
		/// </summary>
		private bool UpdateMotion = true;

		/// <summary>
		/// Stored lower case; only on, off, first and best are accepted, in any casing.
		/// </summary>
		public string OutputNormal
		{
			// The setter stores only lower-case words, so a set value comes back unchanged; for
			// example, setting "Best" stores and returns "best". A value read back by LoadSettings
			// is lowered only here.
			get { return output_normal.ToLower(); }
			set
			{
				// A null value throws NullReferenceException here, before the switch runs.
				switch(value.ToLower())
				{
					// Each case stores a fixed literal rather than value, so an input of "OFF" is
					// stored and sent as "off".
					case "on":
						output_normal = "on";
						setOption(output_normal, "output_normal");
						break;
					case "off":
						output_normal = "off";
						setOption(output_normal, "output_normal");
						break;
					case "first":
						output_normal = "first";
						setOption(output_normal, "output_normal");
						break;
					case "best":
						output_normal = "best";
						setOption(output_normal, "output_normal");
						break;
					// An unknown value throws before the field changes, so nothing is sent.
					default:
						// The plain Exception type means a caller must catch Exception itself to
						// handle an unknown word.
						throw new Exception("Invalid value for OutputNormal " + value);
				}
			}
		}

		/// <summary>
		/// Every setter assigns the field before calling setOption, so the new value is kept
		/// locally even if the send throws.
		/// </summary>
		public bool OutputAll { get { return output_all; } set { output_all = value; setOption(output_all, "output_all"); } }
		public bool OutputMotion { get { return output_motion; } set { output_motion = value; setOption(output_motion, "output_motion"); } }
		public bool Daemon { get { return daemon; } set { daemon = value; setOption(daemon, "daemon"); } }
		public bool SetupMode { get { return setup_mode; } set { setup_mode = value; setOption(setup_mode, "setup_mode"); } }
		public bool AutoBrightness { get { return auto_brightness; } set { auto_brightness = value; setOption(auto_brightness, "auto_brightness"); } }
		public bool SwitchFilter { get { return switchfilter; } set { switchfilter = value; setOption(switchfilter, "switchfilter"); } }
		public bool ThresholdTune { get { return threshold_tune; } set { threshold_tune = value; setOption(threshold_tune, "threshold_tune"); } }
		public bool NoiseTune { get { return noise_tune; } set { noise_tune = value; setOption(noise_tune, "noise_tune"); } }
		public bool NightCompensate { get { return night_compensate; } set { night_compensate = value; setOption(night_compensate, "night_compensate"); } }
		public bool PPM { get { return ppm; } set { ppm = value; setOption(ppm, "ppm"); } }
		public bool Locate { get { return locate; } set { locate = value; setOption(locate, "locate"); } }
		public bool WebcamMotion { get { return webcam_motion; } set { webcam_motion = value; setOption(webcam_motion, "webcam_motion"); } }
		public bool TextChanges { get { return text_changes; } set { text_changes = value; setOption(text_changes, "text_changes"); } }
		public bool WebcamLocalhost { get { return webcam_localhost; } set { webcam_localhost = value; setOption(webcam_localhost, "webcam_localhost"); } }
		public bool ControlLocalhost { get { return control_localhost; } set { control_localhost = value; setOption(control_localhost, "control_localhost"); } }
		public bool ControlHtmlOutput { get { return control_html_output; } set { control_html_output = value; setOption(control_html_output, "control_html_output"); } }
		public bool Quiet { get { return quiet; } set { quiet = value; setOption(quiet, "quiet"); } }
		public bool SqlLogImage { get { return sql_log_image; } set { sql_log_image = value; setOption(sql_log_image, "sql_log_image"); } }
		public bool SqlLogSnapshot { get { return sql_log_snapshot; } set { sql_log_snapshot = value; setOption(sql_log_snapshot, "sql_log_snapshot"); } }
		public bool SqlLogMpeg { get { return sql_log_mpeg; } set { sql_log_mpeg = value; setOption(sql_log_mpeg, "sql_log_mpeg"); } }
		public bool SqlLogTimelapse { get { return sql_log_timelapse; } set { sql_log_timelapse = value; setOption(sql_log_timelapse, "sql_log_timelapse"); } }

		/// <summary>
		/// For example, Width = 640 stores 640 and passes "640" under the option name width. No
		/// other option is touched or re-sent.
		/// </summary>
		public int Input { get { return input; } set { input = value; setOption(input, "input"); } }
		public int Norm { get { return norm; } set { norm = value; setOption(norm, "norm"); } }
		public int Frequency { get { return frequency; } set { frequency = value; setOption(frequency, "frequency"); } }
		public int Rotate { get { return rotate; } set { rotate = value; setOption(rotate, "rotate"); } }
		public int Width { get { return width; } set { width = value; setOption(width, "width"); } }
		public int Height { get { return height; } set { height = value; setOption(height, "height"); } }
		public int Framerate { get { return framerate; } set { framerate = value; setOption(framerate, "framerate"); } }
		public int Brightness { get { return brightness; } set { brightness = value; setOption(brightness, "brightness"); } }
		public int Contrast { get { return contrast; } set { contrast = value; setOption(contrast, "contrast"); } }
		public int Saturation { get { return saturation; } set { saturation = value; setOption(saturation, "saturation"); } }
		public int Hue { get { return hue; } set { hue = value; setOption(hue, "hue"); } }
		public int RoundrobinFrames { get { return roundrobin_frames; } set { roundrobin_frames = value; setOption(roundrobin_frames, "roundrobin_frames"); } }
		public int RoundrobinSkip { get { return roundrobin_skip; } set { roundrobin_skip = value; setOption(roundrobin_skip, "roundrobin_skip"); } }
		public int Threshold { get { return threshold; } set { threshold = value; setOption(threshold, "threshold"); } }
		public int NoiseLevel { get { return noise_level; } set { noise_level = value; setOption(noise_level, "noise_level"); } }
		public int SmartMaskSpeed { get { return smart_mask_speed; } set { smart_mask_speed = value; setOption(smart_mask_speed, "smart_mask_speed"); } }
		public int Lightswitch { get { return lightswitch; } set { lightswitch = value; setOption(lightswitch, "lightswitch"); } }
		public int MinimumMotionFrames { get { return minimum_motion_frames; } set { minimum_motion_frames = value; setOption(minimum_motion_frames, "minimum_motion_frames"); } }
		public int PreCapture { get { return pre_capture; } set { pre_capture = value; setOption(pre_capture, "pre_capture"); } }
		public int PostCapture { get { return post_capture; } set { post_capture = value; setOption(post_capture, "post_capture"); } }
		public int Gap { get { return gap; } set { gap = value; setOption(gap, "gap"); } }
		public int MinimumGap { get { return minimum_gap; } set { minimum_gap = value; setOption(minimum_gap, "minimum_gap"); } }
		public int MaxMpegTime { get { return max_mpeg_time; } set { max_mpeg_time = value; setOption(max_mpeg_time, "max_mpeg_time"); } }
		public int LowCpu { get { return low_cpu; } set { low_cpu = value; setOption(low_cpu, "low_cpu"); } }
		public int Quality { get { return quality; } set { quality = value; setOption(quality, "quality"); } }
		public int SnapshotInterval { get { return snapshot_interval; } set { snapshot_interval = value; setOption(snapshot_interval, "snapshot_interval"); } }
		public int WebcamPort { get { return webcam_port; } set { webcam_port = value; setOption(webcam_port, "webcam_port"); } }
		public int WebcamQuality { get { return webcam_quality; } set { webcam_quality = value; setOption(webcam_quality, "webcam_quality"); } }
		public int WebcamMaxrate { get { return webcam_maxrate; } set { webcam_maxrate = value; setOption(webcam_maxrate, "webcam_maxrate"); } }
		public int WebcamLimit { get { return webcam_limit; } set { webcam_limit = value; setOption(webcam_limit, "webcam_limit"); } }
		public int ControlPort { get { return control_port; } set { control_port = value; setOption(control_port, "control_port"); } }
		public int TrackType { get { return track_type; } set { track_type = value; setOption(track_type, "track_type"); } }
		/// <summary>
		/// TrackPort is the only tracking option held as a string, so it goes through the string
		/// overload of setOption and of getOption.
		/// </summary>
		public string TrackPort { get { return track_port; } set { track_port = value; setOption(track_port, "track_port"); } }
		public int TrackMotorx { get { return track_motorx; } set { track_motorx = value; setOption(track_motorx, "track_motorx"); } }
		public int TrackMaxx { get { return track_maxx; } set { track_maxx = value; setOption(track_maxx, "track_maxx"); } }
		public int TrackIomojoId { get { return track_iomojo_id; } set { track_iomojo_id = value; setOption(track_iomojo_id, "track_iomojo_id"); } }
		public int TrackSpeed { get { return track_speed; } set { track_speed = value; setOption(track_speed, "track_speed"); } }
		public int TrackStepsize { get { return track_stepsize; } set { track_stepsize = value; setOption(track_stepsize, "track_stepsize"); } }
		public int Thread { get { return thread; } set { thread = value; setOption(thread, "thread"); } }
		/// <summary>
		/// The option name passed is the field's spelling, videodevice without an underscore, not
		/// the property's name.
		/// </summary>
		public string VideoDevice { get { return videodevice; } set { videodevice = value; setOption(videodevice, "videodevice"); } }
		public string NetcamUrl { get { return netcam_url; } set { netcam_url = value; setOption(netcam_url, "netcam_url"); } }
		public string NetcamUserpass { get { return netcam_userpass; } set { netcam_userpass = value; setOption(netcam_userpass, "netcam_userpass"); } }
		public string Despeckle { get { return despeckle; } set { despeckle = value; setOption(despeckle, "despeckle"); } }
		public string MaskFile { get { return mask_file; } set { mask_file = value; setOption(mask_file, "mask_file"); } }
		public string TextRight { get { return text_right; } set { text_right = value; setOption(text_right, "text_right"); } }
		public string TextLeft { get { return text_left; } set { text_left = value; setOption(text_left, "text_left"); } }
		public string TargetDir { get { return target_dir; } set { target_dir = value; setOption(target_dir, "target_dir"); } }
		public string SnapshotFilename { get { return snapshot_filename; } set { snapshot_filename = value; setOption(snapshot_filename, "snapshot_filename"); } }
		public string JpegFilename { get { return jpeg_filename; } set { jpeg_filename = value; setOption(jpeg_filename, "jpeg_filename"); } }
		public string ControlAuthentication { get { return control_authentication; } set { control_authentication = value; setOption(control_authentication, "control_authentication"); } }
		public string OnEventStart { get { return on_event_start; } set { on_event_start = value; setOption(on_event_start, "on_event_start"); } }
		public string OnEventEnd { get { return on_event_end; } set { on_event_end = value; setOption(on_event_end, "on_event_end"); } }
		public string OnPictureSave { get { return on_picture_save; } set { on_picture_save = value; setOption(on_picture_save, "on_picture_save"); } }
		public string OnMotionDetected { get { return on_motion_detected; } set { on_motion_detected = value; setOption(on_motion_detected, "on_motion_detected"); } }
		public string MysqlDb { get { return mysql_db; } set { mysql_db = value; setOption(mysql_db, "mysql_db"); } }
		public string MysqlHost { get { return mysql_host; } set { mysql_host = value; setOption(mysql_host, "mysql_host"); } }
		public string MysqlUser { get { return mysql_user; } set { mysql_user = value; setOption(mysql_user, "mysql_user"); } }
		public string MysqlPassword { get { return mysql_password; } set { mysql_password = value; setOption(mysql_password, "mysql_password"); } }
		public string VideoPipe { get { return video_pipe; } set { video_pipe = value; setOption(video_pipe, "video_pipe"); } }
		public string MotionVideoPipe { get { return motion_video_pipe; } set { motion_video_pipe = value; setOption(motion_video_pipe, "motion_video_pipe"); } }

		/// <summary>
		/// Reads the settings that SaveSettingsToFile wrote for this camera into this instance,
		/// keeping its http and sending nothing.
		/// </summary>
		public void LoadSettingsFromFile()
		{
			// Taken from the type, this lists every field not marked NonSerialized, UpdateMotion
			// included and http excluded. The same array is used both to read from saved and to
			// write to this, so values line up by position.
			MemberInfo[] members = FormatterServices.GetSerializableMembers(typeof(MotionCameraSettings));
			// File.OpenRead throws if this camera's file does not exist yet, for example before
			// the first SaveSettingsToFile; nothing here catches it.
			using (FileStream file = File.OpenRead(SettingsFile()))
			{
				// BinaryFormatter builds a separate instance without running the constructor, so
				// its http is null; only its field values are used.
				object saved = new BinaryFormatter().Deserialize(file);
				// The saved values are written straight into the fields, so no setter runs and
				// nothing is sent, whatever UpdateMotion holds.
				FormatterServices.PopulateObjectMembers(this, members, FormatterServices.GetObjectData(saved, members));
			}
		}

		/// <summary>
		/// Writes every serializable field, UpdateMotion included, and File.Create replaces any
		/// earlier file for the same host, port and camera.
		/// </summary>
		public void SaveSettingsToFile()
		{
			using (FileStream file = File.Create(SettingsFile()))
			{
				new BinaryFormatter().Serialize(file, this);
			}
		}

		/// <summary>
		/// Asks the service to keep its current settings.
		/// </summary>
		public void SaveSettings()
		{
			// This touches no local file, unlike SaveSettingsToFile; the two are independent.
			http.SaveConfig();
		}

		/// <summary>
		/// One file per camera in the program's folder, named from the address with dots removed,
		/// the port and the camera, e.g. 127001_8080_1.settings.
		/// </summary>
		private string SettingsFile()
		{
			return Path.Combine(System.Windows.Forms.Application.StartupPath, http.host.Replace(".", "") + "_" + http.port + "_" + http.camera + ".settings");
		}

		/// <summary>
		/// Reads every option back from the service into the fields directly, bypassing the
		/// setters, so nothing is sent back during the load.
		/// </summary>
		public void LoadSettings()
		{
			// A read that fails, or that the service does not answer, keeps the current value.
			output_normal = getOption(output_normal, "output_normal");
			// output_normal, read just above, accepted any non-empty reply without the four-word
			// check its setter applies; only its getter lowers it.
			output_all = getOption(output_all, "output_all");
			output_motion = getOption(output_motion, "output_motion");
			daemon = getOption(daemon, "daemon");
			setup_mode = getOption(setup_mode, "setup_mode");
			auto_brightness = getOption(auto_brightness, "auto_brightness");
			switchfilter = getOption(switchfilter, "switchfilter");
			threshold_tune = getOption(threshold_tune, "threshold_tune");
			noise_tune = getOption(noise_tune, "noise_tune");
			night_compensate = getOption(night_compensate, "night_compensate");
			ppm = getOption(ppm, "ppm");
			locate = getOption(locate, "locate");
			webcam_motion = getOption(webcam_motion, "webcam_motion");
			text_changes = getOption(text_changes, "text_changes");
			webcam_localhost = getOption(webcam_localhost, "webcam_localhost");
			control_localhost = getOption(control_localhost, "control_localhost");
			control_html_output = getOption(control_html_output, "control_html_output");
			quiet = getOption(quiet, "quiet");
			sql_log_image = getOption(sql_log_image, "sql_log_image");
			sql_log_snapshot = getOption(sql_log_snapshot, "sql_log_snapshot");
			sql_log_mpeg = getOption(sql_log_mpeg, "sql_log_mpeg");
			sql_log_timelapse = getOption(sql_log_timelapse, "sql_log_timelapse");

			// Each option is a separate getSetting call. A reply Convert.ToInt32 cannot parse,
			// such as "ten", is caught inside getOption and keeps the field, and the remaining
			// reads still run.
			input = getOption(input, "input");
			norm = getOption(norm, "norm");
			frequency = getOption(frequency, "frequency");
			rotate  = getOption(rotate, "rotate");
			width = getOption(width, "width");
			height = getOption(height, "height");
			framerate = getOption(framerate, "framerate");
			brightness = getOption(brightness, "brightness");
			contrast = getOption(contrast, "contrast");
			saturation = getOption(saturation, "saturation");
			hue = getOption(hue, "hue");
			roundrobin_frames  = getOption(roundrobin_frames, "roundrobin_frames");
			roundrobin_skip = getOption(roundrobin_skip, "roundrobin_skip");
			threshold = getOption(threshold, "threshold");
			noise_level = getOption(noise_level, "noise_level");
			smart_mask_speed = getOption(smart_mask_speed, "smart_mask_speed");
			lightswitch = getOption(lightswitch, "lightswitch");
			minimum_motion_frames = getOption(minimum_motion_frames, "minimum_motion_frames");
			pre_capture = getOption(pre_capture, "pre_capture");
			post_capture = getOption(post_capture, "post_capture");
			gap = getOption(gap, "gap");
			minimum_gap = getOption(minimum_gap, "minimum_gap");
			max_mpeg_time = getOption(max_mpeg_time , "max_mpeg_time");
			low_cpu = getOption(low_cpu, "low_cpu");
			quality = getOption(quality, "quality");
			snapshot_interval = getOption(snapshot_interval, "snapshot_interval");
			webcam_port = getOption(webcam_port, "webcam_port" );
			webcam_quality = getOption(webcam_quality, "webcam_quality");
			webcam_maxrate = getOption(webcam_maxrate, "webcam_maxrate");
			webcam_limit = getOption(webcam_limit, "webcam_limit");
			control_port = getOption(control_port, "control_port");
			track_type = getOption(track_type, "track_type");
			// track_port uses the string overload, so any non-empty reply is kept as text without
			// parsing.
			track_port = getOption(track_port, "track_port");
			track_motorx = getOption(track_motorx, "track_motorx");
			track_maxx = getOption(track_maxx, "track_maxx");
			track_iomojo_id = getOption(track_iomojo_id, "track_iomojo_id");
			track_speed = getOption(track_speed, "track_speed");
			track_stepsize = getOption(track_stepsize, "track_stepsize");
			videodevice = getOption(videodevice, "videodevice");
			netcam_url = getOption(netcam_url, "netcam_url");
			netcam_userpass = getOption(netcam_userpass, "netcam_userpass");
			despeckle = getOption(despeckle, "despeckle");
			mask_file = getOption(mask_file, "mask_file");
			text_right = getOption(text_right, "text_right");
			text_left = getOption(text_left, "text_left");
			target_dir = getOption(target_dir, "target_dir");
			snapshot_filename = getOption(snapshot_filename, "snapshot_filename");
			jpeg_filename = getOption(jpeg_filename, "jpeg_filename");
			control_authentication = getOption(control_authentication, "control_authentication");
			on_event_start = getOption(on_event_start, "on_event_start");
			on_event_end = getOption(on_event_end, "on_event_end");
			on_picture_save = getOption(on_picture_save, "on_picture_save");
			on_motion_detected = getOption(on_motion_detected, "on_motion_detected");
			mysql_db = getOption(mysql_db, "mysql_db");
			mysql_host = getOption(mysql_host, "mysql_host");
			mysql_user = getOption(mysql_user, "mysql_user");
			mysql_password = getOption(mysql_password, "mysql_password");
			video_pipe = getOption(video_pipe, "video_pipe");
			motion_video_pipe = getOption(motion_video_pipe, "motion_video_pipe");
		}

		/// <summary>
		/// Sends only a subset of the fields. Daemon, setup mode, input, norm, ports, tracking,
		/// file names, event commands, database and pipe settings are not included, so a change to
		/// those held while updates were off never reaches the service from here.
		/// </summary>
		public void SendAllSettings()
		{
			// Each call still goes through setOption, so nothing is sent while
			// UpdateMotionOnValueChange is false.
			setOption(output_normal, "output_normal");
		    // The calls run one after another with nothing caught here, so an exception from one
		    // send leaves all later options unsent.
		    setOption(output_all, "output_all");
			setOption(output_motion, "output_motion");
			setOption(auto_brightness, "auto_brightness");
			setOption(switchfilter, "switchfilter");
			setOption(threshold_tune, "threshold_tune");
			setOption(noise_tune, "noise_tune");
			setOption(night_compensate, "night_compensate");
			setOption(ppm, "ppm");
			setOption(locate, "locate");
			setOption(webcam_motion, "webcam_motion");
			setOption(text_changes, "text_changes");
			setOption(control_localhost, "control_localhost");
			setOption(control_html_output, "control_html_output");
			setOption(quiet, "quiet");
			setOption(sql_log_image, "sql_log_image");
			setOption(sql_log_snapshot, "sql_log_snapshot");
			setOption(sql_log_mpeg, "sql_log_mpeg");
			setOption(sql_log_timelapse, "sql_log_timelapse");

			// Of the integer options, input, norm, webcam_port, control_port, thread and the
			// tracking values are not sent by this pass.
			setOption(frequency, "frequency");
			setOption(rotate , "rotate");
			setOption(width, "width");
			setOption(height, "height");
			setOption(framerate, "framerate");
			setOption(brightness, "brightness");
			setOption(contrast, "contrast");
			setOption(saturation, "saturation");
			setOption(hue, "hue");
			setOption(roundrobin_frames , "roundrobin_frames");
			setOption(roundrobin_skip, "roundrobin_skip");
			setOption(threshold, "threshold");
			setOption(noise_level, "noise_level");
			setOption(smart_mask_speed, "smart_mask_speed");
			setOption(lightswitch, "lightswitch");
			setOption(minimum_motion_frames, "minimum_motion_frames");
			setOption(pre_capture, "pre_capture");
			setOption(post_capture, "post_capture");
			setOption(gap, "gap");
			setOption(minimum_gap, "minimum_gap");
			setOption(max_mpeg_time , "max_mpeg_time");
			setOption(low_cpu, "low_cpu");
			setOption(quality, "quality");
			setOption(snapshot_interval, "snapshot_interval");
			// webcam_localhost is a bool and goes through the bool overload, even though it sits
			// among the integer options here.
			setOption(webcam_localhost, "webcam_localhost");
			setOption(webcam_quality, "webcam_quality");
			setOption(webcam_maxrate, "webcam_maxrate");
			setOption(webcam_limit, "webcam_limit");
			// Apart from output_normal, despeckle is the only string option this method sends.
			setOption(despeckle, "despeckle");
		}

		/// <summary>
		/// The service takes booleans as the words on and off rather than true or false.
		/// </summary>
		private void setOption(bool theValue,string theSetting)
		{
			// The flag is checked on every call, so changing UpdateMotionOnValueChange takes
			// effect at the very next setter.
			if(UpdateMotion)
			{
				// For example, Quiet = true sends "on" for quiet and Quiet = false sends "off";
				// isOn reads the same words back.
				if(theValue)
					http.changeSettings("on", theSetting);
				else
					http.changeSettings("off", theSetting);
			}
		}

		/// <summary>
		/// Unlike the bool overload, the number is not translated; zero is sent as "0", not
		/// skipped.
		/// </summary>
		private void setOption(int theValue ,string theSetting)
		{
			// Sent in the current culture's digit format; for example width 320 is sent as "320".
			if(UpdateMotion)
				http.changeSettings(theValue.ToString(), theSetting);
		}

		private void setOption(string theValue,string theSetting)
		{
			// The value is passed through unchanged, so an empty string is sent as empty rather
			// than skipped.
			if(UpdateMotion)
				http.changeSettings(theValue, theSetting);
		}

		/// <summary>
		/// An empty reply, as from a failed request, or an exception keeps the current value.
		/// </summary>
		private bool getOption(bool theValue, string theSetting)
		{
			// Starting from the caller's current value is what lets every failure path below
			// return it unchanged.
			bool ans = theValue;

			try
			{
				string reply = http.getSetting(theSetting);
				// A null reply throws on Length and is caught, keeping the value. Any non-empty
				// reply other than exactly "on" sets false, so "off" and "yes" both give false.
				if(reply.Length > 0) ans = isOn(reply);
			}
			catch(Exception)
			{
			}

			return ans;
		}

		/// <summary>
		/// A missing or non-numeric reply, or an exception, keeps the current value.
		/// </summary>
		private int getOption(int theValue, string theSetting)
		{
			// Here the current value is kept only when Convert.ToInt32 throws.
			int ans = theValue;

			try
			{
				// There is no empty check here: "" throws FormatException and keeps the value, and
				// so does an out-of-range "99999999999", which throws OverflowException. A null
				// reply, though, converts to 0 and replaces the value.
				ans = Convert.ToInt32(http.getSetting(theSetting));
			}
			catch(Exception)
			{
			}

			// On success, the parsed number replaces the field even when it equals the default;
			// for example, a reply of "320" for width returns 320.
			return ans;
		}

		/// <summary>
		/// An empty reply, as from a failed request, or an exception keeps the current value.
		/// </summary>
		private string getOption(string theValue, string theSetting)
		{
			// Starting from the current value lets both the empty-reply and exception paths keep
			// it.
			string ans = theValue;

			try
			{
				string reply = http.getSetting(theSetting);
				// The reply is stored as received, with no trimming or case change, so any
				// surrounding whitespace in it becomes part of the field.
				if(reply.Length > 0) ans = reply;
			}
			catch(Exception)
			{
			}

			// A null reply throws on Length above, is caught, and leaves ans at the current value.
			return ans;
		}

		/// <summary>
		/// Only the exact lower-case "on" counts as true; "ON", "1" or a value with trailing
		/// whitespace reads as false.
		/// </summary>
		private bool isOn(string theValue)
		{
			// String == compares ordinally, so culture plays no part; getOption(bool) is the only
			// caller, and it passes only non-empty replies.
			if(theValue == "on")
				return true;
			else
				return false;
		}
	}
}
