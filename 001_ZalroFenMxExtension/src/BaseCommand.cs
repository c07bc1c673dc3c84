/*
 * Base class for the extension's ArcMap commands. OnCreate stores the hook as the application, and
 * MapDocument, AppWindow and the extension lookups all read that stored reference, so OnCreate
 * must run before them. Enabled fetches the extension instance for the application and checks its
 * state, then its license, then, only when _requireLayers is set, whether any map holds a layer.
 * GetSceneSettings and HasSceneSettings read the extension's current scene, and GetSceneSettings
 * can create one on request. Subclasses set their caption and name fields and may set
 * _requireLayers.
 */
#region // Using statements for ESRI DLLs
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
#endregion
using System.Diagnostics;
using System.Windows.Forms;

namespace ZalroFen.MxExtension
{
  /// <summary>
  /// All commands are derived from this class
  /// </summary>
  public class BaseCommand : ESRI.ArcGIS.ADF.BaseClasses.BaseCommand
  {
    protected string _Category = "ZalroFen";
    protected IApplication _App;
    protected string _helpFile = "Scenario_3D_WhatsThis.hlp";
    protected bool _requireLayers;

    #region PROPERTIES

    public override void OnCreate(object hook)
    {
      // The as-cast yields null for a hook that is not an IApplication; MapDocument dereferences
      // _App directly and needs a real application here.
      _App = hook as IApplication;
    }

    public override string Category { [DebuggerStepThrough]get { return _Category; } }

    public override bool Enabled
    {
      get
      {
        ZalroFenExtension ext = GetS3DExtension();
        // A disabled extension turns the command off before the license is even checked.
        if ((ext != null) && (ext.State == esriExtensionState.esriESDisabled))
        {
          return false;
        }

        if ((ext != null) && (ext.HasLicense()))
        {
          // One map with at least one layer is enough; a document with no maps, or only maps with
          // zero layers, gives false.
          if (_requireLayers)
          {
            foreach (IMap map in ArcUtil.GetMaps(MapDocument))
            {
              if (map.LayerCount > 0)
              {
                Log.WriteLine("Enabled, layer found.");
                return true;
              }
            }
            Log.WriteLine("Enabled = false, no maps with layers.");
            return false;
          }
          Log.WriteLine("Enabled, no layers required.");
          return true;
        }
        if (ext != null)
        {
          Log.WriteLine("Enabled = false, S3D not licensed.");
          return false;
        }
        Log.WriteLine("Enabled = false, S3D extension not found.");
        return false;
      }
    }

    protected IApplication Application { [DebuggerStepThrough]get { return _App; } }

    protected IWin32Window AppWindow
    {
      [DebuggerStepThrough]
      get
      {
        if (_App == null)
        {
          // With no application stored, the owner is a wrapper around handle 0 rather than null,
          // so dialogs still receive an owner object.
          return new Win32Window(0);
        }
        return new Win32Window(_App.hWnd);
      }
    }

    protected IMxDocument MapDocument { [DebuggerStepThrough]get { return _App.Document as IMxDocument; } }
    #endregion

    /// <summary>
    /// Returns the extension's current scene. When there is none, it creates one only if
    /// addIfMissing is true and otherwise returns null; a missing extension also returns null.
    /// </summary>
    protected ExportScene GetSceneSettings(bool addIfMissing)
    {
      ExportScene scene = null;
      ZalroFenExtension extension = ZalroFenExtension.GetInstance(_App);
      if (extension != null)
      {
        scene = extension.Scene;
        if (scene == null)
        {
          if (addIfMissing)
          {
            scene = extension.CreateScene();
          }
        }
      }
      return scene;
    }

    protected ZalroFenExtension GetS3DExtension()
    {
      return ZalroFenExtension.GetInstance(_App);
    }

    protected bool HasSceneSettings
    {
        // Passes false, so asking the question never creates a scene as a side effect.
        get { return (GetSceneSettings(false)) != null; }
    }

    public virtual string HelpFile { get { return _helpFile; } }
  }
}
