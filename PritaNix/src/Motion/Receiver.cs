/*
 * Receives a stream of images from a TCP host and port and cuts it into frames. Connect opens the
 * socket, raises OnCaptureBegin and calls WaitForData, which keeps one asynchronous receive
 * pending. Each completion lands in OnDataReceived, which appends the bytes to tempBuffer, cuts
 * out at most one frame at the boundary, decodes it, raises OnFrameReceived or OnFrameError, and
 * then either re-arms the receive or ends the session. DoClose shuts the socket and raises
 * OnCaptureEnd, whether the end came from Close, the frame limit, a zero-byte read or an
 * exception.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PritaNix.Motion
{
    public class Receiver
    {

        /// <summary>
        /// A frame is every byte in the buffer before the first occurrence of this marker; the part
        /// header that follows it ends at a blank line ("\n\n").
        /// </summary>
        private const string BOUNDARY = "\n--BoundaryString\n";
        /// <summary>
        /// The blank line that ends the header is looked for only within this many characters from
        /// the start of the boundary.
        /// </summary>
        private const int MAX_BOUNDARY_LENGTH = 80;
        /// <summary>
        /// Size of tempBuffer, the cap on unparsed bytes; a frame that grows past it is dropped by
        /// the overflow reset in OnDataReceived.
        /// </summary>
        private const int MAX_BUFFER_SIZE = 320000;
        private const int READ_BUFFER_SIZE = 1024;

        private Bitmap tempbmp = null;
        private MemoryStream stream = null;


        private string _ipAddress = "";
        private int _ipPort = 0;

        private int frameCount = 0;
        private long errorCount = 0;
        private long _maxGoodFrames = 0;

        private DateTime _connectionOpened;

        /// <summary>
        /// The bytes before the first boundary are counted as a frame but are never decoded or
        /// reported to handlers.
        /// </summary>
        private bool _isFirstFrame = true;
        private ulong _bytesRX = 0;

        private Socket socketListener;
        private byte[] rxDataBuffer = new byte[READ_BUFFER_SIZE];
        /// <summary>
        /// Unparsed bytes collect here from index 0 up to bufferOffset, across as many receives as
        /// one frame needs.
        /// </summary>
        private byte[] tempBuffer = new byte[MAX_BUFFER_SIZE];
        private int bufferOffset = 0;
        private bool _isClosing = false;
        private bool _connected = false;

        private DateTime _lastFrame = DateTime.Now;


        public Receiver(String ipaddress, int portaddress)
        {
            _ipAddress = ipaddress;
            _ipPort = portaddress;

        }

        public Receiver(String ipaddress, int portaddress,int maxFrames)
        {
            _ipAddress = ipaddress;
            _ipPort = portaddress;
            _maxGoodFrames = maxFrames;

        }

        /// <summary>
        /// Blocks until the socket connects. FrameCount and the first-frame skip are reset here,
        /// but errorCount carries over from earlier sessions.
        /// </summary>
        public void Connect()
        {
            this._connectionOpened = DateTime.Now;
            this._isFirstFrame = true;
            this.frameCount = 0;
            this._connected = true;
            try
            {
                // Create and connect the socket...
                socketListener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPAddress hostAddress = IPAddress.Parse(_ipAddress);
                IPEndPoint serverAddress = new IPEndPoint(hostAddress, _ipPort);
               socketListener.Connect(serverAddress);
                _isClosing = false;
                // On a first connect tempbmp is still null; on a reconnect it is the last bitmap
                // of the previous session.
                if (OnCaptureBegin != null) OnCaptureBegin(new ReceiverEventArgs(1, tempbmp, "Starting on " + _ipAddress + ":" + _ipPort, "Connect",_ipPort));
                WaitForData();

            }
            catch (Exception se)
            {

                // A bad address string or a refused connection ends up here, so handlers see it
                // only through OnCaptureEnd.
                this.DoClose(se.Message + " " + se.Source + " Connect");
            }

        }

        public void Close()
        {
            this.DoClose("");
        }
        /// <summary>
        /// Errors from Shutdown or Close are ignored, so _connected is always cleared and
        /// OnCaptureEnd is always raised, even when the socket is already closed.
        /// </summary>
        private void DoClose(string Info)
        {

            try
            {
                _isClosing = true;
                socketListener.Shutdown(SocketShutdown.Both);
                socketListener.Close();
            }
            catch (Exception)
            {
            }
            this._connected = false;
            if (OnCaptureEnd != null) OnCaptureEnd(new ReceiverEventArgs(1, this.tempbmp, "Closed", Info,this._ipPort));


        }
        /// <summary>
        /// The callback is created once and reused. OnDataReceived calls back here after each
        /// chunk, so only one receive is pending at a time.
        /// </summary>
        private void WaitForData()
        {

            this._connected = true;
            // Set up the callback to be notified when data is received...
            if (pfnCallBack == null)
                pfnCallBack = new AsyncCallback(this.OnDataReceived);


            try
            {
                m_asynResult = socketListener.BeginReceive(rxDataBuffer, 0, rxDataBuffer.Length,
                                                         SocketFlags.None, pfnCallBack, null);

            }
            catch (Exception se)
            {
                DoClose(se.Message + " " + se.Source + " WaitForData");
            }


        }
        /// <summary>
        /// Runs on the thread that completes the receive, so every frame and error event is raised
        /// from that thread and not the caller's.
        /// </summary>
        public void OnDataReceived(IAsyncResult asyn)
        {

            this._connected = true;
            try
            {
                int bytesRX = socketListener.EndReceive(asyn);
                _bytesRX += (ulong)bytesRX;
                // Past 320000 - 1024 = 318976 bytes the partial data is discarded, so the next
                // copy of at most 1024 bytes cannot run past the buffer; for example, offset
                // 319000 resets to 0.
                if (bufferOffset > (MAX_BUFFER_SIZE - READ_BUFFER_SIZE))
                {
                    System.Console.WriteLine("Buffer OverFlow resetting");
                    bufferOffset = 0;
                }

                for (int i = 0; i < bytesRX; i++)
                {
                    tempBuffer[bufferOffset++] = rxDataBuffer[i];
                }
                // ASCII decoding yields one character per byte, so string indexes below match byte
                // indexes in tempBuffer.
                String dataString = Encoding.ASCII.GetString(tempBuffer, 0, bufferOffset);


                int beginboundary= dataString.IndexOf(BOUNDARY);
                int endboundary = -1;
                if (beginboundary > -1)
                {
                    // The search window is clipped to the bytes actually held: with a boundary at
                    // 500 and bufferOffset 550, only 50 characters are searched.
                    int endIndex = MAX_BOUNDARY_LENGTH;
                    if ((beginboundary + MAX_BOUNDARY_LENGTH) > (bufferOffset))
                        endIndex = (bufferOffset) - beginboundary;
                    endboundary = dataString.IndexOf("\n\n", beginboundary, endIndex);
                }

                // If the boundary or its blank line has not arrived yet, nothing is cut and the
                // bytes wait for the next receive. Only one frame is cut per call, even when the
                // buffer already holds a later boundary.
                if (endboundary > -1)
                {
                    frameCount++;
                    _lastFrame = DateTime.Now;
                    // The frame is bytes 0 to beginboundary - 1; a boundary at 500 gives a
                    // 500-byte frame.
                    byte[] frameBuffer = new byte[beginboundary];
                    for (int i = 0; i < beginboundary; i++) frameBuffer[i] = tempBuffer[i];

                    int orgBufferOffset = bufferOffset;
                    bufferOffset = 0;
                    // Bytes after the blank line move to the front: with endboundary 560 and
                    // offset 700, bytes 562 to 699 become 0 to 137 and bufferOffset becomes 138.
                    for (int i = (endboundary + 2); i < orgBufferOffset; i++)
                    {
                        tempBuffer[bufferOffset++] = tempBuffer[i];
                    }

                    if (!_isFirstFrame)
                    {
                        bool errsent = false;
                        try
                        {
                            stream = new System.IO.MemoryStream(frameBuffer, 0, frameBuffer.Length, true);
                            // A Bitmap needs its stream while it lives, so a copy outlives the stream.
                            using (Bitmap decoded = new Bitmap(stream)) tempbmp = new Bitmap(decoded);
                            stream.Close();
                        }
                        catch (Exception er)
                        {
                            // we can't load the image
                            errsent = true;
                            // A frame that fails to decode raises OnFrameError with the previous
                            // good bitmap and the running error count, and raises no
                            // OnFrameReceived.
                            errorCount++;
                            if (OnFrameError != null)
                            {
                                OnFrameError(new ReceiverEventArgs(1, tempbmp, er.Message, "Invalid Bitmap",_ipPort) { ErrorCount = errorCount });
                            }
                        }


                        if (!errsent && this.OnFrameReceived != null)
                        {
                            // send the event
                            ReceiverEventArgs myMEA = new ReceiverEventArgs(0, tempbmp, "", "",_ipPort,frameBuffer);
                            myMEA.framesize = frameBuffer.Length;
                            myMEA.firstframe = _isFirstFrame;
                            myMEA.FrameCount = frameCount;
                            myMEA.ErrorCount = errorCount;
                            myMEA.TotalBytes = _bytesRX ;
                            TimeSpan ts = DateTime.Now - _connectionOpened;
                            // Whole seconds since Connect, so the rate is integer and coarse: 45
                            // frames after 10.8 s gives 45 / 10 = 4. Under one second Fps stays 0.
                            // The count includes the skipped first frame.
                            int seconds = (int)ts.TotalSeconds;
                            if (seconds > 0) myMEA.Fps = frameCount / seconds;

                            OnFrameReceived(myMEA);
                        }

                    }
                    _isFirstFrame = false;


                }
                // A limit of 0 means unlimited. Skipped and undecodable frames also count toward
                // the limit. No bytes means the connection has been closed.
                if (bytesRX == 0) DoClose("Connection closed");
                else if (_maxGoodFrames > 0 && frameCount > _maxGoodFrames)
                    Close();
               else WaitForData();

            }
            catch (Exception se)
            {
                // Any exception in the callback, including one from EndReceive, ends the session
                // through DoClose with its message.
                DoClose(se.Message + " " + se.Source + " Exit OnDataRx");

            }

        }

        /// <summary>
        /// Setting the limit also restarts the frame count, so the limit is counted from that
        /// moment.
        /// </summary>
        public long MaxGoodFrames
        {
            set
            {
                frameCount = 0;
                _maxGoodFrames = value;
            }
            get { return this._maxGoodFrames; }
        }


        /// <summary>
        /// True from the start of Connect until DoClose, and set again on each receive.
        /// </summary>
        public bool IsConnected
        {
            get { return _connected; }
        }
        public long FrameCount
        {
            get { return frameCount; }
        }
        public long ErrorCount
        {
            get { return errorCount; }
        }
        public DateTime LastFrame
        {
            get { return _lastFrame; }
        }
        public delegate void EventHandler(ReceiverEventArgs myMEA);

        public event EventHandler OnFrameReceived;
        public event EventHandler OnFrameError;
        public event EventHandler OnCaptureEnd;
        public event EventHandler OnCaptureBegin;
        public System.AsyncCallback pfnCallBack;
        private System.IAsyncResult m_asynResult;
    }
    /// <summary>
    /// Receiver uses EventType 0 for a delivered frame and 1 for begin, end and frame-error events.
    /// </summary>
    public class ReceiverEventArgs : EventArgs
    {
        Bitmap pic;
        private int port = 0;
        private ulong _bytesrx = 0 ;
        string message = "";
        long ecount = 0;
        int fcount = 0;
        public long framesize = 0;
        bool fframe = false;
        string einfo = "";
        int etype = 0;
        int _fps = 0;
        byte[] img = null;
        /// <summary>
        /// With this constructor Image stays null, so GetBitmapFromData and Save need the
        /// constructor that takes the frame bytes.
        /// </summary>
        public ReceiverEventArgs(int eventtype, Bitmap pic, string message, string errorinfo,int theport)
        {
            this.pic = pic;
            this.message = message;
            this.einfo = errorinfo;
            this.etype = eventtype;
            this.port = theport;
        }
        public ReceiverEventArgs(int eventtype, Bitmap pic, string message, string errorinfo,int theport, byte[] image)
        {
            this.pic = pic;
            this.message = message;
            this.einfo = errorinfo;
            this.etype = eventtype;
            this.port = theport;
            img = image;
        }
        public byte[] Image
        {
            get { return img; }
        }
        public System.Drawing.Bitmap Picture
        {
            get { return pic; }
        }

        public string Status
        {
            get { return message; }
        }
        public long ErrorCount
        {
            get { return ecount; }
            set { ecount = value; }
        }


        public bool firstframe
        {
            get { return fframe; }
            set { fframe = value; }

        }

        
        public int FrameCount
        {
            get { return fcount; }
            set { fcount = value; }
        }

        public int Fps
        {
            get { return _fps; }
            set { _fps = value; }
        }
        
        public ulong TotalBytes
        {
            get { return this._bytesrx; }
            set { this._bytesrx = value; }
        }

        public string Error
        {
            get { return einfo; }
            set { einfo = value; }
        }
        public int EventType
        {
            get { return etype; }
        }

        public int Port
        {
            get { return port; }
        }

        // create a bitmap from the internal image
        public Bitmap GetBitmapFromData()
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream(img, 0, img.Length, true);
            Bitmap tempbmp;
            // Decodes the raw bytes again on each call and returns a new Bitmap that the caller
            // owns.
            using (Bitmap decoded = new System.Drawing.Bitmap(stream)) tempbmp = new Bitmap(decoded);
            stream.Close();
            return tempbmp;
        }


        public void Save(string fileName)
        {

            System.IO.MemoryStream from = new System.IO.MemoryStream(img, 0, img.Length, true);
            // File.OpenWrite opens an existing file without truncating it, and the seek to End
            // below makes each call append the frame to whatever the file already holds.
            System.IO.FileStream to = System.IO.File.OpenWrite(fileName);
            from.Seek(0, System.IO.SeekOrigin.Begin);
            to.Seek(0, System.IO.SeekOrigin.End);
            int bufferData;
            // Copies one byte at a time until ReadByte returns -1 at the end of the frame bytes.
            while ((bufferData = from.ReadByte()) > -1)
            {
                to.WriteByte((byte)bufferData);
            }
            to.Flush();
            to.Close();
            from.Close();
        }




    }




}
