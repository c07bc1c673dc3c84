// A stand-in for the GIS desktop host: the application object the add-in is given. It does the
// add-in's COM registration, creates its extensions and command items by CLSID or ProgId, and
// runs the extensions' life cycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;

namespace HostStandIn
{
  public class HostApplication : IApplication, ICommandBars
  {
    // The assembly the installer registers.
    public const string AddInAssembly = "ZalroFen.MxExtension";

    private readonly Dictionary<Guid, Type> _byClsid = new Dictionary<Guid, Type>();
    private readonly Dictionary<string, Type> _byProgId = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<Type, object> _items = new Dictionary<Type, object>();

    public HostApplication()
    {
      Doc = new MxDocument(this);
      Display = new ScreenDisplayClass();
    }

    public MxDocument Doc { get; private set; }
    public ScreenDisplayClass Display { get; private set; }
    public Control Window { get; set; }
    public List<IExtension> Extensions { get; } = new List<IExtension>();
    public List<BaseCommandBar> Bars { get; } = new List<BaseCommandBar>();

    // Raised when a map asks to be redrawn.
    public event Action<IMap> ViewInvalidated;

    public IDocument Document
    {
      get { return Doc; }
    }

    public int hWnd
    {
      get { return Window == null ? 0 : Window.Handle.ToInt32(); }
    }

    // The commands of the MxCommands category.
    public IEnumerable<BaseCommand> Commands
    {
      get { return Category(MxCommands.Registered).Select(t => GetItem(t)).OfType<BaseCommand>(); }
    }

    // Registers the add-in's classes as COM registration would, creates the extensions of the
    // MxExtension category and starts them, offers the bars of MxCommandBars, then opens the
    // document, or a new one.
    public void Start(string documentPath)
    {
      foreach (Type type in Assembly.Load(AddInAssembly).GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract))
      {
        GuidAttribute guid = (GuidAttribute)Attribute.GetCustomAttribute(type, typeof(GuidAttribute), false);
        if (guid == null)
        {
          continue;
        }
        Guid clsid = new Guid(guid.Value);
        _byClsid[clsid] = type;
        ProgIdAttribute progId = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute), false);
        if (progId != null)
        {
          _byProgId[progId.Value] = type;
        }
        foreach (MethodInfo register in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
          .Where(m => m.IsDefined(typeof(ComRegisterFunctionAttribute), false)))
        {
          register.Invoke(null, new object[] { @"HKEY_CLASSES_ROOT\CLSID\" + clsid.ToString("B").ToUpperInvariant() });
        }
      }
      foreach (Type type in Category(MxExtension.Registered))
      {
        IExtension extension = (IExtension)Activator.CreateInstance(type);
        Extensions.Add(extension);
        if (extension is IExtensionConfig)
        {
          // As if ticked in Customize > Extensions at an earlier session.
          ((IExtensionConfig)extension).State = esriExtensionState.esriESEnabled;
        }
      }
      Bars.AddRange(Category(MxCommandBars.Registered).Select(t => GetItem(t)).OfType<BaseCommandBar>());
      object app = this;
      foreach (IExtension extension in Extensions)
      {
        extension.Startup(ref app);
      }
      if (documentPath != null)
      {
        try
        {
          Doc.Open(documentPath);
          return;
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("Cannot open " + documentPath + ": " + ex.Message);
        }
      }
      Doc.New();
    }

    public void Exit()
    {
      foreach (IExtension extension in Extensions)
      {
        extension.Shutdown();
      }
    }

    // The classes a category recorded, from the CLSID at the end of each registry key.
    private IEnumerable<Type> Category(List<string> registered)
    {
      return registered.Select(key => FindClass(key.Substring(key.LastIndexOf('\\') + 1))).Where(t => t != null).ToList();
    }

    // A class of the add-in by CLSID ("{...}") or ProgId; null when there is none.
    public Type FindClass(string id)
    {
      Type type;
      Guid clsid;
      if (Guid.TryParse(id, out clsid) ? _byClsid.TryGetValue(clsid, out type) : _byProgId.TryGetValue(id, out type))
      {
        return type;
      }
      return null;
    }

    // A command or command bar, created once; a command gets OnCreate with the application.
    public object GetItem(string id)
    {
      Type type = FindClass(id);
      return type == null ? null : GetItem(type);
    }

    private object GetItem(Type type)
    {
      object item;
      if (!_items.TryGetValue(type, out item))
      {
        item = Activator.CreateInstance(type);
        _items[type] = item;
        if (item is BaseCommand)
        {
          ((BaseCommand)item).OnCreate(this);
        }
      }
      return item;
    }

    public IExtension FindExtensionByCLSID(UID extensionCLSID)
    {
      Type type = FindClass(Convert.ToString(extensionCLSID.Value));
      return Extensions.FirstOrDefault(e => e.GetType() == type);
    }

    public ICommandItem Find(object identifier, bool noRecurse, bool noCreate)
    {
      Type type = FindClass(Convert.ToString(identifier is IUID ? ((IUID)identifier).Value : identifier));
      if (type == null || !typeof(BaseCommand).IsAssignableFrom(type) || (noCreate && !_items.ContainsKey(type)))
      {
        return null;
      }
      return new CommandItem((BaseCommand)GetItem(type));
    }

    public MapClass NewMap(string name)
    {
      MapClass map = new MapClass { Name = name, ScreenDisplay = Display };
      map.RefreshRequested += (s, e) => ViewInvalidated?.Invoke(map);
      return map;
    }

    // Runs a command as a click does: only while it is enabled.
    public static bool Click(BaseCommand command)
    {
      if (!IsEnabled(command))
      {
        return false;
      }
      command.OnClick();
      return true;
    }

    public static bool IsEnabled(BaseCommand command)
    {
      try
      {
        return command.Enabled;
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine(command.GetType().Name + ".Enabled: " + ex.Message);
        return false;
      }
    }

    private class CommandItem : ICommandItem
    {
      private readonly BaseCommand _command;

      public CommandItem(BaseCommand command)
      {
        _command = command;
      }

      public void Execute()
      {
        Click(_command);
      }
    }
  }
}
