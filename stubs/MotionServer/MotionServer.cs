// Stand-in for the motion-detection camera server that PritaNix.Motion and the viewer drive: its
// HTTP control port and each camera's MJPEG stream, written from their callers. The camera devices
// are not rebuilt: each camera streams frames that it draws itself.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MotionServer
{
	public class Server
	{
		private const string Boundary = "\n--BoundaryString\n";
		private static readonly object drawing = new object();
		private static readonly Color[] Colours = { Color.SteelBlue, Color.OliveDrab, Color.Firebrick, Color.DarkOrange, Color.MediumPurple, Color.Teal };

		private readonly int controlPort;
		private readonly string user;
		private readonly string password;
		private readonly List<Dictionary<string, string>> cameras = new List<Dictionary<string, string>>();
		private readonly int[] frames;
		private HttpListener control;

		/// <summary>
		/// Camera n (from 1) streams on controlPort + n. With a user, every request must carry
		/// that user and password as Basic authentication.
		/// </summary>
		public Server(int controlPort, int cameraCount, string user, string password)
		{
			this.controlPort = controlPort;
			this.user = user;
			this.password = password;
			frames = new int[cameraCount];
			for (int n = 1; n <= cameraCount; n++)
			{
				Dictionary<string, string> settings = new Dictionary<string, string>();
				settings["webcam_port"] = (controlPort + n).ToString();
				settings["width"] = "320";
				settings["height"] = "240";
				settings["webcam_maxrate"] = "5";
				cameras.Add(settings);
			}
		}

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			int count = args.Length > 1 ? int.Parse(args[1]) : 2;
			Server server = new Server(port, count, args.Length > 2 ? args[2] : null, args.Length > 3 ? args[3] : "");
			server.Start();
			Console.WriteLine("Camera server stand-in: control port " + port + ", " + count + " cameras on ports " + (port + 1) + " to " + (port + count));
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			control = new HttpListener();
			control.Prefixes.Add("http://127.0.0.1:" + controlPort + "/");
			control.Prefixes.Add("http://localhost:" + controlPort + "/");
			control.Start();
			Run(ServeControl);
			for (int i = 0; i < cameras.Count; i++)
			{
				int n = i + 1;
				TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(cameras[i]["webcam_port"]));
				listener.Start();
				Run(delegate { AcceptViewers(n, listener); });
			}
		}

		private static void Run(ThreadStart work)
		{
			Thread thread = new Thread(work);
			thread.IsBackground = true;
			thread.Start();
		}

		private void ServeControl()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = control.GetContext();
				}
				catch (Exception)
				{
					return; // the listener is closed
				}
				string reply;
				if (user != null && context.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password)))
				{
					context.Response.StatusCode = 401;
					context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Motion Security Access\"");
					reply = "Unauthorized";
				}
				else
				{
					reply = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString);
					if (reply == null)
					{
						context.Response.StatusCode = 404;
						reply = "Not found";
					}
				}
				byte[] body = Encoding.ASCII.GetBytes("<html><body>\n" + reply + "\n</body></html>\n");
				try
				{
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// The reply to one control request, or null when nothing answers to that path.
		/// </summary>
		private string Answer(string path, NameValueCollection query)
		{
			string[] parts = path.Trim('/').Split('/');
			if (parts[0].Length == 0)
			{
				StringBuilder list = new StringBuilder("Camera server stand-in<br>\n");
				for (int n = 1; n <= cameras.Count; n++) list.Append("<a href=/" + n + "/>Thread " + n + "</a><br>\n");
				return list.ToString();
			}
			int camera;
			if (parts.Length != 3 || !int.TryParse(parts[0], out camera) || camera < 1 || camera > cameras.Count) return null;
			Dictionary<string, string> settings = cameras[camera - 1];
			lock (settings)
			{
				switch (parts[1] + "/" + parts[2])
				{
					case "config/get":
						string name = query["query"] ?? "";
						return settings.ContainsKey(name) ? name + " = " + settings[name] + "\n<br>" : "Unknown option<br>";
					case "config/set":
						StringBuilder done = new StringBuilder();
						foreach (string key in query.AllKeys)
						{
							settings[key] = query[key];
							done.Append(key + " = " + query[key] + "\n<br>");
						}
						return done + "Done";
					case "config/writeyes":
						string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "thread" + camera + ".conf");
						using (StreamWriter writer = new StreamWriter(file))
						{
							foreach (KeyValuePair<string, string> setting in settings) writer.WriteLine(setting.Key + " " + setting.Value);
						}
						Console.WriteLine("Camera " + camera + ": settings written to " + file);
						return "Camera " + camera + " write<br>\nDone";
					case "action/snapshot":
					case "action/restart":
					case "action/makemovie":
						Console.WriteLine("Camera " + camera + ": " + parts[2]);
						return "Camera " + camera + " " + parts[2] + "<br>\nDone";
				}
			}
			return null;
		}

		private void AcceptViewers(int camera, TcpListener listener)
		{
			while (true)
			{
				TcpClient viewer;
				try
				{
					viewer = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return; // the listener is closed
				}
				Run(delegate { Stream(camera, viewer); });
			}
		}

		/// <summary>
		/// Sends an HTTP header, then frames at webcam_maxrate per second until the viewer goes:
		/// each a boundary, a header that ends with an empty line, and a JPEG of width x height.
		/// </summary>
		private void Stream(int camera, TcpClient viewer)
		{
			Dictionary<string, string> settings = cameras[camera - 1];
			try
			{
				using (viewer)
				{
					NetworkStream net = viewer.GetStream();
					Send(net, Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\nServer: camera server stand-in\nContent-type: multipart/x-mixed-replace;boundary=BoundaryString\n"));
					while (true)
					{
						int width, height, rate;
						lock (settings)
						{
							width = int.Parse(settings["width"]);
							height = int.Parse(settings["height"]);
							if (!int.TryParse(settings["webcam_maxrate"], out rate) || rate < 1) rate = 1;
						}
						byte[] jpeg = Draw(camera, Interlocked.Increment(ref frames[camera - 1]), width, height);
						Send(net, Encoding.ASCII.GetBytes(Boundary + "Content-type: image/jpeg\nContent-Length: " + jpeg.Length + "\n\n"));
						Send(net, jpeg);
						Thread.Sleep(1000 / rate);
					}
				}
			}
			catch (Exception)
			{
				// the viewer has gone
			}
		}

		private static void Send(NetworkStream net, byte[] data)
		{
			net.Write(data, 0, data.Length);
		}

		/// <summary>
		/// A frame in the camera's colour, with its number, the count of frames it has sent to all
		/// its viewers, and a bar that moves.
		/// </summary>
		private static byte[] Draw(int camera, int frame, int width, int height)
		{
			// libgdiplus draws text on one thread at a time only.
			lock (drawing)
			using (Bitmap image = new Bitmap(width, height))
			using (Graphics g = Graphics.FromImage(image))
			using (Font font = new Font(FontFamily.GenericSansSerif, 14))
			using (MemoryStream jpeg = new MemoryStream())
			{
				g.Clear(Colours[(camera - 1) % Colours.Length]);
				g.FillRectangle(Brushes.White, (frame * 8) % width, height - 20, 20, 20);
				g.DrawString("Camera " + camera + "  frame " + frame, font, Brushes.White, 10, height / 2);
				image.Save(jpeg, ImageFormat.Jpeg);
				return jpeg.ToArray();
			}
		}
	}
}
