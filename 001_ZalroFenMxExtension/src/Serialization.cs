using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.IO;
using ZalroFen;

using System.Collections.Generic;
namespace ZalroFen.MxExtension
{
	/// <summary>
	/// This attribute specifies that a field should be serialized.
	/// </summary>
	public class XmlPersistAttribute : Attribute
	{
		private string _name;
		private Type _type;

		/// <summary>
		/// Constructor.
		/// </summary>
		public XmlPersistAttribute()
			: this("", null)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="asType">The type to serialize the field as.</param>
		public XmlPersistAttribute(Type asType)
			: this("", asType)
		{
		}

		/// <summary>
		/// Constructor with an alternate name.
		/// </summary>
		/// <param name="name">The alternate name to use for the serialized field.</param>
		public XmlPersistAttribute(string name)
			: this(name, null)
		{
		}

		/// <summary>
		/// Constructor with an alternate name.
		/// </summary>
		/// <param name="name">The alternate name to use for the serialized field.</param>
		/// <param name="asType">The type to serialize the field as.</param>
		public XmlPersistAttribute(string name, Type asType)
		{
			_name = name;
			_type = asType;
		}

		/// <summary>
		/// The type to serialize the field as.
		/// </summary>
		public Type AsType
		{
			get { return _type; }
		}

		/// <summary>
		/// The alternate name to use for the serialized field.
		/// </summary>
		public string Name
		{
			get { return _name; }
		}
	}

	/// <summary>
	/// Provides XML Serialization/Deserialization in a similiar fashion to the standard .NET XmlSerializer.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The serializer serializes all public and private fields and properties if at least one XmlPersistAttribute is defined.
	/// If no XmlPersistAttributes are defined it serializes all properies and fields.
	/// </para>
	/// <para>
	/// The serializer does the following aliasing:
	/// All GUIDs => B format
	/// All object => type name recursively
	/// </para>
	/// </remarks>
	public class XmlSerializer
	{
		private Type _T;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="t">The type of the object.</param>
		public XmlSerializer(Type t)
		{
			_T = t;
		}

		/// <summary>
		/// Serializes the object to a stream as XML.
		/// </summary>
		/// <param name="stm">The stream to write to.</param>
		/// <param name="value">The value to serialize</param>
		public void Serialize(TextWriter stm, object value)
		{
			XmlTextWriter writer = new XmlTextWriter(stm);
			writer.Formatting = Formatting.Indented;
			writer.WriteStartDocument();
			// The root element is named by the short type name. Deserialize does not check this
			// name when reading.
			writer.WriteStartElement(_T.Name);
			Serialize(writer, value);
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		/// <summary>
		/// Serializes the object to an XmlWriter.
		/// </summary>
		/// <param name="writer">The XmlWriter.</param>
		/// <param name="value">The value to serialize.</param>
		public void Serialize(XmlWriter writer, object value)
		{
			WriteObject(writer, value);
		}

		private void WriteObject(XmlWriter writer, object obj)
		{
			// Null is written as an attribute null="true" on the element already opened by the
			// caller.
			if (obj == null)
				writer.WriteAttributeString("null", "true");
			else
			{
				Type t = obj.GetType();

				// The order of these tests matters. String is also IEnumerable, so it has to be
				// matched before the collection branch. IPersistXml takes precedence over
				// everything.
				if (obj is IPersistXml)
					((IPersistXml) obj).Save(writer);
				else if (t.IsPrimitive || t.IsEnum || obj is string)
				{
					writer.WriteString(obj.ToString());
				}
				else if (obj is System.Drawing.Color)
					writer.WriteString(ColorToString((System.Drawing.Color) obj));
				else if (obj is Guid)
					writer.WriteString(((Guid) obj).ToString("B"));
				else if (obj is DateTime)
					writer.WriteString(((DateTime) obj).ToString("o"));
				else if (obj is IEnumerable)
				{
					// Each item's element is named by its runtime type's short Name. On reading,
					// that name is resolved against the namespace of the collection's type (or its
					// first generic argument) or this serializer's namespace.
					IEnumerator e = ((IEnumerable) obj).GetEnumerator();
					while (e.MoveNext())
					{
						// A null item has no type of its own and is written as a null Object.
						t = e.Current == null ? typeof(object) : e.Current.GetType();
						writer.WriteStartElement(t.Name);
						WriteObject(writer, e.Current);
						writer.WriteEndElement();
					}
				}
				else if (!t.IsPrimitive && HasMembers(t))
				{
					object[] attrs;
					string name;
					XmlPersistAttribute persist;
					object value;
					bool useAttrs;
					System.Reflection.FieldInfo[] fields;
					PropertyInfo[] properties;
					BindingFlags flags;

					// If the type carries XmlPersistAttribute, non-public members are included but
					// only marked members are written. Otherwise every public instance member is
					// written.
					useAttrs = (t.GetCustomAttributes(typeof(XmlPersistAttribute), true).Length > 0);
					flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;
					if (useAttrs)
						flags |= BindingFlags.NonPublic;
					properties = t.GetProperties(flags);

					foreach (PropertyInfo property in properties)
					{
						persist = null;
						name = property.Name;
						attrs = property.GetCustomAttributes(typeof(XmlPersistAttribute), true);
						if (attrs.Length > 0)
						{
							persist = (XmlPersistAttribute) attrs[0];
							if (!string.IsNullOrEmpty(persist.Name))
								name = persist.Name;
						}
						if (persist != null || !useAttrs)
						{
							value = property.GetValue(obj, null);

							// AsType conversion goes through Convert.ChangeType, so the value has
							// to be convertible to that type.
							if (persist != null && persist.AsType != null)
								value = Convert.ChangeType(value, persist.AsType);

							WriteValue(writer, name, value);
						}
					}

					// Properties are always written before fields.
					flags = BindingFlags.Instance | BindingFlags.Public;
					if (useAttrs)
						flags |= BindingFlags.NonPublic;
					fields = t.GetFields(flags);

					foreach (System.Reflection.FieldInfo field in fields)
					{
						persist = null;
						name = field.Name;
						attrs = field.GetCustomAttributes(typeof(XmlPersistAttribute), true);
						if (attrs.Length > 0)
						{
							persist = (XmlPersistAttribute) attrs[0];
							if (!string.IsNullOrEmpty(persist.Name))
								name = persist.Name;
						}
						if (persist != null || !useAttrs)
						{
							value = field.GetValue(obj);

							if (persist != null && persist.AsType != null)
								value = Convert.ChangeType(value, persist.AsType);

							WriteValue(writer, name, value);
						}
					}
				}
				else if (t.IsValueType)
					writer.WriteString(obj.ToString());
			}
		}

		private void WriteValue(XmlWriter writer, string name, object value)
		{
			writer.WriteStartElement(name);
			WriteObject(writer, value);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Deserializes an object from a stream of XML using the default constructor.
		/// </summary>
		/// <param name="stm">The stream to read from.</param>
		/// <returns>The deserialized object.</returns>
		public object Deserialize(TextReader stm)
		{
			ConstructorInfo constructor = _T.GetConstructor(new Type[] {});
			object obj = constructor.Invoke(null);
			Deserialize(stm, obj);
			return obj;
		}

		/// <summary>
		/// Deserializes an object from a stream of XML into the given object.
		/// </summary>
		/// <param name="stm">The stream to read from.</param>
		/// <param name="value">The value to deserialize into.</param>
		public void Deserialize(TextReader stm, object value)
		{
			XmlTextReader reader = new XmlTextReader(stm);
			// With no resolver, external DTDs and entities are never fetched while reading.
			reader.XmlResolver = null;
			// Skips an XML declaration so the following search starts at the root element.
			reader.Read();
			if (reader.NodeType == XmlNodeType.XmlDeclaration)
				reader.Skip();
			Deserialize(reader, value);
		}

		/// <summary>
		/// Deserializes an object from an XmlReader using the default constructor.
		/// </summary>
		/// <param name="reader">The XmlReader to read from.</param>
		/// <returns>The deserialized object.</returns>
		public object Deserialize(XmlReader reader)
		{
			// Activator also makes structs such as Size, which have no parameterless constructor.
			object obj = Activator.CreateInstance(_T);
			Deserialize(reader, obj);
			return obj;
		}

		/// <summary>
		/// Deserializes an object from an XmlReader into the given object.
		/// </summary>
		/// <param name="reader">The XmlReader to read from.</param>
		/// <param name="value">The value to deserialize into.</param>
		public void Deserialize(XmlReader reader, object value)
		{
			// skip whitespace
			while (!reader.EOF && reader.NodeType != XmlNodeType.Element)
				reader.Skip();

			if (!reader.EOF)
				ReadObject(reader.ReadSubtree(), value);
		}

		/// <summary>
		/// Reads the value from the reader into an object.
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="value"></param>
		private void ReadObject(XmlReader reader, object value)
		{
			MemberInfo member;
			string ns;
			Type type, t;
			object obj;
			string name, typeName;
			XmlReader child;

			// For a generic type, item names are resolved in the namespace of the first generic
			// argument. For example, a list of Foo.Bar.Layer resolves "Layer" as Foo.Bar.Layer.
			t = value.GetType();
			if (t.IsGenericType)
			{
				Type[] genericArguments = t.GetGenericArguments();
				ns = genericArguments[0].Namespace;
			}
			else
				ns = t.Namespace;

			if (reader.NodeType == XmlNodeType.None)
				reader.Read();
			// Consumes the object's own start tag, so the loop only sees its children.
			reader.ReadStartElement();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					// IPersistXml objects read their own children from the current reader
					// position.
					if (value is IPersistXml)
						((IPersistXml) value).Load(reader);
					else
					{
						child = reader.ReadSubtree();
						child.Read(); // move into the subtree

						name = child.Name;

						if (value is IEnumerable)
						{
							if (name.IndexOf(".") < 0)
								typeName = ns + "." + name;
							else
								typeName = name;

							// Lookup is by full type name in the executing assembly, then by the
							// collection's own item type, which also finds strings, numbers and
							// types of other assemblies. Elements whose type cannot be created are
							// skipped without error.
							obj = CreateInstance(typeName);
							if (obj == null && name.IndexOf(".") < 0)
							{
								typeName = this.GetType().Namespace + "." + name;
								obj = CreateInstance(typeName);
							}
							type = t.IsGenericType ? t.GetGenericArguments()[0] : null;
							if (obj == null && type != null && type.Name == name)
							{
								if (type.IsPrimitive || type == typeof(string))
									AddToCollection(value, MakePrimitive(type, child.ReadString()));
								else
									obj = CreateInstance(type);
							}

							if (obj != null)
							{
								ReadObject(child, obj);
								AddToCollection(value, obj);
							}
						}
						else
						{
							// Only writable properties are matched, by member name or by the
							// attribute's Name. Fields are tried only if no property matches.
							member = GetProperty(t, name, true, false);
							if (member == null) member = GetField(t, name);

							if (member != null)
							{
								type = GetMemberType(member);

								if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime))
									SetStringValue(member, value, child.ReadString());
								else if (type == typeof(System.Drawing.Color))
								{
									// A malformed color or GUID leaves the member unchanged.
									try
									{
										SetValue(member, value, ParseColor(child.ReadString()));
									}
									catch (Exception)
									{
									}
								}
								else if (type == typeof(Guid))
								{
									try
									{
										SetValue(member, value, new Guid(child.ReadString()));
									}
									catch (Exception)
									{
									}
								}
								else if (HasMembers(type))
								{
									// A fresh instance is used when a parameterless constructor
									// exists. Otherwise the member's current value is filled in
									// place and assigned back.
									obj = CreateInstance(type);
									if (obj == null)
										obj = (object) GetValue(member, value);
									ReadObject(child, obj);
									SetValue(member, value, obj);
								}
								else if (type.IsValueType)
									SetStringValue(member, value, child.ReadString());
							}
						}
						// Closing the subtree reader moves the parent past this child element, so
						// the Read below lands on the next sibling.
						child.Close();
					}
				}

				reader.Read();
			}
		}

		/// <summary>
		/// Makes a primitive type.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		private object MakePrimitive(Type type, string value)
		{
			if (type.IsEnum)
				return Enum.Parse(type, value);
			return Convert.ChangeType(value, type);
		}

		/// <summary>
		/// Sets a member with the given (string) primitive value by converting to the correct type and calling SetValue.
		/// </summary>
		/// <param name="member"></param>
		/// <param name="host"></param>
		/// <param name="value"></param>
		private void SetStringValue(MemberInfo member, object host, string value)
		{
			// The target type honours AsType, mirroring the conversion done when writing.
			SetValue(member, host, MakePrimitive(GetSerializeType(member), value));
		}

		/// <summary>
		/// Sets the value of a property or field.
		/// </summary>
		/// <param name="member"></param>
		/// <param name="host"></param>
		/// <param name="value"></param>
		private void SetValue(MemberInfo member, object host, object value)
		{
			if (member is PropertyInfo)
				((PropertyInfo) member).SetValue(host, value, null);
			else if (member is System.Reflection.FieldInfo)
				((System.Reflection.FieldInfo) member).SetValue(host, value);
		}

		/// <summary>
		/// Gets the value of a member (property or field).
		/// </summary>
		/// <param name="member"></param>
		/// <param name="host"></param>
		/// <returns></returns>
		private object GetValue(MemberInfo member, object host)
		{
			if (member is PropertyInfo)
				return ((PropertyInfo) member).GetValue(host, null);
			else if (member is System.Reflection.FieldInfo)
				return ((System.Reflection.FieldInfo) member).GetValue(host);
			else
				throw new ArgumentException("Member must be a property or field.");
		}

		/// <summary>
		/// Adds an item to a collection through the parameterless Add method.
		/// </summary>
		/// <param name="host"></param>
		/// <param name="item"></param>
		private void AddToCollection(object host, object item)
		{
			Type t = host.GetType();

			// The item is passed as the single argument to the first method named Add.
			MethodInfo method = t.GetMethod("Add");
			if (method != null)
				method.Invoke(host, new object[] {item});
		}

		/// <summary>
		/// Creates an instance of the given type, invoking the parameterless constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		private object CreateInstance(Type type)
		{
			ConstructorInfo constructor = type.GetConstructor(new Type[] {});
			if (constructor != null)
				return constructor.Invoke(null);
			else
				return null;
		}

		/// <summary>
		/// Creates an instance of the assembly qualified type name.
		/// </summary>
		/// <param name="typeName">The assembly qualified type name.</param>
		/// <returns>The instance of the type.</returns>
		private object CreateInstance(string typeName)
		{
			// Returns null when no type with that full name exists in this assembly.
			return Assembly.GetExecutingAssembly().CreateInstance(typeName);
		}

		/// <summary>
		/// Gets the type as which the member should be serialized.
		/// </summary>
		/// <param name="member"></param>
		/// <returns></returns>
		private Type GetSerializeType(MemberInfo member)
		{
			object[] attrs = member.GetCustomAttributes(typeof(XmlPersistAttribute), true);
			if (attrs.Length > 0 && ((XmlPersistAttribute) attrs[0]).AsType != null)
				return ((XmlPersistAttribute) attrs[0]).AsType;
			return GetMemberType(member);
		}

		/// <summary>
		/// Gets the type from the given member.
		/// </summary>
		/// <param name="member"></param>
		/// <returns></returns>
		private Type GetMemberType(MemberInfo member)
		{
			if (member is PropertyInfo)
				return ((PropertyInfo) member).PropertyType;
			else if (member is System.Reflection.FieldInfo)
				return ((System.Reflection.FieldInfo) member).FieldType;
			else
				return null;
		}

		/// <summary>
		/// Gets a property by name.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		private PropertyInfo GetProperty(Type type, string name, bool setProperty, bool getProperty)
		{
			PropertyInfo[] properties;
			object[] attrs;

			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
			if (HasXmlPersistAttribute(type))
				flags |= BindingFlags.NonPublic;

			properties = type.GetProperties(flags);
			foreach (PropertyInfo property in properties)
			{
				if (setProperty && !property.CanWrite)
					continue;
				if (getProperty && !property.CanRead)
					continue;

				if (property.Name == name)
					return property;
				else
				{
					attrs = property.GetCustomAttributes(typeof(XmlPersistAttribute), true);
					if (attrs.Length > 0 && ((XmlPersistAttribute) attrs[0]).Name == name)
						return property;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets a field by name.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		private System.Reflection.FieldInfo GetField(Type type, string name)
		{
			System.Reflection.FieldInfo[] fields;
			object[] attrs;

			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
			if (HasXmlPersistAttribute(type))
				flags |= BindingFlags.NonPublic;

			fields = type.GetFields(flags);
			foreach (System.Reflection.FieldInfo field in fields)
			{
				if (field.Name == name)
					return field;
				else
				{
					attrs = field.GetCustomAttributes(typeof(XmlPersistAttribute), true);
					if (attrs.Length > 0 && ((XmlPersistAttribute) attrs[0]).Name == name)
						return field;
				}
			}
			return null;
		}


		/// <summary>
		/// Return true if the type has an XmlPersistAttribute.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		private bool HasXmlPersistAttribute(Type type)
		{
			return type.GetCustomAttributes(typeof(XmlPersistAttribute), true).Length > 0;
		}

		/// <summary>
		/// Returns true if the type has at least one field or property.
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		private bool HasMembers(Type t)
		{
			// Non-public members count too, so nearly every class type takes the member-by-member
			// path.
			return t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Length > 0
					   || t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Length > 0;
		}

		/// <summary>
		///	Parses the color from a string.
		/// </summary>
		private System.Drawing.Color ParseColor(string str)
		{
			// The comma form is "R,G,B" or "R,G,B,A", with alpha last to match ColorToString. For
			// example, "255,0,0,128" gives red at alpha 128. Any other piece count or an
			// unparsable number yields White.
			if (str.IndexOf(",") >= 0)
			{
				string[] pieces = str.Trim().Split(',');

				try
				{
					if (pieces.Length == 3)
						return System.Drawing.Color.FromArgb(int.Parse(pieces[0]),
															 int.Parse(pieces[1]), int.Parse(pieces[2]));
					else if (pieces.Length == 4)
						return System.Drawing.Color.FromArgb(int.Parse(pieces[3]), int.Parse(pieces[0]), int.Parse(pieces[1]),
															 int.Parse(pieces[2]));
				}
				catch (Exception)
				{
				}
				return System.Drawing.Color.White;
			}
			else
			{
				// Without commas, the text is read as a packed ARGB integer.
				return System.Drawing.Color.FromArgb(int.Parse(str));
			}
		}

		/// <summary>
		///	Returns the color as a string.
		/// </summary>
		private string ColorToString(System.Drawing.Color color)
		{
			// A color with alpha 0 is written as three pieces, which read back through
			// FromArgb(r,g,b) as fully opaque.
			if (color.A != 0)
			{
				return string.Format("{0},{1},{2},{3}", color.R, color.G, color.B, color.A);
			}
			else
			{
				return string.Format("{0},{1},{2}", color.R, color.G, color.B);
			}
		}
	}

	/// <summary>
	/// Constains static helper methods to serialize to/from files and strings.
	/// </summary>
	public abstract class XmlSerialize
	{
		/// <summary>
		/// Saves an object to a file.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="value"></param>
		public static void SaveToFile(string filename, object value)
		{
			// An existing file is overwritten.
			TextWriter writer = new StreamWriter(filename);
			XmlSerializer serializer = new XmlSerializer(value.GetType());
			serializer.Serialize(writer, value);
			writer.Close();
		}

		/// <summary>
		/// Loads an object of a given type from a file.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public static object LoadFromFile(string filename, Type type)
		{
			TextReader reader = new StreamReader(filename);
			XmlSerializer serializer = new XmlSerializer(type);
			object value = serializer.Deserialize(reader);
			reader.Close();
			return value;
		}

		/// <summary>
		/// Loads the value of an object from a file.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="obj"></param>
		public static void LoadFromFile(string filename, object obj)
		{
			TextReader reader = new StreamReader(filename);
			XmlSerializer serializer = new XmlSerializer(obj.GetType());
			serializer.Deserialize(reader, obj);
			reader.Close();
		}

		/// <summary>
		/// Returns the object as an XML string.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string SaveToXml(object value)
		{
			StringWriter writer = new StringWriter();
			XmlSerializer serializer = new XmlSerializer(value.GetType());
			serializer.Serialize(writer, value);
			// The string includes the XML declaration, which names the StringWriter's UTF-16
			// encoding.
			return writer.ToString();
		}

		/// <summary>
		/// Loads an object from an XML string.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="xml"></param>
		public static void LoadFromXml(object value, string xml)
		{
			// Fills the supplied object; no new instance is created.
			StringReader reader = new StringReader(xml);
			XmlSerializer serializer = new XmlSerializer(value.GetType());
			serializer.Deserialize(reader, value);
		}

	}
}
