/*
 * Holds named values in one hashtable and moves them between three forms: ArcObjects IPropertySet
 * objects, XML, and COM persistence streams. LoadProperties reads an IPropertySet recursively into
 * nested hashtables. Save and Load on XmlWriter/XmlReader write one element per entry with a type
 * attribute and rebuild the values through GetTypeName, IsValueType, MakeValueType and ReadValue.
 * The IPersistStream methods wrap the XML text, produced and read through XmlSerialize, in a
 * temporary property set under the single name "xml". Every accessor works on the same _Set table,
 * and Load replaces that table rather than merging into it.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Windows.Forms;

using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.DataSourcesRaster;

namespace ZalroFen.MxExtension
{
    /// <summary>
    /// ClassId must stay equal to the Guid attribute, because both GetClassID methods return it as
    /// this class's COM identity.
    /// </summary>
    [ProgId("ZalroFen.PropertySet"), Guid("505aa147-e03e-474e-87ca-7f9ea731d6c3"), ComVisible(true)]
    public class PropertySet : IPersistXml, IPersistStream, IPersist
    {
        public const string ClassId = "505aa147-e03e-474e-87ca-7f9ea731d6c3";
        public const string ProgId = "ZalroFen.PropertySet";

        /// <summary>
        /// Maps each property name to its value. An IPropertySet nested inside a loaded set is held
        /// here as a nested Hashtable, not as a PropertySet. Hashtable order is unspecified, so
        /// Names, GetAllProperties and Save list entries in no fixed order.
        /// </summary>
        private Hashtable _Set;

        public PropertySet()
        {
            _Set = new Hashtable();
        }

        public PropertySet(IPropertySet values)
        {
            // Takes the names present at construction; properties added to values afterwards are
            // not seen.
            _Set = LoadProperties(values);
        }

        public void CopyFrom(PropertySet source)
        {
            // Merges rather than replaces. Names in source overwrite same-named entries here, and
            // entries found only here are kept.
            string[] names;
            object[] values;
            source.GetAllProperties(out names, out values);
            SetProperties(names, values);
        }

        private Hashtable LoadProperties(IPropertySet values)
        {
            // A fresh table is made on each call, so the empty-string check below compares only
            // against names earlier in the same arrays. Example: names [A, A] with values ["x",
            // ""] leave A as "x"; values ["", "x"] end with "x"; a lone "" is stored.
            Hashtable set = new Hashtable();

            object v_names, v_values;
            values.GetAllProperties(out v_names, out v_values);

            Array names = (Array)v_names;
            Array v = (Array)v_values;
            for (int i = 0; i < names.Length; i++)
            {
                string key = Convert.ToString(names.GetValue(i));
                object val = v.GetValue(i);

                // Recurses to any depth, turning each nested set into its own Hashtable.
                if (val is IPropertySet)
                {
                    // Load as a hashtable
                    set[key] = LoadProperties((IPropertySet)val);
                }
                else if (val is string)
                {
                    // May skip empty strings, provided that they would otherwise overwrite an existing property.
                    // This is a trick to allow PropertySet level inheritance only for values that are explicitly
                    // overriden.
                    if ((string)val != "" || !set.ContainsKey(key))
                    {
                        set[key] = val;
                    }
                }
                else
                {
                    set[key] = val;
                }
            }

            return set;
        }

        /// <summary>Returns the names of all properties</summary>
        public string[] Names
        {
            get 
            {
                // The cast to string[] holds because every key arrives through a string parameter,
                // reader.Name or Convert.ToString.
                ArrayList names = new ArrayList(_Set.Keys);
                return (string[])names.ToArray(typeof(string));
            }
        }

        /// <summary>Gets a property by name</summary>
        public object GetProperty(string name)
        {
            return _Set[name];
        }

        public object GetProperty(string name, object defaultvalue)
        {
            // A stored null and a missing name both yield defaultvalue, so this overload cannot
            // tell them apart; Contains can.
            object value = _Set[name];
            if (value == null)
            {
                value = defaultvalue;
            }
            return value;
        }

        public object this[string name]
        {
            get
            {
                return _Set[name];
            }
            set
            {
                _Set[name] = value;
            }
        }

        /// <summary>
        /// Only GetString converts. The other getters unbox, so the stored type must match exactly:
        /// an int 5 read with GetInt64 throws InvalidCastException. A missing name returns the
        /// boxed default, which always matches.
        /// </summary>
        public string GetString(string name, string defaultvalue) { return Convert.ToString(GetProperty(name, defaultvalue)); }
        public long GetInt64(string name, long defaultvalue) { return (long)GetProperty(name, defaultvalue); }
        public int GetInt32(string name, int defaultvalue) { return (int)GetProperty(name, defaultvalue); }
        public uint GetUInt32(string name, uint defaultvalue) { return (uint)GetProperty(name, defaultvalue); }
        public float GetFloat(string name, float defaultvalue) { return (float)GetProperty(name, defaultvalue); }
        public double GetDouble(string name, double defaultvalue) { return (double)GetProperty(name, defaultvalue); }
        public bool GetBool(string name, bool defaultvalue) { return (bool)GetProperty(name, defaultvalue); }
        public Guid GetGuid(string name, Guid defaultvalue) { return (Guid)GetProperty(name, defaultvalue); }

        /// <summary>Gets a value indicating whether the property set contains the named property.</summary>
        public bool Contains(string name)
        {
            // True even when the stored value is null.
            return _Set.Contains(name);
        }

        /// <summary>Sets a property by name</summary>
        public void SetProperty(string name, object value)
        {
            // Adds or overwrites. A null value keeps the name in the table, but Save writes
            // nothing for it.
            _Set[name] = value;
        }
        
        /// <summary>Removes a property by name</summary>
        public void RemoveProperty(string name)
        {
            // Removing a name that is not present does nothing.
            _Set.Remove(name);
        }

        /// <summary>Gets all properties</summary>
        public void GetAllProperties(out string[] names, out object[] values)
        {
            // Both arrays are filled in one pass, so names[i] and values[i] stay paired.
            int i = 0;
            names = new string[_Set.Count];
            values = new object[_Set.Count];
            foreach (DictionaryEntry entry in _Set)
            {
                names[i] = (string)entry.Key;
                values[i] = entry.Value;
                i++;
            }
        }

        /// <summary>Sets all properties</summary>
        public void SetProperties(string[] names, object[] values)
        {
            // values must have at least names.Length items: extra values are ignored, and fewer
            // throw IndexOutOfRangeException. A name repeated later in the array overwrites its
            // earlier value.
            for (int i = 0; i < names.Length; i++)
            {
                SetProperty(names[i], values[i]);
            }
        }

        public virtual void Save(XmlWriter writer)
        {
            foreach (DictionaryEntry entry in _Set)
            {
                string key = (string)entry.Key;
                object value = entry.Value;
                // A null value has no type to write; it reads back as missing, as GetProperty
                // already takes it.
                if (value == null)
                {
                    continue;
                }

                // The key becomes the element name, so keys must be valid XML names. The type
                // attribute carries GetTypeName's short name, which ReadValue later uses to choose
                // a parser or a serializer.
                writer.WriteStartElement(key);
                string typeName = GetTypeName(value);
                writer.WriteAttributeString("type", typeName);
                
                XmlSerializer serializer = new XmlSerializer(typeof(ValueType));
                serializer.Serialize(writer, value);

                writer.WriteEndElement();
            }
        }

        public virtual void Load(XmlReader reader)
        {
            // Starts from an empty table, so entries missing from the XML are dropped rather than
            // kept from before.
            _Set = new Hashtable();

            // Runs to the end of the reader. Each element node it stops on becomes an entry named
            // after that element, and a later element with the same name overwrites an earlier
            // one.
            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string name = reader.Name;
                    string typeName = reader.GetAttribute("type");
                    object value = ReadValue(reader, typeName);
                    _Set[name] = value;
                }
                reader.Read();
            }
        }

        private object ReadValue(XmlReader reader, string typeName)
        {
            object value = null;
            // Names accepted by IsValueType are parsed from the element's inner text. Everything
            // else goes to an XmlSerializer for the resolved type, which reads the element at the
            // reader's current position.
            if (IsValueType(typeName))
            {
                string strVal = reader.ReadInnerXml();
                value = MakeValueType(typeName, strVal);
            }
            else
            {
                // Size and Point are written by their short names, so they are named in their
                // own assembly. Any other bare type name is resolved in this class's namespace;
                // Type.GetType returns null for names it cannot find, and reading then throws.
                if (typeName == "Size" || typeName == "Point")
                {
                    typeName = "System.Drawing." + typeName + ", " + typeof(System.Drawing.Size).Assembly.FullName;
                }
                else if (!typeName.Contains("."))
                {
                    typeName = this.GetType().Namespace + "." + typeName;
                }
                
                Type type = Type.GetType(typeName);
                XmlSerializer serializer = new XmlSerializer(type);
                value = serializer.Deserialize(reader);
            }

            return value;
        }

        /// <summary>
        /// Returns the short names that IsValueType and MakeValueType accept, plus Size and Point.
        /// Any other value gives its type's Name without namespace. Example: a class Foo is written
        /// as "Foo" and read back as Foo in the namespace of the PropertySet's runtime type.
        /// </summary>
        public static string GetTypeName(object value)
        {
            if (value is byte) return "byte";
            if (value is char) return "char";
            if (value is double) return "double";
            if (value is float) return "float";
            if (value is int) return "int";
            if (value is short) return "short";
            if (value is long) return "long";
            if (value is uint) return "uint";
            if (value is ulong) return "ulong";
            if (value is ushort) return "ushort";
            if (value is string) return "string";
            if (value is bool) return "bool";
            if (value is Guid) return "Guid";
            if (value is System.Drawing.Size) return "Size";
            if (value is System.Drawing.Point) return "Point";
            return value.GetType().Name;
        }

        public static bool IsValueType(string type)
        {
            // Size and Point are not listed, so ReadValue sends them to XmlSerializer.
            // MakeValueType's Size and Point cases are therefore never reached from ReadValue.
            switch (type)
            {
                case "byte":
                case "char":
                case "double":
                case "float":
                case "int":
                case "short":
                case "long":
                case "uint":
                case "ulong":
                case "ushort":
                case "string":
                case "bool":
                case "Guid":
                    return true;
                default:
                    return false;
            }
        }

        public static object MakeValueType(string type, string value)
        {
            // Parses the text written for a short type name; an unknown name throws. Example:
            // ("int", "42") gives a boxed 42, and "Guid" uses the Guid string constructor.
            switch (type)
            {
                case "byte": return byte.Parse(value);
                case "char": return char.Parse(value);
                case "double": return double.Parse(value);
                case "float": return float.Parse(value);
                case "int": return int.Parse(value);
                case "short": return short.Parse(value);
                case "long": return long.Parse(value);
                case "ushort": return ushort.Parse(value);
                case "uint": return uint.Parse(value);
                case "ulong": return ulong.Parse(value);
                case "string": return value;
                case "bool": return bool.Parse(value);
                case "Guid": return new Guid(value);
                case "Size": return new System.Drawing.Size();
                case "Point": return new System.Drawing.Point();
                default: throw new Exception("Type name not recognized: " + type);
            }
        }

        private IPropertySet MakePropertySet()
        {
            // Copies only top-level entries into a new ArcObjects property set. Nested Hashtables
            // are stored as they are, not turned back into IPropertySet.
            string[] names;
            object[] values;
            GetAllProperties(out names, out values);

            IPropertySet props = new PropertySetClass();
            for (int i = 0; i < names.Length; i++)
            {
                props.SetProperty(names[i], values[i]);
            }

            return props;
        }

        #region IPersistStream Members

        void IPersistStream.GetClassID(out Guid pClassID)
        {
            pClassID = new Guid(ClassId);
        }

        void IPersistStream.GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            pcbSize = new _ULARGE_INTEGER();
            // Reports a fixed 10,000-byte upper bound instead of measuring the XML.
            pcbSize.QuadPart = 10 * 1000;
        }

        void IPersistStream.IsDirty()
        {
        }

        void IPersistStream.Load(IStream pstm)
        {
            // Reverses IPersistStream.Save: reads a property set from the stream, takes its "xml"
            // string and hands it to XmlSerialize.LoadFromXml. Any exception is caught and dropped
            // without a message, unlike Save, and the object keeps whatever properties it holds at
            // that point.
            try
            {
                IPropertySet set = new PropertySetClass();
                ((IPersistStream)set).Load(pstm);

                string xml = (string)set.GetProperty("xml");

                XmlSerialize.LoadFromXml(this, xml);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mirrors Load: the XML text is wrapped in a property set under the name "xml", then that
        /// set writes itself to the stream. A failure is shown to the user, and the document is
        /// saved without these properties.
        /// </summary>
        void IPersistStream.Save(IStream pstm, int fClearDirty)
        {
            try
            {
                IPropertySet set = new PropertySetClass();
                string xml = XmlSerialize.SaveToXml(this);
                set.SetProperty("xml", xml);

                ((IPersistStream)set).Save(pstm, fClearDirty);
            }
            catch (Exception ex)
            {
                Util.ShowError(null, ex);
            }
        }

        #endregion

        #region IPersist Members

        void IPersist.GetClassID(out Guid pClassID)
        {
            // Returns the same identity as IPersistStream.GetClassID; both read ClassId.
            pClassID = new Guid(ClassId);
        }

        #endregion
    }
}
