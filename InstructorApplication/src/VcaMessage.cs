/*
 * Builds and reads messages in a flat XML form: a Msg root with Id and Rev attributes and one
 * child element per parameter, holding the parameter name and its text. Parse splits a stream of
 * concatenated messages on the literal "<Msg Id=" marker and parses each piece into its own
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace InstructorApplication
{
    /// <summary>
    /// A virtual care assistent message to send/receive as xml string over a signalr websocket hub.
    /// </summary>
    class VcaMessage
    {
        private Dictionary<string, string> parameters = new Dictionary<string, string>();

        public string Id { get { return _id; } }
        public string Rev { get { return _rev; } }
        public Dictionary<string, string> Parameters { get { return parameters; } }

        public static List<VcaMessage> Parse(string input)
        {
            var msgs = new List<VcaMessage>();
            // RemoveEmptyEntries drops the empty piece before a leading marker; serialized values
            // cannot contain the marker because Escape turns '<' into an entity.
            foreach (var line in input.Split(new string[] { "<Msg Id=" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var s = "<Msg Id=" + line;
                msgs.Add(new VcaMessage(s));
            }

            return msgs;
        }

        public VcaMessage(string msg)
        {
            Unserialize(msg);
        }

        public VcaMessage(string id, string rev)
        {
            _id = id;
            _rev = rev;
        }

        public bool Unserialize(string msg)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver stops external resources such as DTDs from being fetched while
            // loading.
            doc.XmlResolver = null;
            parameters.Clear();

            doc.LoadXml(msg);
            // Only the first document node is examined; if it is not a Msg element, Id and Rev
            // keep their earlier values and the parameters stay empty. A missing Id or Rev
            // attribute throws, and duplicate child names keep the last text.
            XmlNode node = doc.ChildNodes[0];
            if (node.Name == "Msg")
            {
                _id = node.Attributes["Id"].Value;
                _rev = node.Attributes["Rev"].Value;

                foreach (XmlNode n in node.ChildNodes)
                {
                    parameters[n.Name] = n.InnerText;
                }
            }

            return true;
        }

        public string Serialize()
        {
            string result = "<Msg Id=\"" + _id + "\" Rev=\"" + _rev + "\">";
            foreach (var kv in parameters)
            {
                // Keys are inserted unescaped, so they must already be valid XML names; values are
                // escaped as XML text.
                result += String.Format("<{0}>{1}</{0}>", kv.Key, System.Security.SecurityElement.Escape(kv.Value));
            }
            result += "</Msg>";

            return result;
        }

        private string _id;
        private string _rev;
    }
}
