/*
 * Runs Receiver against camera 1's MJPEG stream, a port with no listener, and a listener that
 * closes at once. Each test waits for the capture to end through StandIn.RunToEnd.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using PritaNix.Motion;
using Xunit;

namespace Tests
{
	public class ReceiverTests
	{
		[Fact]
		public void DeliversDecodableFramesAndClosesAfterMaxGoodFrames()
		{
			// Camera 1 streams on ControlPort + 1; the last argument ends the capture after three
			// good frames.
			Receiver receiver = new Receiver("127.0.0.1", StandIn.ControlPort + 1, 3);
			System.DateTime created = receiver.LastFrame;
			List<ReceiverEventArgs> frames = new List<ReceiverEventArgs>();
			receiver.OnFrameReceived += delegate(ReceiverEventArgs e) { frames.Add(e); };
			ReceiverEventArgs end = StandIn.RunToEnd(receiver);

			// The first chunk, before the first boundary, is skipped but counted.
			Assert.Equal(3, frames.Count);
			Assert.Equal(new[] { 2, 3, 4 }, frames.ConvertAll(e => e.FrameCount));
			// 320 x 240 is the server's default frame size.
			Assert.Equal(320, frames[2].Picture.Width);
			Assert.Equal(240, frames[2].GetBitmapFromData().Height);
			Assert.Equal(StandIn.ControlPort + 1, end.Port);
			Assert.Equal("", end.Error);
			Assert.False(receiver.IsConnected);
			// LastFrame differs from its value at construction.
			Assert.NotEqual(created, receiver.LastFrame);

			// Save appends each frame to the file.
			string file = Path.Combine(Path.GetTempPath(), "receiver-frames.jpg");
			File.Delete(file);
			frames[0].Save(file);
			frames[1].Save(file);
			Assert.Equal(frames[0].framesize + frames[1].framesize, new FileInfo(file).Length);
		}

		[Fact]
		public void ARefusedConnectionEndsTheCaptureWithItsError()
		{
			// Nothing listens on ControlPort + 9, so the connect fails.
			ReceiverEventArgs end = StandIn.RunToEnd(new Receiver("127.0.0.1", StandIn.ControlPort + 9));
			Assert.EndsWith("Connect", end.Error);
			Assert.Equal("Closed", end.Status);
		}

		[Fact]
		public void TheRemoteHostClosingTheConnectionEndsTheCapture()
		{
			// Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// Accepts one client and closes it at once, so the receiver sees the remote end close.
			listener.BeginAcceptTcpClient(delegate(System.IAsyncResult accepted) { listener.EndAcceptTcpClient(accepted).Close(); }, null);
			Receiver receiver = new Receiver("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
			Assert.Equal("Connection closed", StandIn.RunToEnd(receiver).Error);
			Assert.False(receiver.IsConnected);
			listener.Stop();
		}
	}
}
