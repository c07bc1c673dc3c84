/*
 * Holds a typed message as a string-to-string map and converts it to bytes and back, for passing
 * between processes. A Message is built in one of two ways: from a MessageType followed by
 * SetValue calls, or by reading bytes or a stream. Serialize and Deserialize share one binary
 * layout. The subclasses add no fields. Each stores its data as named string values, parses them
 * back in its getters, and has a constructor that takes a plain Message, so a received message can
 * be read through the typed view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZalroFen.Shared;

namespace ZalroFen.Shared
{
    /// <summary>
    /// A container for messages that can be passed between Widget and 3D Client
    /// </summary>
    public class Message
    {
        private MessageType _type;
        /// <summary>
        /// Keys are case-sensitive, and a second SetValue with the same name replaces the earlier
        /// value.
        /// </summary>
        private Dictionary<string, string> _values;

        private Message()
        {
            _values = new Dictionary<string, string>();
        }

        public Message(MessageType type)
            : this()
        {
            _type = type;
        }

        /// <summary>
        /// Closes its own MemoryStream after reading, while the Stream constructor below leaves
        /// closing to the caller.
        /// </summary>
        public Message(byte[] messageData)
            : this()
        {
            MemoryStream ms = new MemoryStream(messageData);
            Deserialize(ms);
            ms.Close();
        }

        public Message(Stream stream) : this()
        {
            Deserialize(stream);
        }

        /// <summary>
        /// Copies the type and every value into a new map, so the copy and the source change
        /// independently afterwards.
        /// </summary>
        protected Message(Message message) : this()
        {
            _type = message.Type;
            string value;
            foreach (string key in message.Values.Keys)
            {
                value = message.GetValue(key);
                _values[key] = value;
            }
        }

        public MessageType Type { get { return _type; } }

        protected IDictionary<string, string> Values { get { return _values; } }

        /// <summary>
        /// Returns null for a name that was never set instead of throwing; the typed getters below
        /// then fail inside their Parse or Guid calls.
        /// </summary>
        public string GetValue(string name)
        {
            if (_values.ContainsKey(name))
            {
                return _values[name]; 
            }
            else
            {
                return null;
            }
        }

        public void SetValue(string name, string value)
        {
            _values[name] = value;
        }
        
        /// <summary>
        /// Layout: an Int32 type, an Int32 pair count, then the key and value of each pair, each
        /// written by BinaryWriter as a length-prefixed UTF-8 string. Pair order follows the
        /// dictionary's enumeration order.
        /// </summary>
        public virtual byte[] Serialize()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter((Stream)ms);
            writer.Write((int)_type);
            writer.Write(_values.Keys.Count);
            byte[] data;
            foreach (string key in _values.Keys)
            {
                string value = _values[key];
                writer.Write(key);
                writer.Write(value);
            }
            writer.Flush();
            // Writing left the position at the end of the stream, so without this rewind Read
            // would copy nothing.
            ms.Seek(0, SeekOrigin.Begin);
            data = new byte[ms.Length];
            ms.Read(data, 0, data.Length);
            // Closing the writer also closes the MemoryStream, so this must come after the bytes
            // are copied out.
            writer.Close();
            return data;
        }

        /// <summary>
        /// Reads the layout written by Serialize, in the same order; if a key repeats, the last
        /// value wins. The reader is not closed here, so the stream stays open for the caller.
        /// </summary>
        protected virtual void Deserialize(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            _type = (MessageType)reader.ReadInt32();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                string value = reader.ReadString();
                _values[key] = value;
            }
        }

        /// <summary>
        /// Produces the type name followed by ", key=value" for each entry, for example
        /// "LayerChanged, LayerID=5, Visible=True".
        /// </summary>
        public override string ToString()
        {
            string key, value;
            StringBuilder sb = new StringBuilder();
            sb.Append(_type.ToString());
            foreach (string sKey in _values.Keys)
            {
                key = sKey;
                value = _values[sKey];
                sb.AppendFormat(", {0}={1}", key, value);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// A message used in response to Connect message which contains
    /// addition details such as the pipe name to use.
    /// </summary>
    public class ConnectMessage : Message
    {
        public ConnectMessage(string pipeName) : base(MessageType.Connect)
        {
            SetValue("RemoteHost", pipeName);
        }

        public ConnectMessage(Message message)
            : base(message)
        {
        }

        public string RemoteHost { get { return GetValue("RemoteHost"); } }
    }

    public class SceneIDMessage : Message
    {
        public SceneIDMessage(Guid sceneID)
            : base(MessageType.SceneID)
        {
            // The "B" format wraps the GUID in braces, and the Guid string constructor used in
            // SceneID accepts that form when parsing it back.
            SetValue("SceneID", sceneID.ToString("B"));
        }

        public SceneIDMessage(Message message)
            : base(message)
        {
        }

        public Guid SceneID { get { return new Guid(GetValue("SceneID")); } }
    }

    public class LayerChangedMessage : Message
    {
        public LayerChangedMessage(uint layerID, bool visible)
            : base(MessageType.LayerChanged)
        {
            SetValue("LayerID", layerID.ToString());
            SetValue("Visible", visible.ToString());
        }

        public LayerChangedMessage(Message message) : base(message)
        {
        }

        public uint LayerID { get { return uint.Parse(GetValue("LayerID")); } }
        public bool Visible { get { return bool.Parse(GetValue("Visible")); } }
    }
}
