using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZalroFen.Shared {

    /// <summary>
    /// Holds selected feature IDs per layer; on the wire each layer becomes a value named "Layer"
    /// plus its ID.
    /// </summary>
    public class SelectionChangedMessage : Message {

        private Dictionary<uint, List<uint>> _selection;

        public SelectionChangedMessage()
            : base(MessageType.SelectionChanged) {
            _selection = new Dictionary<uint, List<uint>>();
        }

        /// <summary>
        /// Parses the selection straight from the copied name/values, so the source must already be
        /// deserialized.
        /// </summary>
        public SelectionChangedMessage(Message message)
            : base(message) {
            // Build selection dictionary from message contents
            BuildSelectionLists();
        }

        public void AddSelectedFeature(uint layerID, uint oid) {
            List<uint> selectionList;
            if (_selection.ContainsKey(layerID)) // Get existing list
                selectionList = _selection[layerID];
            else { // Create new list
                selectionList = new List<uint>();
                _selection[layerID] = selectionList;
            }
            // Ensure that feature is only added once in the selection list
            if (!selectionList.Contains(oid)) {
                selectionList.Add(oid);
            }
        }

        /// <summary>
        /// Returns a new list each call, so changing it does not change the selection.
        /// </summary>
        public List<uint> Layers {
            get {
                List<uint> layers = new List<uint>();
                foreach (uint i in _selection.Keys) {
                    layers.Add(i);
                }
                return layers;
            }
        }

        /// <summary>
        /// The returned list for a known layer is the live one, so adding to it changes the
        /// message; unknown layers get a throwaway empty list.
        /// </summary>
        public List<uint> GetSelectedFeatures(uint layerID) {
            List<uint> selectionList;
            if (_selection.ContainsKey(layerID))
                selectionList = _selection[layerID];
            else // Return an empty list
                selectionList = new List<uint>();
            return selectionList;
        }

        private void BuildSelectionLists() {
            _selection = new Dictionary<uint, List<uint>>();
            IDictionary<string, string> values = Values;
            foreach (string name in values.Keys) {
                // Every name starting with "Layer" must be followed by a number, for example
                // "Layer7" gives layer ID 7, or parsing throws.
                if (name.StartsWith("Layer")) {
                    // Parse layer ID
                    uint layerID = uint.Parse(name.Substring(5));
                    // Get selection list
                    List<uint> oids = new List<uint>();
                    _selection[layerID] = oids;
                    // Get selection values
                    string s = values[name];
                    // An empty value would throw here, which is why the store step never writes
                    // layers with no IDs.
                    string[] lists = s.Split(new char[] { ';' });
                    foreach (string ss in lists) {
                        uint oid = uint.Parse(ss);
                        oids.Add(oid);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites all "Layer" values from the dictionary before sending.
        /// </summary>
        private void StoreSelectionLists() {
            IDictionary<string, string> values = Values;
            // In case some selection values have been removed,
            // first remove all existing selection values
            List<string> removeList = new List<string>();
            // Names are collected first because removing keys while enumerating them would throw.
            foreach (string name in values.Keys) {
                if (name.StartsWith("Layer")) {
                    removeList.Add(name);
                }
            }
            foreach (string name in removeList) {
                values.Remove(name);
            }
            // Add selection values for each layer
            foreach (uint layerID in _selection.Keys) {
                List<uint> oids = _selection[layerID];
                // Layers with an empty list are dropped from the wire form, for example {7: [1,
                // 2], 9: []} stores only "Layer7" = "1;2".
                if (oids.Count > 0) {
                    // Build semi-colon separated string from selection IDs
                    StringBuilder s = new StringBuilder();
                    bool first = true;
                    foreach (uint i in oids) {
                        if (!first)
                            s.Append(";");
                        s.Append(i.ToString());
                        first = false;
                    }
                    values["Layer" + layerID.ToString()] = s.ToString();
                }
            }
        }

        public override byte[] Serialize() {
            // Make sure selection values are stored in message name/values
            StoreSelectionLists();
            // Process normally
            return base.Serialize();
        }

        protected override void Deserialize(Stream stream) {
            // Process normally
            base.Deserialize(stream);
            // Build selection dictionary from message contents
            BuildSelectionLists();
        }

    }

}
