/*
 * Shows frames from one motion-camera Receiver in a PictureBox and can record them to a
 * timestamped AVI file and/or per-frame JPEG files. The constructor subscribes wrapped handlers to
 * the receiver's capture-begin, frame, error and capture-end events. Each handler updates
 * lastStatus and raises ValueChanged so the owning form can refresh. The frame handler writes to
 * the AVI if open, saves a JPEG if enabled, applies the brightness, contrast, invert and greyscale
 * settings, stamps the IP onto the image and displays it. SaveAVI opens and closes the AVI writer,
 * coordinating with the frame handler through the aviStreamOpen and _Writing flags.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PritaNix.Motion;
using PritaNix;

namespace MotionCamViewerToy
{
    public class cameraView
    {
        /// <summary>
        /// The receiver for this view's address and port; its four events drive every status and
        /// frame update below.
        /// </summary>
        public PritaNix.Motion.Receiver cam;
        public string lastStatus;
        public int Brightness = 0;
        public int Contrast = 0;
        public bool Invert = false;
        public bool GreyScale = false;
        public bool saveAsJpeg = false;
        private bool saveAsAvi = false;
        public PictureBox Picture = new PictureBox();
        public bool isPrimary = false;
        public delegate void ValueChangedEventHandler(Object Sender, bool windowClick);
        public event ValueChangedEventHandler ValueChanged;
        public int port = 0;
        /// <summary>
        /// Set to the current time after each frame is displayed.
        /// </summary>
        public DateTime _lastRefresh = DateTime.Now;
        private string ip=null;
        /// <summary>
        /// The four avi settings are kept only to be passed to the AviWriter each time OpenAviFile
        /// creates one.
        /// </summary>
        private uint avicodec=0;
        private uint avifps=0;
        private int aviwidth=0;
        private int aviheight=0;
        /// <summary>
        /// Re-entrance guard for cam_OnPicRcvd.
        /// </summary>
        private bool inrx = false;
        private AviWriter aw = null;
        /// <summary>
        /// Checked by the frame handler before each write; cleared first in CloseAviFile so no new
        /// write starts while the writer is being closed.
        /// </summary>
        private bool aviStreamOpen = false;
        /// <summary>
        /// True only while a frame is being written, so CloseAviFile can wait for that write to
        /// finish before closing the writer.
        /// </summary>
        private bool _Writing = false;

        public cameraView(int x, int y, string ip,int portadd,int maxframes,int Width,int Height,uint avi_codec, uint avi_fps, int avi_width, int avi_height)
        {
            // Each handler is wrapped by OnUiThread before subscribing, so none of them runs
            // directly on the receiver's thread once the window exists.
            cam = new Receiver(ip, portadd,maxframes);
            cam.OnCaptureBegin += OnUiThread(this.cam_OnCaptureStart);
            cam.OnFrameReceived += OnUiThread(this.cam_OnPicRcvd);
            cam.OnFrameError += OnUiThread(this.cam_OnPicError);
            cam.OnCaptureEnd += OnUiThread(this.cam_OnCaptureEnd);

            // Picture is configured here but is not added to any parent control by this class.
            this.Picture.Location = new System.Drawing.Point(x, y);
            this.Picture.Name = "pictureBox1";
            this.Picture.Size = new System.Drawing.Size(Width, Height);
            this.Picture.TabIndex = 0;
            this.Picture.TabStop = false;
            this.Picture.SizeMode = PictureBoxSizeMode.StretchImage;
            this.Picture.BorderStyle = BorderStyle.Fixed3D;
            this.Picture.Click+=new EventHandler(picture_Click);
            this.Picture.BackColor = Color.Black;

            this.port=portadd;
            this.ip = ip;
            this.avicodec = avi_codec;
            this.avifps = avi_fps;
            this.aviwidth = avi_width;
            this.aviheight = avi_height;
        }

        /// <summary>
        /// Receiver raises its events on a thread-pool thread; the handlers touch the PictureBox and
        /// the form, so they run on the UI thread once the window exists, and one at a time before.
        /// </summary>
        private Receiver.EventHandler OnUiThread(Receiver.EventHandler handler)
        {
            return delegate(ReceiverEventArgs myMEA)
            {
                if (this.Picture.InvokeRequired) this.Picture.BeginInvoke(handler, myMEA);
                else lock (handling) handler(myMEA);
            };
        }

        /// <summary>
        /// Static, so before window handles exist the handlers of every cameraView instance run one
        /// at a time, not just those of a single view.
        /// </summary>
        private static readonly object handling = new object();

        /// <summary>
        /// Opens a file only if none is open and closes only if one is, so setting the same value
        /// twice does nothing more.
        /// </summary>
        public Boolean SaveAVI
        {
            set
            {
                this.saveAsAvi = value;
                if (this.saveAsAvi)
                {
                    if (!this.aviStreamOpen) this.OpenAviFile();
                }
                else
                {
                    if (this.aviStreamOpen)
                    {
                        this.CloseAviFile();
                    }
                }
            }
            get
            {
                return this.saveAsAvi;
            }
        }

        private void OpenAviFile()
        {
            try
            {
                this.aviStreamOpen = true;
                DateTime now = DateTime.Now;
                string outFile = System.Windows.Forms.Application.StartupPath + "\\"
                + now.Year + "_"
                + now.Month + "_"
                + now.Day + "_"
                + now.Hour + "_"
                + now.Minute + "_"
                + now.Second + "_"
                + now.Millisecond
                + "__" + this.port.ToString()
                + "_" + this.ip.Replace(".", "")
                + ".avi";
                this.aw = new AviWriter(outFile, this.avicodec, this.avifps, this.aviwidth, this.aviheight);
            }
            catch (Exception e1)
            {
                // Any failure while building the name or creating the writer is shown in a message
                // box instead of being thrown to the caller.
                MessageBox.Show(e1.Message + "\n" + e1.StackTrace);
            }
        }

        private void CloseAviFile()
        {
            this.aviStreamOpen = false;
            // Spins until the frame handler finishes its current WriteFrame call, so the writer is
            // not closed in the middle of a write.
            while (this._Writing) { }
            if (this.aw != null) this.aw.Close();
            this.aw = null;
        }

        /// <summary>
        /// windowClick is true only when the call comes from a click on the picture; receiver
        /// events pass false.
        /// </summary>
        protected virtual void OnValueChanged(Object sender, bool windowClick)
        {
            if (ValueChanged != null)
            {
                ValueChanged(sender, windowClick);
            }
        }

        private void picture_Click(Object sender, EventArgs e)
        {
            // Marks this view as primary; any clearing of isPrimary on other views is left to
            // ValueChanged subscribers.
            this.isPrimary = true;
            this.OnValueChanged(this, true);
        }

        private void cam_OnPicError(ReceiverEventArgs myMEA)
        {
            System.Console.WriteLine(myMEA.Status + " " + myMEA.Error + " " + this.port);
            this.lastStatus = myMEA.Status + " " + myMEA.Error + " " + this.port;
            this.OnValueChanged(this, false);
        }

        private void cam_OnCaptureEnd(ReceiverEventArgs myMEA)
        {
            this.lastStatus = myMEA.Status + " " + myMEA.Error + " " + this.port;
            this.OnValueChanged(this, false);
            // The AVI file is closed when capture ends, but the SaveAVI value itself stays
            // unchanged.
            if (this.aviStreamOpen)
            {
                this.CloseAviFile();
            }
        }

        private void cam_OnCaptureStart(ReceiverEventArgs myMEA)
        {
            this.lastStatus = myMEA.Status + " " + myMEA.Error + " " + this.port;
            this.OnValueChanged(this, false);

        }

        private void cam_OnPicRcvd(ReceiverEventArgs myMEA)
        {
            
            // A frame that arrives while the previous one is still being handled is dropped, not
            // queued.
            if (this.inrx) return;
            this.inrx = true;
            this.lastStatus = "";
            this.Picture.SuspendLayout();

            if (this.aviStreamOpen)
            {
                this._Writing = true;
                try
                {
                    this.aw.WriteFrame(myMEA.GetBitmapFromData());
                }
                catch (System.Exception ex)
                { 
                    // A write failure only sets the status; display of the frame continues.
                    this.lastStatus = ex.Message; 
                }
                this._Writing = false;
            }

            if (this.saveAsJpeg)
            {
                try
                {
                    DateTime now = DateTime.Now;
                    string outFile = System.Windows.Forms.Application.StartupPath + "\\"
                    + now.Year + "_"
                    + now.Month + "_"
                    + now.Day + "_"
                    + now.Hour + "_"
                    + now.Minute + "_"
                    + now.Second + "_"
                    + now.Millisecond
                    + "_" + myMEA.FrameCount + "_" + this.port.ToString()
                    + "_" + this.ip.Replace(".", "")
                    + ".jpg";
                    // A save failure is shown as the status and never interrupts display of the
                    // frame.
                    myMEA.Save(outFile);

                }
                catch (Exception ex)
                {
                    this.lastStatus = ex.Message;
                }
            }

            // Effects are applied only when at least one setting differs from its default;
            // otherwise the received picture is shown with just the IP overlay.
            if (this.Brightness != 0 || this.Contrast != 0 || this.Invert || this.GreyScale)
            {
                try
                {
                    Bitmap image = myMEA.Picture;
                    // Brightness, invert, greyscale and contrast are passed together, acting on
                    // the image object that is then drawn on and displayed.
                    Utility.ManipulateImage(image, Brightness, Invert, GreyScale, Contrast);
                    this.drawData(image);
                    Picture.Image = image;
                }
                catch (System.Exception e1)
                {
                    // On failure the previous image stays displayed and the error becomes the
                    // status.
                    this.lastStatus = e1.Message;
                }
            }
            else
            {
                this.drawData(myMEA.Picture);
                Picture.Image = myMEA.Picture;
            }
            this._lastRefresh = DateTime.Now;
            this.OnValueChanged(this, false);
            // Layout was suspended at the start of the handler, so the box is updated once per
            // frame.
            this.Picture.ResumeLayout(false);
            this.inrx = false;
        }

        /// <summary>
        /// Writes the camera IP in the top-left corner in 12-point Arial, in white at alpha 75 of
        /// 255, then disposes every GDI object it created.
        /// </summary>
        private void drawData(Bitmap image)
        {
            Graphics g = Graphics.FromImage(image);
            SolidBrush brush1 = new SolidBrush(Color.FromArgb(75, Color.White));
            Font f = new Font("Arial", 12);
            StringFormat strformat = new StringFormat(StringFormat.GenericTypographic);
            String s = this.ip;

            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.DrawString(s, f, brush1, 0, 0, strformat);
            strformat.Dispose(); f.Dispose(); brush1.Dispose(); g.Dispose();
        }

        /// <summary>
        /// Steps by 30 and clamps at 255: from 0 the values are 30, 60, … 240, then 240+30=270 is
        /// not below 255, so the result is 255.
        /// </summary>
        public int IncreaseBrightness()
        {
            if (this.Brightness + 30 < 255)
            {
                this.Brightness += 30;
            }
            else
            {
                this.Brightness = 255;
            }
            return this.Brightness;
        }

        /// <summary>
        /// Mirror of IncreaseBrightness: from -240, -270 is not above -255, so the value clamps to
        /// -255.
        /// </summary>
        public int DecreaseBrightness()
        {
            if (this.Brightness - 30 > -255)
            {
                this.Brightness -= 30;
            }
            else
            {
                this.Brightness = -255;
            }
            return this.Brightness;
        }

        /// <summary>
        /// Same step and clamp as brightness, applied to Contrast, giving a range from -255 to 255.
        /// </summary>
        public int IncreaseContrast()
        {
            if (this.Contrast + 30 < 255)
            {
                this.Contrast += 30;
            }
            else
            {
                this.Contrast = 255;
            }
            return this.Contrast;
        }

        public int DecreaseContrast()
        {
            if (this.Contrast - 30 > -255)
            {
                this.Contrast -= 30;
            }
            else
            {
                this.Contrast = -255;
            }
            return this.Contrast;
        }
    }
}
