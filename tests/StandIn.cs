using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PritaNix.Motion;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The stand-in camera server, run as its own process (libgdiplus draws text on one thread at a
	/// time only): two cameras, streaming on 18081 and 18082; one with a single camera, streaming on
	/// 18071; and one that asks for a user and password.
	/// </summary>
	static class StandIn
	{
		public static readonly int ControlPort = 18080;	// as App.config says
		public static readonly int SingleCameraPort = 18070;	// as App.config says, too
		public static readonly int SecuredPort = 18090;
		public const int Wait = 20000;					// the longest any test waits for the server, in ms

		static StandIn()
		{
			Start(ControlPort, 2, "");
			Start(SingleCameraPort, 1, "");
			Start(SecuredPort, 2, " viewer secret");
		}

		static void Start(int port, int cameras, string credentials)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MotionServer.exe") + " " + port + " " + cameras + credentials);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			Process server = Process.Start(start);
			server.StandardOutput.ReadLine();	// it says so once it listens
			EventHandler stop = delegate { if (!server.HasExited) server.Kill(); };
			AppDomain.CurrentDomain.DomainUnload += stop;
			AppDomain.CurrentDomain.ProcessExit += stop;
		}

		public static MotionHttp Http(int port, string camera, string user, string password)
		{
			return new MotionHttp("127.0.0.1", port, Wait, camera, user, password);
		}

		/// <summary>
		/// Connects the receiver and waits, bounded, until it closes.
		/// </summary>
		public static ReceiverEventArgs RunToEnd(Receiver receiver)
		{
			ReceiverEventArgs end = null;
			ManualResetEvent closed = new ManualResetEvent(false);
			receiver.OnCaptureEnd += delegate(ReceiverEventArgs e) { end = e; closed.Set(); };
			receiver.Connect();
			Assert.True(closed.WaitOne(Wait), "the receiver did not close");
			return end;
		}
	}
}
