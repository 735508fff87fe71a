using System.Xml;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace PritaNix.Motion
{
	/// <summary>
	/// Each enumeration parses the XML again from the start, so the string can be enumerated many
	/// times.
	/// </summary>
	public class XmlEvents : System.Collections.IEnumerable
	{
		private string Xml;

		public XmlEvents(string xml)
		{
			Xml = xml;
		}

		public IEnumerator GetEnumerator()
		{
			return new GroupEnumerator(Xml);
		}
	}

	public class GroupEnumerator: IEnumerator
	{
		XmlTextReader reader = null;
		StringReader  sr = null;
		string xml="";
		int fieldDepth = -1;

		/// <summary>
		/// Nothing is opened until the first MoveNext, which calls Reset.
		/// </summary>
		public GroupEnumerator(string Xml) 
		{ 
			xml = Xml; 
		}

		public void Reset()
		{
			if(reader != null)
			{
				reader.Close();
				sr.Close();
			}

			sr = new StringReader(xml); 
			reader = new XmlTextReader(sr);
			// A null resolver stops the reader from fetching external DTDs or entities named in
			// the XML.
			reader.XmlResolver = null;
		}

		public bool MoveNext()
		{
			if(reader == null)
				Reset();
				
			// Stops on the camera value; Current then reads the other five fields.
			if(FindNextTextElement())
				return true;
			else
			{
				reader.Close();
				sr.Close();
				return false;
			}
		}

		/// <summary>
		/// Each get reads five more values, so it must be read exactly once per MoveNext. A
		/// second read, or none, shifts the fields of every later event.
		/// </summary>
		public object Current
		{
			get
			{
				// Get the value for camera
				int camera;
				try
				{
					camera = int.Parse(reader.Value);		
				}
				catch
				{
					// int.MinValue marks an unparsable number; the same applies to frame and
					// eventtype.
					camera = int.MinValue;
				}

				// Find Filename
				FindNextTextElement();
				string filename = reader.Value;

				// Find Frame
				FindNextTextElement();
				int frame;
				try
				{
					frame = int.Parse(reader.Value);		
				}
				catch
				{
					frame = int.MinValue;
				}
                
				//Find Eventtype
				FindNextTextElement();
				int eventtype;
				try
				{
					eventtype = int.Parse(reader.Value);
				}
				catch 
				{
					eventtype= int.MinValue; 
				}
                
				//Find Textleft
				FindNextTextElement();
				string textleft = reader.Value;
                            	                
				//Find Timestamp
				FindNextTextElement();
				string timestamp = reader.Value;


				return new MotionEvent(camera, filename, frame, eventtype, textleft, timestamp);
			}
		}
		
		/// <summary>
		/// Skips elements, whitespace and other nodes. Once a value has been found, an element at
		/// the depth of the fields with no text, <a/> or <a></a>, stops it as an empty value.
		/// </summary>
		private bool FindNextTextElement()
		{
			bool ret = reader.Read();

			while(ret && reader.NodeType != XmlNodeType.Text)
			{
				bool field = reader.NodeType == XmlNodeType.Element && reader.Depth == fieldDepth;
				if (field && reader.IsEmptyElement) return true;
				ret = reader.Read();
				if (field && reader.NodeType == XmlNodeType.EndElement) return ret;
			}
			if (ret) fieldDepth = reader.Depth - 1;

			return ret;
		}
	}
}
