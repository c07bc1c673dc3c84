// Stand-in for the GIS host's API (ADF base classes and component categories), written from the add-in's callers.
using System.Collections.Generic;
using System.Drawing;

namespace ESRI.ArcGIS.ADF.BaseClasses
{
  // A command as the host polls it: caption, name, category, texts, bitmap, help, Enabled, Checked.
  public abstract class BaseCommand
  {
    protected string m_caption;
    protected string m_name;
    protected string m_category;
    protected string m_toolTip;
    protected string m_message;
    protected string m_helpFile;
    protected int m_helpID;
    protected Bitmap m_bitmap;
    protected bool m_enabled = true;
    protected bool m_checked;

    public virtual string Caption { get { return m_caption; } }
    public virtual string Name { get { return m_name; } }
    public virtual string Category { get { return m_category; } }
    public virtual string Tooltip { get { return m_toolTip; } }
    public virtual string Message { get { return m_message; } }
    public virtual string HelpFile { get { return m_helpFile; } }
    public virtual int HelpContextID { get { return m_helpID; } }
    public virtual Bitmap Bitmap { get { return m_bitmap; } }
    public virtual bool Enabled { get { return m_enabled; } }
    public virtual bool Checked { get { return m_checked; } }

    public virtual void OnCreate(object hook)
    {
    }

    public virtual void OnClick()
    {
    }
  }

  public class BarItem
  {
    internal BarItem(string progId, bool beginGroup)
    {
      ProgId = progId;
      BeginGroup = beginGroup;
    }

    public string ProgId { get; private set; }
    public bool BeginGroup { get; private set; }
  }

  // The items of a menu or toolbar by ProgId; BeginGroup puts a separator before the next item.
  public abstract class BaseCommandBar
  {
    protected string m_barID;
    protected string m_barCaption;
    private readonly List<BarItem> _items = new List<BarItem>();
    private bool _group;

    public string Name { get { return m_barID; } }
    public string Caption { get { return m_barCaption; } }
    public IList<BarItem> Items { get { return _items.AsReadOnly(); } }

    public void AddItem(string progID)
    {
      _items.Add(new BarItem(progID, _group));
      _group = false;
    }

    public void BeginGroup()
    {
      _group = true;
    }
  }

  public abstract class BaseMenu : BaseCommandBar
  {
  }

  public abstract class BaseToolbar : BaseCommandBar
  {
  }
}

namespace ESRI.ArcGIS.ADF.CATIDs
{
  // Each category records the registry keys its classes were registered with (as a
  // [ComRegisterFunction] receives them).
  internal static class Category
  {
    /// <summary>
    /// Unlike the library's category classes, which write the category under the class's key in the
    /// registry, these only keep regKey in a static list; registering a key twice keeps it once,
    /// and Unregister removes it if present.
    /// </summary>
    public static void Add(List<string> keys, string regKey)
    {
      if (!keys.Contains(regKey))
      {
        keys.Add(regKey);
      }
    }
  }

  public static class MxCommandBars
  {
    public static readonly List<string> Registered = new List<string>();
    public static void Register(string regKey) { Category.Add(Registered, regKey); }
    public static void Unregister(string regKey) { Registered.Remove(regKey); }
  }

  public static class MxCommands
  {
    public static readonly List<string> Registered = new List<string>();
    public static void Register(string regKey) { Category.Add(Registered, regKey); }
    public static void Unregister(string regKey) { Registered.Remove(regKey); }
  }

  public static class MxExtension
  {
    public static readonly List<string> Registered = new List<string>();
    public static void Register(string regKey) { Category.Add(Registered, regKey); }
    public static void Unregister(string regKey) { Registered.Remove(regKey); }
  }
}
