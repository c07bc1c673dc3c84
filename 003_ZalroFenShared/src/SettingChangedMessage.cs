/*
 * Carries a setting name and its new value as the "Name" and "Value" message values. Both getters
 * return the stored strings unparsed, so the value's meaning is left to the receiver.
 */
namespace ZalroFen.Shared {
    public class SettingChangedMessage : Message {

        public SettingChangedMessage(string settingName, string settingValue) :
            base(MessageType.SettingChanged) {
            SetValue("Name", settingName);
            SetValue("Value", settingValue);
        }

        public SettingChangedMessage(Message message) :
            base(message) {
        }

        public string SettingName {
            get {
                return GetValue("Name");
            }
        }

        public string Value {
            get {
                return GetValue("Value");
            }
        }

    }

}
