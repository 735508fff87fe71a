using System;
using System.IO;
using System.Text;
using System.Net;

namespace PritaNix.Motion
{
	/// <summary>
	/// HTTP control client.
	/// </summary>
	/// 
	/// <remarks>The class sends control and configuration requests to a camera
	/// over HTTP.</remarks>
	/// 
	
	public class MotionHttp
	{

             // host
            public  string host="";
            // port
            public int port=0;
           
            public string camera="";

            /// <summary>
            /// Timeout in milliseconds, passed unchanged to WebRequest.Timeout on every request.
            /// </summary>
            private int timeOut = 0;

            private string username = "";
            private string password = "";


		/// <summary>
		/// Creates the HTTP control client.
		/// </summary>
		/// 
		/// <param name="theHost">the host</param>
		/// <param name="thePort">the port</param>
		/// <param name="theTimeout">the request timeout</param>
		/// <param name="theCamera">the Camera</param>
		/// <param name="theUsername">the user name</param>
		/// <param name="thePassword">the password</param>
		public MotionHttp(string theHost, int thePort, int theTimeout,string theCamera, string theUsername, string thePassword)
		{
                    host = theHost;
                    port = thePort;
                    timeOut = theTimeout;
                    camera = theCamera;
                    username = theUsername;
                    password = thePassword;
		}
              
         /// <summary>
         /// Only fires the request; the reply is ignored, and failures surface only through
         /// OnRequestError.
         /// </summary>
         public void SaveConfig()
         {
             string url = "http://" +host +":"+port +"/" +camera +"/config/writeyes";
             getHttpData(url);
         }
         public void TakeSnapShot()
         {
             string url = "http://" + host + ":" + port + "/" + camera + "/action/snapshot";
             getHttpData(url);
         }
          public void RestartCamera()
         {
             string url = "http://" + host + ":" + port + "/" + camera + "/action/restart";
             getHttpData(url);
         }
          public void MakeMovie()
         {
             string url = "http://" + host + ":" + port + "/" + camera + "/action/makemovie";
             getHttpData(url);
         }            
         // get the TCP Device count
         public int GetDeviceCount()
         {
             int count = 0;
             int trynum = 1;
             int saveOrgTOvalue = this.timeOut;
             // Raise the timeout to at least 10000 ms for this call. A longer configured timeout
             // is kept.
             this.timeOut = 10000;
             if (saveOrgTOvalue > this.timeOut) this.timeOut = saveOrgTOvalue;

             string url = "http://" + host + ":" + port + "/";
             string thevalue = getHttpData(url);
             // check for the existance of Thread 1..n
             string match = "Thread ";
             // Stops at the first gap, so threads after a missing number are not counted.
             while (true)
             {
                 if (thevalue.IndexOf(match + trynum) > -1) count++;
                else break;
                 trynum++;
             }
             // reset timeout
             this.timeOut = saveOrgTOvalue;

             
             return count;
         }
		/// <summary>
		/// Change a camera setting,    		
		/// </summary>
		/// 
		/// <remarks>Change a configuration setting for a camera.</remarks>
		///
		/// <returns>true if  setting change was successfal, otherwise false</returns>
		///
		/// <param name="theValue">new value of setting </param>
		/// <param name="theSetting">camera setting</param>
		/// 
        public bool changeSettings(string theValue, string theSetting)
        {
                string url = "http://" + host + ":" + port + "/" + camera + "/config/set?" + theSetting + "=" + Uri.EscapeDataString(theValue);
                string httpResult = getHttpData(url);
                bool result = false;
                // Success means only that the reply contains "Done"; a failed request returns ""
                // and so gives false.
                if (httpResult.IndexOf("Done") != -1) result = true;
                return result;
        }

	
       /// <summary>
		/// Get a camera setting,    		
		/// </summary>
		/// 
		/// <remarks>Read a configuration setting of a camera.</remarks>
		///
		///
		/// <param name="theSetting">camera setting</param>
		/// 
		public string getSetting(string theSetting)
		{
            
                // Returns "" when the request fails or the setting name is not found in the reply.
                string url = "http://" + host + ":" + port + "/" + camera + "/config/get?query=" + theSetting;
                string httpResult = getHttpData(url);
                httpResult = extractSetting(httpResult, theSetting);
                return httpResult;
	    }

               // get the http data
                public string getHttpData(string url)
                {
                    string info = "";
                    string content = "";

                    try
                    {

                    if (this.OnRequestSend != null) this.OnRequestSend(url);

                    WebRequest webRequest = WebRequest.Create(url);
                     webRequest.Timeout = timeOut;

                     // The Basic authorization header is added only when both user name and
                     // password are non-empty.
                     if (username.Length > 0 && password.Length>0)
                     {
                         string authInfo = string.Format("{0}:{1}", username, password);
                         byte[] toEncodeAsBytes = System.Text.Encoding.ASCII.GetBytes(authInfo);
                         string tmpstr = Convert.ToBase64String(toEncodeAsBytes); 
                         webRequest.Headers.Add("Authorization", "Basic " + tmpstr);  
                     }
                     

                     WebResponse serverHttpResponse = webRequest.GetResponse();

                    //get serverhttpresponse's contentstream(ex:getstream)
                    StreamReader stream = new StreamReader(serverHttpResponse.GetResponseStream());

                    // until the serverHttpResponse stream did not read null, do below code loop

                    while ((content = stream.ReadLine()) != null)
                    {
                        // ReadLine strips line breaks, so the lines are joined into one string
                        // with no separators.
                        info += content;
                    }
                    stream.Close();
                    serverHttpResponse.Close();
                    if (this.OnRequestRespond != null) this.OnRequestRespond(info);
                    }
                    catch (Exception e)
                    {
                        WebException failed = e as WebException;
                        if (failed != null && failed.Response != null) failed.Response.Close();
                        if (this.OnRequestError != null) this.OnRequestError(e.Message);
                    }

                    return info;
                }

               // extarct the setting from http transfer string input
                private string extractSetting(string str, string theSetting)
                {
                        // find the value in the body
                string info = "";
                // Uses the first occurrence of the name, skips it plus three more characters, and
                // takes the text up to the next '<'. For "width = 640<" this gives "640". If no
                // '<' follows, the result is "".
                int tmpidx = str.IndexOf(theSetting);
                if (tmpidx > -1)
                {
                    str = str.Substring(tmpidx + theSetting.Length + 3);
                    tmpidx = str.IndexOf("<");
                    if (tmpidx > -1) info = str.Substring(0, tmpidx);

                }
                return info;
                }


                public delegate void HttpHandler(string info);

                public event HttpHandler OnRequestSend;
                public event HttpHandler OnRequestRespond;
                public event HttpHandler OnRequestError;

    }




}
