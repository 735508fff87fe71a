/*
 * Holds one motion event as six values fixed at construction and exposed through read-only
 * properties; GroupEnumerator builds one per event from XML, passing int.MinValue for any camera,
 * frame or type that fails to parse.
 */
using System;

namespace PritaNix.Motion
{
	public class MotionEvent
	{
		private readonly int camera;
		private readonly string filename;
		private readonly int frame;
		private readonly int type;
		private readonly string textleft;
		private readonly string timestamp;

		public MotionEvent(int thecamera, string thefile, int theframe, int thetype, string thetextleft, string thetimestamp)
		{
			camera = thecamera;
			filename = thefile;
			frame = theframe;
			type = thetype;
			textleft = thetextleft;
			timestamp = thetimestamp;
		}

		public int Camera
		{
			get
			{
				return camera;
			}
		}

		public string Filename
		{
			get
			{
				return filename;
			}
		}

		public int Frame
		{
			get
			{
				return frame;
			}
		}

		public int Type
		{
			get
			{
				return type;
			}
		}

		public string TextLeft
		{
			get
			{
				return textleft;
			}
		}

		public string TimeStamp
		{
			get
			{
				return timestamp;
			}
		}

		public override string ToString()
		{
			// Shows only the text and timestamp, joined by a comma and space; a null part prints
			// as empty.
			return String.Format("{0}, {1}",textleft, timestamp);
		}
	}
}
