/*
 * Carries one map ID as a decimal string under the "ActiveMapID" message value; the getter parses
 * it back on every read, so non-numeric text makes it throw.
 */
using System;

namespace ZalroFen.Shared {
    public class ActiveMapChangedMessage : Message {

        public ActiveMapChangedMessage(UInt32 activeMapID) :
            base(MessageType.ActiveMapChanged) {
            SetValue("ActiveMapID", activeMapID.ToString());
        }

        public ActiveMapChangedMessage(Message message) :
            base(message) {
        }

        public UInt32 ActiveMapID {
            get {
                return UInt32.Parse(GetValue("ActiveMapID"));
            }
        }

    }

}
