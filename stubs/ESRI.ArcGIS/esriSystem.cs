// Stand-in for the GIS host's API (esriSystem), written from the add-in's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace ESRI.ArcGIS.esriSystem
{
  public struct _ULARGE_INTEGER
  {
    public ulong QuadPart;
  }

  public enum esriExtensionState
  {
    esriESEnabled = 1,
    esriESDisabled = 2,
    esriESUnavailable = 4
  }

  public enum esriUnits
  {
    esriUnknownUnits = 0,
    esriFeet = 3,
    esriMeters = 9,
    esriDecimalDegrees = 10
  }

  public enum esriDrawPhase
  {
    esriDPGeography = 1
  }

  // What a drawing is told to stop by; the stand-in's drawings run to their end.
  public interface ITrackCancel
  {
  }

  public interface IClone
  {
    IClone Clone();
  }

  public interface IExtension
  {
    string Name { get; }
    void Startup(ref object initializationData);
    void Shutdown();
  }

  public interface IExtensionConfig
  {
    string ProductName { get; }
    string Description { get; }
    esriExtensionState State { get; set; }
  }

  public interface IPersist
  {
    void GetClassID(out Guid pClassID);
  }

  public interface IPersistStream : IPersist
  {
    new void GetClassID(out Guid pClassID);
    void IsDirty();
    void Load(IStream pstm);
    void Save(IStream pstm, int fClearDirty);
    void GetSizeMax(out _ULARGE_INTEGER pcbSize);
  }

  public interface IStream
  {
    void Read(byte[] pv, int cb, out int pcbRead);
    void Write(byte[] pv, int cb, out int pcbWritten);
  }

  public interface IName
  {
  }

  public interface IPropertySet
  {
    int Count { get; }
    void SetProperty(string Name, object Value);
    object GetProperty(string Name);
    void GetAllProperties(out object names, out object values);
  }

  public interface IUID
  {
    object Value { get; set; }
  }

  [ComImport, Guid("3f1c7a52-0b5e-4d07-9a51-6c2e8d4b7f10"), CoClass(typeof(UIDClass))]
  public interface UID : IUID
  {
  }

  public class UIDClass : UID
  {
    public object Value { get; set; }
  }

  // An IStream over a .NET stream, for the host to save and load persisted objects.
  public class StreamAdapter : IStream
  {
    public StreamAdapter(Stream stream)
    {
      BaseStream = stream;
    }

    public Stream BaseStream { get; private set; }

    public void Read(byte[] pv, int cb, out int pcbRead)
    {
      pcbRead = 0;
      int n;
      while (pcbRead < cb && (n = BaseStream.Read(pv, pcbRead, cb - pcbRead)) > 0)
      {
        pcbRead += n;
      }
    }

    public void Write(byte[] pv, int cb, out int pcbWritten)
    {
      BaseStream.Write(pv, 0, cb);
      pcbWritten = cb;
    }
  }

  // Names are case-insensitive and keep their first order; values are primitives, strings, Guids,
  // DBNull or nested property sets, persisted as one length-prefixed block.
  public class PropertySetClass : IPropertySet, IPersistStream
  {
    private const byte GuidTag = 100, SetTag = 101;
    private static readonly Guid ClassId = new Guid("8d3e5b1a-6f47-4c2b-9e0d-2a7c4f1b3e65");
    private readonly List<string> _names = new List<string>();
    private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

    public int Count
    {
      get { return _names.Count; }
    }

    public void SetProperty(string Name, object Value)
    {
      if (!_values.ContainsKey(Name))
      {
        _names.Add(Name);
      }
      _values[Name] = Value;
    }

    public object GetProperty(string Name)
    {
      object value;
      return _values.TryGetValue(Name, out value) ? value : null;
    }

    public void GetAllProperties(out object names, out object values)
    {
      object[] n = new object[_names.Count];
      object[] v = new object[_names.Count];
      for (int i = 0; i < n.Length; i++)
      {
        n[i] = _names[i];
        v[i] = _values[_names[i]];
      }
      names = n;
      values = v;
    }

    public void GetClassID(out Guid pClassID)
    {
      pClassID = ClassId;
    }

    public void IsDirty()
    {
    }

    public void GetSizeMax(out _ULARGE_INTEGER pcbSize)
    {
      pcbSize.QuadPart = (ulong)ToBytes().Length + 4;
    }

    public void Save(IStream pstm, int fClearDirty)
    {
      byte[] data = ToBytes();
      int written;
      pstm.Write(BitConverter.GetBytes(data.Length), 4, out written);
      pstm.Write(data, data.Length, out written);
    }

    public void Load(IStream pstm)
    {
      byte[] length = ReadExactly(pstm, 4);
      byte[] data = ReadExactly(pstm, BitConverter.ToInt32(length, 0));
      using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
      {
        Read(reader);
      }
    }

    private static byte[] ReadExactly(IStream pstm, int count)
    {
      byte[] buffer = new byte[count];
      int read;
      pstm.Read(buffer, count, out read);
      if (read != count)
      {
        throw new EndOfStreamException("The stream ends inside a property set.");
      }
      return buffer;
    }

    private byte[] ToBytes()
    {
      MemoryStream ms = new MemoryStream();
      using (BinaryWriter writer = new BinaryWriter(ms))
      {
        Write(writer);
      }
      return ms.ToArray();
    }

    private void Write(BinaryWriter writer)
    {
      writer.Write(_names.Count);
      foreach (string name in _names)
      {
        object value = _values[name];
        writer.Write(name);
        if (value is Guid)
        {
          writer.Write(GuidTag);
          writer.Write(((Guid)value).ToString());
        }
        else if (value is PropertySetClass)
        {
          writer.Write(SetTag);
          ((PropertySetClass)value).Write(writer);
        }
        else if (value == null || value is IConvertible)
        {
          TypeCode code = Convert.GetTypeCode(value);
          writer.Write((byte)code);
          if (code != TypeCode.Empty && code != TypeCode.DBNull)
          {
            writer.Write(ToText(value));
          }
        }
        else
        {
          throw new NotSupportedException("A property set cannot persist a value of type " + value.GetType());
        }
      }
    }

    private void Read(BinaryReader reader)
    {
      _names.Clear();
      _values.Clear();
      int count = reader.ReadInt32();
      for (int i = 0; i < count; i++)
      {
        string name = reader.ReadString();
        byte tag = reader.ReadByte();
        object value;
        if (tag == GuidTag)
        {
          value = new Guid(reader.ReadString());
        }
        else if (tag == SetTag)
        {
          PropertySetClass set = new PropertySetClass();
          set.Read(reader);
          value = set;
        }
        else if (tag == (byte)TypeCode.Empty)
        {
          value = null;
        }
        else if (tag == (byte)TypeCode.DBNull)
        {
          value = DBNull.Value;
        }
        else if (tag == (byte)TypeCode.DateTime)
        {
          value = DateTime.Parse(reader.ReadString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
        else
        {
          value = Convert.ChangeType(reader.ReadString(), (TypeCode)tag, CultureInfo.InvariantCulture);
        }
        SetProperty(name, value);
      }
    }

    private static string ToText(object value)
    {
      if (value is double)
      {
        return ((double)value).ToString("R", CultureInfo.InvariantCulture);
      }
      if (value is float)
      {
        return ((float)value).ToString("R", CultureInfo.InvariantCulture);
      }
      if (value is DateTime)
      {
        return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
      }
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }
  }
}
