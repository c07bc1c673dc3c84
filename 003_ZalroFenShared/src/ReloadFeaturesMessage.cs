/*
 * Sends a layer ID and a list of feature IDs. While the message is being built, the IDs live in a
 * private list. They are written as one comma-joined "OIDs" value only when Serialize runs. On the
 * receiving side, Deserialize or the Message-wrapping constructor splits that value back into the
 * list through ReadOIDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZalroFen.Shared {

    public class ReloadFeaturesMessage : Message {

        private List<UInt32> _oids;

        public ReloadFeaturesMessage(UInt32 layerID, ICollection<UInt32> oids) :
            base(MessageType.ReloadFeatures) {
            SetValue("LayerID", layerID.ToString());
            // A null collection gives an empty list rather than a null one, so OIDs and Serialize
            // need no null check.
            _oids = new List<uint>();
            if (oids != null)
                _oids.AddRange(oids);
        }

        /// <summary>
        /// The ID list is read from the copied "OIDs" value, as Deserialize does.
        /// </summary>
        public ReloadFeaturesMessage(Message message) :
            base(message) {
            ReadOIDs();
        }

        public UInt32 LayerID {
            get {
                return UInt32.Parse(GetValue("LayerID"));
            }
        }

        public IList<UInt32> OIDs {
            get {
                return _oids;
            }
        }

        /// <summary>
        /// Example: IDs 7, 12 and 3 become "7,12,3", and an empty list stores an empty string. The
        /// value is set before handing over to base.Serialize.
        /// </summary>
        public override byte[] Serialize() {
            // Build comma separated string from feature IDs
            bool first = true;
            StringBuilder s = new StringBuilder();
            foreach (UInt32 i in _oids) {
                if (!first)
                    s.Append(",");
                s.Append(i);
                first = false;
            }
            SetValue("OIDs", s.ToString());
            // Process normally
            return base.Serialize();
        }

        protected override void Deserialize(Stream stream) {
            base.Deserialize(stream);
            ReadOIDs();
        }

        /// <summary>
        /// Replaces the list on each call. Empty pieces, such as those from "4,,9" or a trailing
        /// comma, are skipped. Any other piece that is not an unsigned integer makes UInt32.Parse
        /// throw. A null or empty value yields an empty list.
        /// </summary>
        private void ReadOIDs() {
            _oids = new List<uint>();
            // Build feature ID list from message contents
            string values = GetValue("OIDs");
            if (!string.IsNullOrEmpty(values)) {
                string[] lists = values.Split(new char[] { ',' });
                foreach (string s in lists) {
                    if (s.Length > 0) {
                        _oids.Add(UInt32.Parse(s));
                    }
                }
            }
        }

    }

}
