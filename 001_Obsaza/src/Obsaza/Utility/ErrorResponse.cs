/*
 * Fills an error record from an XML stream by scanning every node until the reader is exhausted
 * and copying the text of recognized elements into the matching public fields. Element names are
 * compared case-sensitively and unknown elements are ignored. A field whose element is absent
 * keeps its previous value, so a reused instance can still hold data from an earlier parse.
 */
namespace Obsaza.Utility
{
    using System;

    public class ErrorResponse
    {
        public string ErrorCode;

        public string ErrorText;

        public string UaType;

        public string CallId;

        public string StatusCode;
        
        public string SessionId;

        public string Nattype;

        public string Tnltype;

        public string RemoteUserid;

        public string RemoteDeviceid;

        /// <summary>
        /// Consumes the reader to its end, so the caller gets it back positioned past the last
        /// node; a repeated element overwrites the value taken earlier.
        /// </summary>
        public void Parse(System.Xml.XmlReader reader)
        {
            
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (reader.Name.Equals("eventcode"))
                    {
                        // Steps from the start tag onto its child node, whose Value is the element
                        // text; for an empty element this lands on the following node instead, and
                        // that node is not examined by the name checks.
                        reader.Read();
                        this.ErrorCode = reader.Value; 
                    }
                    else if (reader.Name.Equals("eventtext"))
                    {
                        reader.Read();
                        this.ErrorText = reader.Value;
                    }
                    else if (reader.Name.Equals("uatype"))
                    {
                        reader.Read();
                        this.UaType = reader.Value; 
                    }
                    else if (reader.Name.Equals("callid"))
                    {
                        reader.Read();
                        this.CallId = reader.Value;
                    }
                    else if (reader.Name.Equals("statuscode"))
                    {
                        reader.Read();
                        this.StatusCode = reader.Value;
                    }
                    else if (reader.Name.Equals("sessionid"))
                    {
                        reader.Read();
                        this.SessionId = reader.Value;
                    }
                    else if (reader.Name.Equals("nattype"))
                    {
                        reader.Read();
                        this.Nattype = reader.Value;
                    }
                    else if (reader.Name.Equals("tnltype"))
                    {
                        reader.Read();
                        this.Tnltype = reader.Value;
                    }
                    else if (reader.Name.Equals("remoteuserid"))
                    {
                        reader.Read();
                        this.RemoteUserid = reader.Value;
                    }
                    else if (reader.Name.Equals("remotedeviceid"))
                    {
                        reader.Read();
                        this.RemoteDeviceid = reader.Value;
                    }
                }
                else if (reader.NodeType == System.Xml.XmlNodeType.Text)
                {
                    // Do nothing...
                }
            }
        }
    }
}
