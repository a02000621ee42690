/*
 * Reads a response from an XML stream into public string fields, scanning all nodes until the
 * reader is exhausted and taking the text of each recognized element. When a closing userid tag is
 * met after a status of "0" has been read, control passes to the OnParse hook with the reader
 * still on that end tag. A subclass can therefore pull more data from the same stream, and the
 * loop carries on from wherever the hook leaves the reader.
 */
namespace Obsaza.Utility
{
    using System;

    public class ResponseParams
    {
        public string Status;
        public string AuthenticaId;
        public string CurasusId;
        public string CusId;
        public string UserTicket;
        public string DeviceId;
        public string DeviceTicket;
        public string PassWord;
        public string PortId;
        public string Anotherinit;
        public string Translationid;
        public string CallId;

        /// <summary>
        ///  Note that:
        ///         xmlReader.Name.ToLower() is to get the element's name.
        ///         xmlReader.Value is to get the element's value.
        /// </summary>
        public void Parse(System.Xml.XmlReader reader)
        {
            // After a branch has taken a value, this Read moves past the text node, normally onto
            // the element's closing tag.
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (reader.Name.Equals("status"))
                    {
                        // Moves onto the element's child, whose Value is the text; for an empty
                        // element it lands on the next node instead, which then escapes the name
                        // checks.
                        reader.Read();
                        this.Status = reader.Value;
                    }
                    else if (reader.Name.Equals("curasusid"))
                    {
                        reader.Read();
                        this.CurasusId = reader.Value;
                    }
                    else if (reader.Name.Equals("anotherinit"))
                    {
                        reader.Read();
                        this.Anotherinit = reader.Value;
                    }
                    else if (reader.Name.Equals("authenticaid"))
                    {
                        reader.Read();
                        this.AuthenticaId = reader.Value;
                    }
                    else if (reader.Name.Equals("cusid"))
                    {
                        reader.Read();
                        this.CusId = reader.Value;
                    }
                    else if (reader.Name.Equals("userticket"))
                    {
                        reader.Read();
                        this.UserTicket = reader.Value;
                    }
                    else if (reader.Name.Equals("deviceid"))
                    {
                        reader.Read();
                        this.DeviceId = reader.Value;
                    }
                    else if (reader.Name.Equals("deviceticket"))
                    {
                        reader.Read();
                        this.DeviceTicket = reader.Value;
                    }
                    else if (reader.Name.Equals("portid"))
                    {
                        reader.Read();
                        this.PortId = reader.Value;
                    }
                    else if (reader.Name.Equals("translationid"))
                    {
                        reader.Read();
                        this.Translationid = reader.Value;
                    }
                    else if (reader.Name.Equals("callid"))
                    {
                        reader.Read();
                        this.CallId = reader.Value;
                    }
                }
                else if (reader.NodeType == System.Xml.XmlNodeType.Text)
                {
                    // Text not consumed by an element branch, such as that of elements with no
                    // matching field, is skipped.
                    continue;
                }
                else if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                {
                    // Only the end tag name is lowercased, so </UserId> matches here while start
                    // tags must be exactly lowercase; Status must already be "0", so a status
                    // element placed after userid cannot trigger the hook. Example:
                    // <status>0</status><userid>7</userid> calls OnParse once, on the closing
                    // userid.
                    if ("userid" == reader.Name.ToLower() && "0" == this.Status)
                    {
                        // The base hook does nothing; an override shares this reader, and any
                        // nodes it reads are not seen by this loop afterward.
                        this.OnParse(reader);
                    }
                }
            }
        }
        /// <summary>
        ///  A Simple Template Method!
        /// </summary>
        protected virtual void OnParse(System.Xml.XmlReader xmlReader)
        { }
    }
}
