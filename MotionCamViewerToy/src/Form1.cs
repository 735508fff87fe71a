/*
 * A Windows Forms viewer that reads camera-server settings from the application config, asks each
 * configured host how many cameras it has, and shows one cameraView per camera in the window. The
 * constructor reads the layout and refresh settings, calls InitCams for the unsuffixed section and
 * for sections "1" to "3", shows any collected errors, then ActivateCams adds the pictures and
 * connects them. One view is flagged primary and drawn large, while the rest are tiled as
 * thumbnails by drawit. Camera_ValueChanged either promotes a selected view or lets resetCameras
 * reconnect idle secondaries. The image and record menus act only on views flagged isPrimary, and
 * the inDraw and inShutDown flags make the event handler ignore events raised during layout or
 * closing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using PritaNix.Controls; 
using PritaNix;


namespace MotionCamViewerToy
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Holds every cameraView in creation order across all config sections; index 0 becomes the
		/// first primary in ActivateCams. The 6 is only an initial capacity, since ArrayList grows
		/// as needed.
		/// </summary>
		ArrayList pics=new ArrayList(6);
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		/// <summary>
		/// Thumbnail size for secondary views; it is also the column step in drawit and the
		/// snapping unit in Form1_Resize.
		/// </summary>
		int defaultWidth=160;
		int defaultHeight=120;
		/// <summary>
		/// Set in Form1_Closing so that events raised while connections close are ignored.
		/// </summary>
		bool inShutDown=false;
		/// <summary>
		/// Set for the length of drawit so that events raised while pictures move do not start
		/// another layout.
		/// </summary>
		bool inDraw=false;
		/// <summary>
		/// Seconds a disconnected secondary must wait before resetCameras reconnects it.
		/// </summary>
		int RefreshInterval=10;
		/// <summary>
		/// Frame limit given to secondary cameras; the constructor keeps it between 1 and 60.
		/// </summary>
		int RefreshFrames=1;
		DateTime _lastRefresh=DateTime.Now;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.MenuItem menuItem_Exit;
		private System.Windows.Forms.MenuItem menuItem_Image;
		private System.Windows.Forms.MenuItem menuItem_Invert;
		private System.Windows.Forms.MenuItem menuItem_GreyScale;
		private System.Windows.Forms.MenuItem menuItem_IncreaseBrightness;
		private System.Windows.Forms.MenuItem menuItem_DecreaseBrightness;
		private System.Windows.Forms.MenuItem menuItem_IncreaseContrast;
		private System.Windows.Forms.MenuItem menuItem_DecreaseContrast;
		private System.Windows.Forms.MenuItem menuItem_ResetImage;
		private System.Windows.Forms.Panel panel1;
		private PritaNix.Controls.KnobControl brightness_knobControl;
		private PritaNix.Controls.KnobControl knobControl1;
		private System.Windows.Forms.Label lab1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox greyScale_checkBox;
		private System.Windows.Forms.CheckBox invert_checkBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TrackBar trackBar1;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.MenuItem menuItem_record;
		private System.Windows.Forms.MenuItem menuItem_record_images;
		private System.Windows.Forms.MenuItem menuItem_record_avi;
		private System.Windows.Forms.MenuItem menuItem_panTilt;
		private System.Windows.Forms.MenuItem menuItem_panLeft;
		private System.Windows.Forms.MenuItem menuItem_panRight;
		private System.Windows.Forms.MenuItem menuItem_tiltUp;
		private System.Windows.Forms.MenuItem menuItem_tiltDown;
		private System.Windows.Forms.MenuItem menuItem_panTilt_Reset;
		int devCount=0;

		/// <summary>
		/// Passed to every MotionHttp created in InitCams; the HTTPTimeout config key overrides it.
		/// </summary>
		int httpTimeOut=800;
		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			panel1.Visible=false;

   
			// These settings must be read before InitCams runs, because InitCams uses httpTimeOut,
			// defaultWidth and defaultHeight.
			httpTimeOut=getIntFromConfig("HTTPTimeout",800);
			defaultHeight=getIntFromConfig("SubordinateHeight",120);
			defaultWidth=getIntFromConfig("SubordinateWidth",160);
			RefreshFrames=getIntFromConfig("SubordinateRefreshFrames",1);
			// Out-of-range values such as 0 or 90 fall back to 1.
			if (RefreshFrames<1 || RefreshFrames > 60)
			{
				RefreshFrames=1;
			} // if 
			// The config default here is 30, not the field's initial 10; any value below 1 is
			// raised to 1.
			RefreshInterval=getIntFromConfig("SubordinateRefreshDelay",30);
			if (RefreshInterval<1)
			{
				RefreshInterval=1;
			} // if 

			// Double buffering reduces flicker when drawit moves and resizes the pictures.
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.UpdateStyles();
			
			string errors="";
			// The empty section reads keys such as "Host", and section "1" reads "Host1", so up to
			// four hosts can be listed. Their errors are joined into one message box.
			string errors1=InitCams("");
			if (errors1.Length>0)
			{
				errors+=errors1;
			} // if 
			errors1=InitCams("1");
			if (errors1.Length>0)
			{
				errors+=errors1;
			} // if 
			errors1=InitCams("2");
			if (errors1.Length>0)
			{
				errors+=errors1;
			} // if 
			errors1=InitCams("3");
			if (errors1.Length>0)
			{
				errors+=errors1;
			} // if 

			if (errors.Length>0)
			{
				MessageBox.Show(errors);
			} // if 
			// Runs after all four sections so that pics already holds the cameras of every host.
			ActivateCams();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem_Exit = new System.Windows.Forms.MenuItem();
			this.menuItem_Image = new System.Windows.Forms.MenuItem();
			this.menuItem_Invert = new System.Windows.Forms.MenuItem();
			this.menuItem_GreyScale = new System.Windows.Forms.MenuItem();
			this.menuItem_IncreaseBrightness = new System.Windows.Forms.MenuItem();
			this.menuItem_DecreaseBrightness = new System.Windows.Forms.MenuItem();
			this.menuItem_IncreaseContrast = new System.Windows.Forms.MenuItem();
			this.menuItem_DecreaseContrast = new System.Windows.Forms.MenuItem();
			this.menuItem_ResetImage = new System.Windows.Forms.MenuItem();
			this.menuItem_record = new System.Windows.Forms.MenuItem();
			this.menuItem_record_images = new System.Windows.Forms.MenuItem();
			this.menuItem_record_avi = new System.Windows.Forms.MenuItem();
			this.menuItem_panTilt = new System.Windows.Forms.MenuItem();
			this.menuItem_panLeft = new System.Windows.Forms.MenuItem();
			this.menuItem_panRight = new System.Windows.Forms.MenuItem();
			this.menuItem_tiltUp = new System.Windows.Forms.MenuItem();
			this.menuItem_tiltDown = new System.Windows.Forms.MenuItem();
			this.menuItem_panTilt_Reset = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.trackBar1 = new System.Windows.Forms.TrackBar();
			this.label2 = new System.Windows.Forms.Label();
			this.invert_checkBox = new System.Windows.Forms.CheckBox();
			this.greyScale_checkBox = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.lab1 = new System.Windows.Forms.Label();
			this.knobControl1 = new PritaNix.Controls.KnobControl();
			this.brightness_knobControl = new PritaNix.Controls.KnobControl();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
			this.SuspendLayout();
			// 
			// statusBar1
			// 
			this.statusBar1.CausesValidation = false;
			this.statusBar1.Location = new System.Drawing.Point(0, 356);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(472, 22);
			this.statusBar1.TabIndex = 2;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1,
																					  this.menuItem_Image,
																					  this.menuItem_record,
																					  this.menuItem_panTilt});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem_Exit});
			this.menuItem1.Text = "File";
			// 
			// menuItem_Exit
			// 
			this.menuItem_Exit.Index = 0;
			this.menuItem_Exit.Text = "Exit";
			this.menuItem_Exit.Click += new System.EventHandler(this.menuItem_Exit_Click);
			// 
			// menuItem_Image
			// 
			this.menuItem_Image.Index = 1;
			this.menuItem_Image.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.menuItem_Invert,
																						   this.menuItem_GreyScale,
																						   this.menuItem_IncreaseBrightness,
																						   this.menuItem_DecreaseBrightness,
																						   this.menuItem_IncreaseContrast,
																						   this.menuItem_DecreaseContrast,
																						   this.menuItem_ResetImage});
			this.menuItem_Image.Text = "Image";
			// 
			// menuItem_Invert
			// 
			this.menuItem_Invert.Index = 0;
			this.menuItem_Invert.Text = "Invert";
			this.menuItem_Invert.Click += new System.EventHandler(this.menuItem_Invert_Click);
			// 
			// menuItem_GreyScale
			// 
			this.menuItem_GreyScale.Index = 1;
			this.menuItem_GreyScale.Text = "GreyScale";
			this.menuItem_GreyScale.Click += new System.EventHandler(this.menuItem_GreyScale_Click);
			// 
			// menuItem_IncreaseBrightness
			// 
			this.menuItem_IncreaseBrightness.Index = 2;
			this.menuItem_IncreaseBrightness.Text = "Increase Brightness";
			this.menuItem_IncreaseBrightness.Click += new System.EventHandler(this.menuItem_IncreaseBrightness_Click);
			// 
			// menuItem_DecreaseBrightness
			// 
			this.menuItem_DecreaseBrightness.Index = 3;
			this.menuItem_DecreaseBrightness.Text = "Decrease Brightness";
			this.menuItem_DecreaseBrightness.Click += new System.EventHandler(this.menuItem_DecreaseBrightness_Click);
			// 
			// menuItem_IncreaseContrast
			// 
			this.menuItem_IncreaseContrast.Index = 4;
			this.menuItem_IncreaseContrast.Text = "Increase Contrast";
			this.menuItem_IncreaseContrast.Click += new System.EventHandler(this.menuItem_IncreaseContrast_Click);
			// 
			// menuItem_DecreaseContrast
			// 
			this.menuItem_DecreaseContrast.Index = 5;
			this.menuItem_DecreaseContrast.Text = "Decrease Contrast";
			this.menuItem_DecreaseContrast.Click += new System.EventHandler(this.menuItem_DecreaseContrast_Click);
			// 
			// menuItem_ResetImage
			// 
			this.menuItem_ResetImage.Index = 6;
			this.menuItem_ResetImage.Text = "Reset";
			this.menuItem_ResetImage.Click += new System.EventHandler(this.menuItem_ResetImage_Click);
			// 
			// menuItem_record
			// 
			this.menuItem_record.Index = 2;
			this.menuItem_record.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							this.menuItem_record_images,
																							this.menuItem_record_avi});
			this.menuItem_record.Text = "Record";
			// 
			// menuItem_record_images
			// 
			this.menuItem_record_images.Index = 0;
			this.menuItem_record_images.Text = "Images";
			this.menuItem_record_images.Click += new System.EventHandler(this.menuItem_record_images_Click);
			// 
			// menuItem_record_avi
			// 
			this.menuItem_record_avi.Index = 1;
			this.menuItem_record_avi.Text = "Avi";
			this.menuItem_record_avi.Click += new System.EventHandler(this.menuItem_record_avi_Click);
			// 
			// menuItem_panTilt
			// 
			this.menuItem_panTilt.Index = 3;
			this.menuItem_panTilt.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.menuItem_panLeft,
																							 this.menuItem_panRight,
																							 this.menuItem_tiltUp,
																							 this.menuItem_tiltDown,
																							 this.menuItem_panTilt_Reset});
			this.menuItem_panTilt.Text = "Pan / Tilt";
			// 
			// menuItem_panLeft
			// 
			this.menuItem_panLeft.Index = 0;
			this.menuItem_panLeft.Text = "Pan Left";
			this.menuItem_panLeft.Click += new System.EventHandler(this.menuItem_panLeft_Click);
			// 
			// menuItem_panRight
			// 
			this.menuItem_panRight.Index = 1;
			this.menuItem_panRight.Text = "Pan Right";
			this.menuItem_panRight.Click += new System.EventHandler(this.menuItem_panRight_Click);
			// 
			// menuItem_tiltUp
			// 
			this.menuItem_tiltUp.Index = 2;
			this.menuItem_tiltUp.Text = "Tilt Up";
			this.menuItem_tiltUp.Click += new System.EventHandler(this.menuItem_tiltUp_Click);
			// 
			// menuItem_tiltDown
			// 
			this.menuItem_tiltDown.Index = 3;
			this.menuItem_tiltDown.Text = "Tilt Down";
			this.menuItem_tiltDown.Click += new System.EventHandler(this.menuItem_tiltDown_Click);
			// 
			// menuItem_panTilt_Reset
			// 
			this.menuItem_panTilt_Reset.Index = 4;
			this.menuItem_panTilt_Reset.Text = "Reset";
			this.menuItem_panTilt_Reset.Click += new System.EventHandler(this.menuItem_panTilt_Reset_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.trackBar1,
																				 this.label2,
																				 this.invert_checkBox,
																				 this.greyScale_checkBox,
																				 this.label1,
																				 this.lab1,
																				 this.knobControl1,
																				 this.brightness_knobControl});
			this.panel1.Location = new System.Drawing.Point(16, 160);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(280, 80);
			this.panel1.TabIndex = 3;
			// 
			// trackBar1
			// 
			this.trackBar1.Location = new System.Drawing.Point(176, 24);
			this.trackBar1.Name = "trackBar1";
			this.trackBar1.TabIndex = 8;
			this.trackBar1.Value = 5;
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(216, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.TabIndex = 7;
			this.label2.Text = "Pan";
			// 
			// invert_checkBox
			// 
			this.invert_checkBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.invert_checkBox.Location = new System.Drawing.Point(128, 48);
			this.invert_checkBox.Name = "invert_checkBox";
			this.invert_checkBox.Size = new System.Drawing.Size(72, 16);
			this.invert_checkBox.TabIndex = 5;
			this.invert_checkBox.Text = "Invert";
			this.toolTip1.SetToolTip(this.invert_checkBox, "Inverts the image ");
			// 
			// greyScale_checkBox
			// 
			this.greyScale_checkBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.greyScale_checkBox.Location = new System.Drawing.Point(128, 8);
			this.greyScale_checkBox.Name = "greyScale_checkBox";
			this.greyScale_checkBox.Size = new System.Drawing.Size(48, 24);
			this.greyScale_checkBox.TabIndex = 4;
			this.greyScale_checkBox.Text = "Grey Scale";
			this.toolTip1.SetToolTip(this.greyScale_checkBox, "Make the image black and white");
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(64, 56);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "Contrast";
			// 
			// lab1
			// 
			this.lab1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lab1.Location = new System.Drawing.Point(8, 56);
			this.lab1.Name = "lab1";
			this.lab1.Size = new System.Drawing.Size(56, 16);
			this.lab1.TabIndex = 2;
			this.lab1.Text = "Brightness";
			// 
			// knobControl1
			// 
			this.knobControl1.ImeMode = System.Windows.Forms.ImeMode.On;
			this.knobControl1.LargeChange = 50;
			this.knobControl1.Location = new System.Drawing.Point(64, 8);
			this.knobControl1.Maximum = 500;
			this.knobControl1.Minimum = 0;
			this.knobControl1.Name = "knobControl1";
			this.knobControl1.ShowLargeScale = true;
			this.knobControl1.ShowSmallScale = false;
			this.knobControl1.Size = new System.Drawing.Size(48, 48);
			this.knobControl1.SmallChange = 1;
			this.knobControl1.Step = 1;
			this.knobControl1.TabIndex = 1;
			this.toolTip1.SetToolTip(this.knobControl1, "Adjusts the Contrast of the image");
			this.knobControl1.Value = 250;
			// 
			// brightness_knobControl
			// 
			this.brightness_knobControl.ImeMode = System.Windows.Forms.ImeMode.On;
			this.brightness_knobControl.LargeChange = 50;
			this.brightness_knobControl.Location = new System.Drawing.Point(8, 8);
			this.brightness_knobControl.Maximum = 500;
			this.brightness_knobControl.Minimum = 0;
			this.brightness_knobControl.Name = "brightness_knobControl";
			this.brightness_knobControl.ShowLargeScale = true;
			this.brightness_knobControl.ShowSmallScale = false;
			this.brightness_knobControl.Size = new System.Drawing.Size(48, 48);
			this.brightness_knobControl.SmallChange = 1;
			this.brightness_knobControl.Step = 1;
			this.brightness_knobControl.TabIndex = 0;
			this.toolTip1.SetToolTip(this.brightness_knobControl, "Adjusts the brightness of the image");
			this.brightness_knobControl.Value = 250;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(472, 378);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.statusBar1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "Motion Cam Viewer Toy (Northwind Labs)";
			this.Resize += new System.EventHandler(this.Form1_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			System.Windows.Forms.Application.Run(new Form1());
		}
		
		/// <summary>
		/// Reads one config section and creates a cameraView for each device its host reports,
		/// appending them to pics. It returns accumulated error text, or an empty string when
		/// nothing failed.
		/// </summary>
		private string InitCams(string configSection)
		{
			string errors="";
			string Host="localhost";
			int TcpPort=8081;
			uint AviCompress=PritaNix.AviCompression.MicrosoftMPEG4;
			uint AviFPS=15;
			int AviWidth=320;
			int AviHeight=240;
			string AviCompression="mpeg4";
			
			string authString="";
			string authPassword;
			string h="Host";
			string auth="AuthenticationName";
			string authp="AuthenticationPassword";
			string port="ControlPort";

			string avi_fps="avi_fps";
			string avi_height="avi_height";
			string avi_width="avi_width";
			string avi_compression="avi_compression";

			//*** Configuration File
			if (configSection.Length>0)
			{
				// For example, section "2" turns the keys into "Host2", "ControlPort2" and
				// "avi_fps2".
				h+=configSection;
				auth+=configSection;
				authp+=configSection;
				port+=configSection;
				avi_fps+=configSection;
				avi_height+=configSection;
				avi_width+=configSection;
				avi_compression+=configSection;
			} // if 

			TcpPort=getIntFromConfig(port,8081);
			// The Host default is empty, so a section without a Host key adds no cameras and
			// reports no error.
			Host=getStringFromConfig(h,"");
			authString=getStringFromConfig(auth,"");
			authPassword=getStringFromConfig(authp,"");
			
			AviFPS=(uint) getIntFromConfig(avi_fps,15);//15 frames/second
			AviHeight=getIntFromConfig(avi_height,240);// 320x240
			AviWidth=getIntFromConfig(avi_width,320);
			// Matching ignores case and surrounding spaces; any unknown name falls through to
			// MicrosoftMPEG4.
			AviCompression=getStringFromConfig(avi_compression,"mpeg4").ToLower().Trim();
			switch (AviCompression)
			{
				case "indeo5":
					AviCompress=PritaNix.AviCompression.Indeo5;
					break;
				case "divx":
					AviCompress=PritaNix.AviCompression.DivX;
					break;		
				case "xvid":
					AviCompress=PritaNix.AviCompression.XviD;
					break;		
				default:
					AviCompress=PritaNix.AviCompression.MicrosoftMPEG4;
					break;
			} // switch 
			if (Host.Length>0)
			{
				
				PritaNix.Motion.MotionHttp http=new PritaNix.Motion.MotionHttp(Host,TcpPort,httpTimeOut,"",authString,authPassword);
				
				// devCount is overwritten by each section that has a host. drawit counts the views
				// of all sections instead.
				devCount=http.GetDeviceCount();
				if (devCount==0)
				{
					errors+="Sorry, I cannot find any devices to connect to on  "+Host+":"+TcpPort+"\n";
				} // if 
				
				int myWidth;
				
				// With one device the first argument is the full form width; with two or more it
				// is one thumbnail width less. drawit repositions every view later.
				if (devCount<2)
				{
					myWidth=this.Width;
				}
				else
				{
					myWidth=this.Width-defaultWidth;
				} // if 

				int myTop=0;
				// Each camera is stacked one thumbnail lower, so with the defaults the views start
				// at tops 0, 120 and 240.
				for (int i=0;i<devCount;i++)
				{ // for i
					try
					{
						// Cameras on the server are addressed from "1", so index i selects camera
						// i+1 before its webcam_port is queried. A failed query or a non-numeric
						// port throws, and the catch records the error and moves on to the next
						// camera.
						http.camera=""+(i+1);
						string webcam_port=http.getSetting("webcam_port");

						int p=System.Convert.ToInt32(webcam_port);
				
						cameraView p1=new cameraView(myWidth,myTop,Host,p,0,defaultWidth,defaultHeight,AviCompress,AviFPS,AviWidth,AviHeight);
						pics.Add(p1);
						myTop+=defaultHeight;
					} // try 
					catch(Exception  exx)
					{
						errors=errors+"\nThis program encountered a problem "+exx.Message;
					} // catch
				} // for i
			} //if 

			return errors;		
		} // func InitCams


		/// <summary>
		/// Adds every picture in a single layout pass, sets the first view as primary and the
		/// others as limited secondaries, subscribes the change handler and then connects.
		/// </summary>
		private void ActivateCams()
		{
			this.SuspendLayout();
			for (int i=0;i<pics.Count;i++)
			{
				this.Controls.Add(((cameraView)pics[i]).Picture);
				// The primary gets MaxGoodFrames 0, which the handler's own comment calls no frame
				// limit, while secondaries get RefreshFrames. The handler is attached before
				// Connect so that early events reach Camera_ValueChanged.
				if (i==0)
				{ // primary
					((cameraView)pics[i]).isPrimary=true;
					((cameraView)pics[i]).cam.MaxGoodFrames=0;

				}
				else
				{ // secondary
					((cameraView)pics[i]).isPrimary=false;
					((cameraView)pics[i]).cam.MaxGoodFrames=RefreshFrames;
				} // if 
				((cameraView)pics[i]).ValueChanged += new cameraView.ValueChangedEventHandler(this.Camera_ValueChanged);
				((cameraView)pics[i]).cam.Connect();
			} // for i 
			this.ResumeLayout(false);
		} // func ActivateCams

		/// <summary>
		/// Returns the index of the last view flagged primary, or -1 when none is flagged or pics
		/// is empty; every caller checks for greater than -1.
		/// </summary>
		private int PrimaryImage()
		{
			int foundit=-1;
			for (int i=0;i<pics.Count;i++)
			{
				if (((cameraView)pics[i]).isPrimary)
				{
					foundit=i;
				} // if 
			} // for 
			return foundit;
		} // func PrimaryImage


		/// <summary>
		/// A missing key makes Get return null, so .Length throws and the catch returns the
		/// default. An empty string, a non-numeric value or an overflowing value also yields the
		/// default.
		/// </summary>
		private int getIntFromConfig(string keyName,int defaultValue)
		{
			int tmpInt=defaultValue;
			try
			{
				string tmpString=System.Configuration.ConfigurationSettings.AppSettings.Get(keyName);
				if (tmpString.Length==0)
				{
					tmpInt=defaultValue;
				}
				else
				{
					tmpInt=System.Convert.ToInt32(tmpString);
				} // else
			} // try 
			catch (Exception)
			{
				tmpInt=defaultValue;
			} // catch 
			return tmpInt;
		} // func getIntFromConfig

		/// <summary>
		/// Unlike getIntFromConfig, an empty value is returned as it is; only a missing key gives
		/// the default.
		/// </summary>
		private string getStringFromConfig(string keyName,string defaultValue)
		{
			string tmpString=defaultValue;
			try
			{
				string tmpString2=System.Configuration.ConfigurationSettings.AppSettings.Get(keyName);
				if (tmpString2==null)
				{
					tmpString=defaultValue;
				}
				else
				{
					tmpString=tmpString2;
				} // else
			} // try 
			catch (Exception)
			{
				tmpString=defaultValue;
			} // catch 
			return tmpString;
		} // func getStringFromConfig

		/// <summary>
		/// Skips primaries. A connected secondary whose limit was cleared to 0 gets RefreshFrames
		/// back. A disconnected one reconnects only when its own _lastRefresh is more than
		/// RefreshInterval seconds old, e.g. after 31 s with an interval of 30 but not after 29 s.
		/// </summary>
		private void resetCameras()
		{
			for (int i=0;i<pics.Count;i++)
			{
				if (((cameraView)pics[i]).isPrimary)
				{
					continue; // skip the primary
				} // if 
						
				if (((cameraView)pics[i]).cam.IsConnected)
				{
					if (((cameraView)pics[i]).cam.MaxGoodFrames==0)
					{
						((cameraView)pics[i]).cam.MaxGoodFrames=RefreshFrames;
					} // if 
				}
				else
				{ // need to refresh
					if ((DateTime.Now-((cameraView)pics[i])._lastRefresh).TotalSeconds>RefreshInterval)
					{
						if (!((cameraView)pics[i]).cam.IsConnected)
						{
							((cameraView)pics[i]).cam.MaxGoodFrames=RefreshFrames;
							((cameraView)pics[i]).cam.Connect();
						} // if not connected 
					} // if interval
				} // need to refresh
			} // for 
		} // func 

			
		/// <summary>
		/// The first pass places each view whose port differs from thePort as a thumbnail, working
		/// down from the right edge and moving one column left when the next would not fit. The
		/// second pass sizes every view on thePort from the top-left corner.
		/// </summary>
		private void drawit(int thePort)
		{
			inDraw=true;
			this.SuspendLayout();
			int theColumn=0;
			int myWidth=this.Width-defaultWidth;
			int myTop=0;
			/*
			 *    Secondary Port Connections   
			 */
			System.Console.WriteLine(""+this.Width+" "+this.Height);
			// Usable height for thumbnails: the form height minus the status bar and a fixed 42.
			int maxHeight=this.Height-this.statusBar1.Height-42;
			for (int i=0;i<pics.Count;i++)
			{
				if (((cameraView)pics[i]).port!=thePort)
				{
					((cameraView)pics[i]).isPrimary=false;
					((cameraView)pics[i]).Picture.Left=myWidth;
					((cameraView)pics[i]).Picture.Top=myTop;
					((cameraView)pics[i]).Picture.Width=defaultWidth;
					((cameraView)pics[i]).Picture.Height=defaultHeight;
					// The check runs after placing the current view and only affects later ones.
					// With maxHeight 300 and a height of 120, views go at tops 0 and 120; then
					// 120+240>300 moves the next one a column left at top 180.
					if ((myTop+defaultHeight+defaultHeight)>maxHeight)
					{
						myTop=maxHeight-defaultHeight;
						myWidth-=defaultWidth;
						theColumn++;
					}
					else
					{
						myTop+=defaultHeight;
					} // else
				} // if  
			} // for 

			/*
			 *    Primary Port Connections   
			 */
			
			if (pics.Count<2)
			{
				myWidth=this.Width; // just one
			}
			else
			{
				myWidth=this.Width-defaultWidth; // extra column(s) on the right
			} // if 
			for (int i=0;i<pics.Count;i++)
			{
				if (((cameraView)pics[i]).port==thePort)
				{
					// The primary takes the full maxHeight while at most one column change
					// occurred; otherwise it takes the final myTop. Its width leaves room for only
					// one thumbnail column either way.
					int hh=myTop;
					if (theColumn<=1)
					{
						hh=maxHeight;
					} // if 
					
					((cameraView)pics[i]).isPrimary=true;
					((cameraView)pics[i]).Picture.Width=myWidth;
					((cameraView)pics[i]).Picture.Height=hh;
					((cameraView)pics[i]).Picture.Top=0;
					((cameraView)pics[i]).Picture.Left=0;
				} // if 
			} // for 
			this.ResumeLayout(false);
			inDraw=false;
		} // func  drawit

		#region events

		/// <summary>
		/// Ignored during shutdown or layout. A selection promotes the sender and re-lays out the
		/// window; any other change runs resetCameras. The status bar changes only when the sender
		/// has a non-empty lastStatus.
		/// </summary>
		private void Camera_ValueChanged(object Sender, bool newWindowSelected)
		{
			if (!inShutDown)
			{
				if (!inDraw)
				{
					if (newWindowSelected)
					{
						int thePort=((cameraView)Sender).port;
						// A newly selected camera streams with no frame limit, as a primary should,
						// and reconnects if it is not connected.
						((cameraView)Sender).cam.MaxGoodFrames=0;
						if (!((cameraView)Sender).cam.IsConnected)
						{
							((cameraView)Sender).cam.Connect();
						} // if 
						// The menu checks are copied from the new primary, so later toggles start
						// from that camera's own state.
						menuItem_Invert.Checked=((cameraView)Sender).Invert;			
						menuItem_GreyScale.Checked=((cameraView)Sender).GreyScale;			
						
						menuItem_record_images.Checked=((cameraView)Sender).saveAsJpeg;			
						menuItem_record_avi.Checked=((cameraView)Sender).SaveAVI;			

						drawit(thePort);
					}
					else
					{
						resetCameras();
					}
					if (((cameraView)Sender).lastStatus.Length>0)
					{
						statusBar1.Text=((cameraView)Sender).lastStatus;
					} //
				}
			} // if
		} // func   

		private void Form1_Resize(object sender, System.EventArgs e)
		{
			try
			{

				// The modulus is taken by a fractional divisor, so the result is above 0 for
				// almost every positive height and the adjustment nearly always runs.
				if ((this.Height % (defaultHeight+0.5))>0)
				{
					// The 65 is subtracted from the remainder before the subtraction, so a height
					// of 400 with a thumbnail height of 120 gives 400 - (40 - 65) = 425. A width
					// of 500 with a thumbnail width of 160 snaps to 480.
					this.Height -= this.Height % defaultHeight - 65;
				} // if 
				if ((this.Width % (defaultWidth + 0.5))>0)
				{
					this.Width -=this.Width % defaultWidth;
				} // if 
				// Stays 0 when no view is primary, and drawit then treats every view whose port is
				// not 0 as a thumbnail.
				int primaryPort=0;
				for (int i=0;i<pics.Count;i++)
				{
					if (((cameraView)pics[i]).isPrimary)
					{
						primaryPort=((cameraView)pics[i]).port;
					} // if 
				} // for i			
				drawit(primaryPort);

			} // try 
			catch (Exception ex)
			{
				System.Console.WriteLine("OnResize Error:"+ex.Message);
			} // catch 
		} // func Form1_Resize

		/// <summary>
		/// inShutDown is set before any Close so that events raised by closing cameras do not
		/// relayout or reconnect them.
		/// </summary>
		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			System.Console.WriteLine("Closing Down");
			inShutDown=true;
			this.statusBar1.Text="Closing Connections";
			for (int i=0;i<pics.Count;i++)
			{
				if (((cameraView)pics[i]).cam.IsConnected)
				{
					((cameraView)pics[i]).cam.Close();
				} // if 
			} // for i 
		} // func  Form1_Closing  
		#endregion

		#region menus

		#region MenuItem_file

		/// <summary>
		/// Close raises Form1_Closing, which closes the camera connections, before the message loop
		/// exits.
		/// </summary>
		private void menuItem_Exit_Click(object sender, System.EventArgs e)
		{
			this.Close();
			System.Windows.Forms.Application.Exit();
		}
		#endregion

		#region MenuItem_image 

		/// <summary>
		/// Clears the effects only on the primary view and unchecks the matching menus; Brightness
		/// and Contrast return to 0.
		/// </summary>
		private void  menuItem_ResetImage_Click(object sender, System.EventArgs e)
		{
		
			int primaryI=this.PrimaryImage();
			if (primaryI>-1)
			{
				((cameraView)pics[primaryI]).Invert=false;
				menuItem_Invert.Checked=false;
				((cameraView)pics[primaryI]).GreyScale=false;
				menuItem_GreyScale.Checked=false;
				((cameraView)pics[primaryI]).Brightness=0;
				((cameraView)pics[primaryI]).Contrast=0;
			} // if 
		}

		/// <summary>
		/// Flips the menu check first, then applies the new state to the primary. With no primary,
		/// only the check changes.
		/// </summary>
		private void menuItem_Invert_Click(object sender, System.EventArgs e)
		{
			this.menuItem_Invert.Checked=!this.menuItem_Invert.Checked;
			for (int h=0;h<pics.Count;h++)
			{
				if (((cameraView)pics[h]).isPrimary)
				{
					((cameraView)pics[h]).Invert=this.menuItem_Invert.Checked;
				} // if 
			} // for  
		}
		#region myTry
		private void menuItem_GreyScale_Click(object sender, System.EventArgs e)
		{
			this.menuItem_GreyScale.Checked=!this.menuItem_GreyScale.Checked;
			for (int h=0;h<pics.Count;h++)
			{
				if (((cameraView)pics[h]).isPrimary)
				{
					((cameraView)pics[h]).GreyScale=this.menuItem_GreyScale.Checked;
				} // if 
			} // for  
			
		}

		/// <summary>
		/// The adjustment itself is done by cameraView; nothing happens when no view is primary.
		/// </summary>
		private void menuItem_IncreaseBrightness_Click(object sender, System.EventArgs e)
		{
			int primaryI=this.PrimaryImage();
			if (primaryI>-1)
			{
				((cameraView)pics[primaryI]).IncreaseBrightness();
			} // if 

		}

		private void menuItem_DecreaseBrightness_Click(object sender, System.EventArgs e)
		{
			int primaryI=this.PrimaryImage();
			if (primaryI>-1)
			{
				((cameraView)pics[primaryI]).DecreaseBrightness();
			} // if 

		}

		private void menuItem_IncreaseContrast_Click(object sender, System.EventArgs e)
		{
			int primaryI=this.PrimaryImage();
			if (primaryI>-1)
			{
				((cameraView)pics[primaryI]).IncreaseContrast();
			} // if 
			
		}

		private void menuItem_DecreaseContrast_Click(object sender, System.EventArgs e)
		{
			int primaryI=this.PrimaryImage();
			if (primaryI>-1)
			{
				((cameraView)pics[primaryI]).DecreaseContrast();
			} // if 
			
		}

		#endregion 


		#endregion 

		#region MenuItem_record 
		/// <summary>
		/// Same toggle pattern as Invert, controlling JPEG saving for the primary view.
		/// </summary>
		private void menuItem_record_images_Click(object sender, System.EventArgs e)
		{
			this.menuItem_record_images.Checked=!this.menuItem_record_images.Checked;
			for (int h=0;h<pics.Count;h++)
			{
				if (((cameraView)pics[h]).isPrimary)
				{
					((cameraView)pics[h]).saveAsJpeg =this.menuItem_record_images.Checked;
				} // if 
			} // for  
		}

		/// <summary>
		/// Toggles AVI saving for the primary, which uses the compression, rate and size that
		/// InitCams passed in.
		/// </summary>
		private void menuItem_record_avi_Click(object sender, System.EventArgs e)
		{
			this.menuItem_record_avi.Checked=!this.menuItem_record_avi.Checked;
			for (int h=0;h<pics.Count;h++)
			{
				if (((cameraView)pics[h]).isPrimary)
				{
					((cameraView)pics[h]).SaveAVI =this.menuItem_record_avi.Checked;
				} // if 
			} // for  
		}
		#endregion 
		
		#region MenuItem_Pan_Tilt
		/// <summary>
		/// The pan and tilt items only show a message; no command is sent to a camera.
		/// </summary>
		private void menuItem_panLeft_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("I cannot do that");
		}

		private void menuItem_panRight_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("I cannot do that");
		}

		private void menuItem_tiltUp_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("I cannot do that");
		}

		private void menuItem_tiltDown_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("I cannot do that");
		}

		private void  menuItem_panTilt_Reset_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("I cannot do that since I cannot do any of the other things");
		}

		#endregion 

		#endregion



	}
}
