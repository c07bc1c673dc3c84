/*
 * Stores scene settings as named categories of string key/value pairs and moves them to and from
 * XML. A "Settings" element holds "Category" elements, each with a name attribute and one child
 * element per setting, where the tag is the key and the text is the value. The collection finds or
 * creates categories by name and offers typed getters that return the caller's default when a
 * value cannot be used. Values are stored through ToString, so everything is kept as text. Clone
 * copies category by category, giving the copy its own dictionaries.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace ZalroFen.Shared {
    public class SceneFileSettingsCollection : List<SceneFileSettingsCategory> {

        public SceneFileSettingsCollection() {
        }

        /// <summary>
        /// Only direct child elements named "Category" are read; text, comments and other elements
        /// are skipped.
        /// </summary>
        public SceneFileSettingsCollection(XmlElement node) {
            foreach (XmlNode child in node) {
                if ((child.Name == "Category") && (child.NodeType == XmlNodeType.Element)) {
                    this.Add(new SceneFileSettingsCategory((XmlElement)child));
                }
            }
        }

        /// <summary>
        /// Each category is cloned, so changing a setting in the copy leaves the original
        /// untouched.
        /// </summary>
        public SceneFileSettingsCollection Clone() {
            SceneFileSettingsCollection c = new SceneFileSettingsCollection();
            foreach (SceneFileSettingsCategory settings in this) {
                c.Add(settings.Clone());
            }
            return c;
        }

        public void Save(XmlNode parent) {
            XmlElement node = parent.OwnerDocument.CreateElement("Settings");
            foreach (SceneFileSettingsCategory settings in this) {
                settings.Save(node);
            }
            parent.AppendChild(node);
        }

        /// <summary>
        /// Matches the exact, case-sensitive name and returns the first hit, or null.
        /// </summary>
        public SceneFileSettingsCategory GetCategory(string categoryName) {
            foreach (SceneFileSettingsCategory settings in this) {
                if (settings.Name == categoryName) {
                    return settings;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes only the first category with that name and appends the new one at the end rather
        /// than in the old position. The passed object's own Name is neither checked nor changed,
        /// so a later GetCategory(categoryName) finds it only if its Name matches.
        /// </summary>
        public void SetCategory(string categoryName, SceneFileSettingsCategory settings) {
            SceneFileSettingsCategory found = null;
            foreach (SceneFileSettingsCategory s in this) {
                if (s.Name == categoryName) {
                    found = s;
                    break;
                }
            }
            if (found != null) {
                Remove(found);
            }
            Add(settings);
        }

        /// <summary>
        /// Get-or-add: for a missing name, a new empty category is appended and returned, so
        /// callers can write into the result without a null check.
        /// </summary>
        public SceneFileSettingsCategory CreateCategory(string categoryName) {
            SceneFileSettingsCategory category;
            category = GetCategory(categoryName);
            if (category == null) {
                category = new SceneFileSettingsCategory();
                category.Name = categoryName;
                Add(category);
            }
            return category;
        }

        /// <summary>
        /// Goes through CreateCategory, so writing to an unknown category creates it. A null value
        /// makes Set throw, because Set calls ToString on it.
        /// </summary>
        public void SetSetting(string categoryName, string settingName, object value) {
            SceneFileSettingsCategory category = CreateCategory(categoryName);
            category.Set(settingName, value);
        }

        public string GetSetting(string categoryName, string settingName) {
            SceneFileSettingsCategory category = GetCategory(categoryName);
            if (category == null) {
                return null;
            } else {
                return category.Get(settingName);
            }
        }

        /// <summary>
        /// Only a missing category or setting yields the default. An empty stored string is
        /// returned as is, unlike SceneFileSettingsCategory.Get(setting, defaultValue).
        /// </summary>
        public string GetSetting(string categoryName, string settingName, string defaultValue) {
            string value = GetSetting(categoryName, settingName);
            if (value == null) {
                return defaultValue;
            } else {
                return value;
            }
        }

        /// <summary>
        /// Example: "42" gives 42, while "", "4.5" or a missing setting give defaultValue. The
        /// reset after a failed TryParse is needed because TryParse sets the out variable to 0.
        /// </summary>
        public int GetIntegerSetting(string categoryName, string settingName, int defaultValue) {
            string value = GetSetting(categoryName, settingName);
            int intValue = defaultValue;
            if (!string.IsNullOrEmpty(value)) {
                if (!int.TryParse(value, out intValue)) {
                    intValue = defaultValue;
                }
            }
            return intValue;
        }

        /// <summary>
        /// Parsing follows the current culture's number format. When TryParse fails it leaves 0 in
        /// value, so defaultValue is put back.
        /// </summary>
        public double GetDoubleSetting(string categoryName, string settingName, double defaultValue) {
            string strValue = GetSetting(categoryName, settingName);
            double value = defaultValue;
            if (!string.IsNullOrEmpty(strValue)) {
                if (!double.TryParse(strValue, out value)) {
                    value = defaultValue;
                }
            }
            return value;
        }

    }

    public class SceneFileSettingsCategory {

        private string _name;
        private Dictionary<string, string> _settings;

        public SceneFileSettingsCategory() {
            _name = "";
            _settings = new Dictionary<string, string>();
        }

        /// <summary>
        /// Every direct child element becomes a setting keyed by its tag name, with its InnerText
        /// as the value; if a tag repeats, the last one wins.
        /// </summary>
        public SceneFileSettingsCategory(XmlElement node)
            : this() {
            if (node.HasAttribute("name"))
                _name = node.GetAttribute("name");
            foreach (XmlNode child in node.ChildNodes) {
                if (child.NodeType == XmlNodeType.Element) {
                    _settings[child.Name] = child.InnerText;
                }
            }
        }

        /// <summary>
        /// Copies the name and each key/value pair into a fresh dictionary through Set.
        /// </summary>
        public SceneFileSettingsCategory Clone() {
            SceneFileSettingsCategory settings = new SceneFileSettingsCategory();
            settings.Name = _name;
            foreach (string setting in _settings.Keys) {
                settings.Set(setting, _settings[setting]);
            }
            return settings;
        }

        public string Name {
            [DebuggerStepThrough()]
            get {
                return _name;
            }
            [DebuggerStepThrough()]
            set {
                _name = value;
            }
        }

        /// <summary>
        /// Mirrors the XML constructor: the name becomes an attribute, and each pair is passed to
        /// SceneFile.AddTextNode with the key as the child name.
        /// </summary>
        public void Save(XmlNode parent) {
            XmlElement node = parent.OwnerDocument.CreateElement("Category");
            node.SetAttribute("name", _name);
            string s;
            foreach (string setting in _settings.Keys) {
                s = _settings[setting];
                SceneFile.AddTextNode(node, setting, s);
            }
            parent.AppendChild(node);
        }

        public void Set(string setting, object value) {
            _settings[setting] = value.ToString();
        }

        /// <summary>
        /// Returns null for an unknown key; the typed getters and the collection's GetSetting treat
        /// that as missing.
        /// </summary>
        public string Get(string setting) {
            if (_settings.ContainsKey(setting)) {
                return _settings[setting];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Unlike the collection-level overload, an empty stored value here also falls back to
        /// defaultValue.
        /// </summary>
        public string Get(string setting, string defaultValue) {
            string s = Get(setting);
            if (string.IsNullOrEmpty(s))
                s = defaultValue;
            return s;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any letter case; text such as "1" or "yes"
        /// falls back to defaultValue.
        /// </summary>
        public bool GetBoolean(string setting, bool defaultValue) {
            string value = Get(setting);
            bool boolValue = defaultValue;
            if (!string.IsNullOrEmpty(value)) {
                if (!bool.TryParse(value, out boolValue)) {
                    boolValue = defaultValue;
                }
            }
            return boolValue;
        }

        /// <summary>
        /// Same fallback rules as GetIntegerSetting, but limited to this category.
        /// </summary>
        public int GetInteger(string setting, int defaultValue) {
            string value = Get(setting);
            int intValue = defaultValue;
            if (!string.IsNullOrEmpty(value)) {
                if (!int.TryParse(value, out intValue)) {
                    intValue = defaultValue;
                }
            }
            return intValue;
        }

        public double GetDouble(string setting, double defaultValue) {
            string strValue = Get(setting);
            double value = defaultValue;
            if (!string.IsNullOrEmpty(strValue)) {
                if (!double.TryParse(strValue, out value)) {
                    value = defaultValue;
                }
            }
            return value;
        }

    }

}
