/*
 * Exercises MotionHttp against StandIn's servers: counting cameras, setting and reading options,
 * actions with their request events, and Basic authentication on the secured server.
 */
using System.Collections.Generic;
using PritaNix.Motion;
using Xunit;

namespace Tests
{
	public class MotionHttpTests
	{
		[Fact]
		public void CountsCamerasAndChangesASetting()
		{
			MotionHttp http = StandIn.Http(StandIn.ControlPort, "2", "", "");
			// The ControlPort server runs two cameras.
			Assert.Equal(2, http.GetDeviceCount());
			Assert.True(http.changeSettings("31", "webcam_quality"));
			Assert.Equal("31", http.getSetting("webcam_quality"));
			// Ampersand, hash and percent survive the trip through the server's query string, so
			// the value must be escaped on the way out.
			Assert.True(http.changeSettings("Front & back #1 100%", "text_right"));
			Assert.Equal("Front & back #1 100%", http.getSetting("text_right"));
			Assert.Equal("", http.getSetting("no_such_option"));
		}

		[Fact]
		public void ActionsReachTheirCameraAndRaiseRequestEvents()
		{
			MotionHttp http = StandIn.Http(StandIn.ControlPort, "1", "", "");
			List<string> sent = new List<string>();
			List<string> replies = new List<string>();
			http.OnRequestSend += delegate(string url) { sent.Add(url); };
			http.OnRequestRespond += delegate(string info) { replies.Add(info); };
			http.TakeSnapShot();
			http.RestartCamera();
			http.MakeMovie();
			Assert.Equal(new[] { "/1/action/snapshot", "/1/action/restart", "/1/action/makemovie" },
				sent.ConvertAll(url => url.Substring(url.IndexOf("/1/"))));
			Assert.Equal(3, replies.Count);
			Assert.All(replies, reply => Assert.Contains("Done", reply));
		}

		[Fact]
		public void BasicAuthenticationIsSentAndAWrongPasswordIsAnError()
		{
			// An empty camera still reaches the camera list, and that list needs the right
			// credentials.
			Assert.Equal(2, StandIn.Http(StandIn.SecuredPort, "", "viewer", "secret").GetDeviceCount());

			MotionHttp wrong = StandIn.Http(StandIn.SecuredPort, "1", "viewer", "wrong");
			string error = null;
			wrong.OnRequestError += delegate(string message) { error = message; };
			Assert.False(wrong.changeSettings("640", "width"));
			Assert.Contains("401", error);
			// The refused change left the width at the server's initial 320.
			Assert.Equal("320", StandIn.Http(StandIn.SecuredPort, "1", "viewer", "secret").getSetting("width"));
		}
	}
}
