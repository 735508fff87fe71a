using System.Collections;
using System.Xml;
using System.IO;


namespace PritaNix.Motion
{
        /// <summary>
        /// Each enumeration starts a fresh reader over the same XML string.
        /// </summary>
        public class XmlStats : IEnumerable
        {
                string Xml;

		    public XmlStats(string xml)
			 {
			 this.Xml = xml;
			 }

			 public IEnumerator GetEnumerator()
		    {
			   return new StatsEnumerator(this.Xml);
		    }
     }

        public class StatsEnumerator : IEnumerator
        {
            private XmlTextReader reader;
            private StringReader sr;
            private string xml = "";
            private int fieldDepth = -1;
            public StatsEnumerator(string Xml)
            {
                xml = Xml;
                
            }

            /// <summary>
            /// DTDs are ignored and no resolver is set, so no external resource is fetched while
            /// parsing.
            /// </summary>
            public void Reset()
            {

                if (reader != null)
                {
                    reader.Close();
                    sr.Close();
                }
                sr = new StringReader(xml);
                reader = new XmlTextReader(sr);
                reader.DtdProcessing = DtdProcessing.Ignore;
                reader.XmlResolver = null;
            }
            /// <summary>
            /// The reader is created on the first call. At the end of the XML both readers are
            /// closed.
            /// </summary>
            public bool MoveNext()
            {
                if (reader == null)
                    Reset();

                bool b = FindNextTextElement();
                if (b == false)
                {
                    reader.Close();
                    sr.Close();
                }
                return b;
            }
            /// <summary>
            /// Consumes three consecutive values in the order totals, interval, camera. Every
            /// read moves the reader forward, so each read of Current returns the next entry. A
            /// value that does not parse becomes int.MinValue.
            /// </summary>
            public object Current
            {
                    
                get 
                {
                    int ttotals;
                    try
                    {
                         ttotals = int.Parse(reader.Value);
                    }
                    catch
                    {
                        ttotals = int.MinValue ;
                    }
                    FindNextTextElement();

                    int tinterval;
                    try
                    {
                         tinterval = int.Parse(reader.Value);
                    }
                    catch
                    {
                        tinterval = int.MinValue;
                    }
                    FindNextTextElement();

                


                    int tcamera;
                     try
                    {
                        tcamera = int.Parse(reader.Value );
                    }
                    catch
                    {
                        tcamera = int.MinValue;
                     
                   }

                    return new MotionStats(tcamera, tinterval, ttotals );
                }
            }
            /// <summary>
            /// Skips every node that is not a text node, including whitespace nodes; once a value
            /// has been found, an element at the depth of the fields with no text, <a/> or <a></a>,
            /// stops it as an empty value. Returns false at the end of the input.
            /// </summary>
            private bool FindNextTextElement()
            {
                bool b = reader.Read();
                while (b && (reader.NodeType != XmlNodeType.Text))
                {
                    bool field = reader.NodeType == XmlNodeType.Element && reader.Depth == fieldDepth;
                    if (field && reader.IsEmptyElement) return true;
                    b = reader.Read();
                    if (field && reader.NodeType == XmlNodeType.EndElement) return b;
                }
                if (b) fieldDepth = reader.Depth - 1;
                return b;
            }
        }
    
}
