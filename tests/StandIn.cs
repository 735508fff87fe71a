using System.Threading;
using PritaNix.Motion;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The stand-in camera server, run once in this process: two cameras, streaming on 18081 and
	/// 18082; and a second one that asks for a user and password.
	/// </summary>
	static class StandIn
	{
		public const int ControlPort = 18080;	// as App.config says
		public const int SecuredPort = 18090;
		public const int Wait = 20000;			// the longest any test waits for the server, in ms

		static readonly MotionServer.Server cameras = Start(ControlPort, null);
		static readonly MotionServer.Server secured = Start(SecuredPort, "viewer");

		static MotionServer.Server Start(int port, string user)
		{
			MotionServer.Server server = new MotionServer.Server(port, 2, user, "secret");
			server.Start();
			return server;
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
