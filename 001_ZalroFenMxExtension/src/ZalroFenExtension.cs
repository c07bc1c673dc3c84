/*
 * Connects an ArcMap document to an external 3D viewer and keeps the two in sync through a
 * ZalroFenMessenger. Startup stores the application, starts the messenger listening and hooks
 * document events. Load restores the scene, link flag and view cone from a persisted property set,
 * and Save writes them back. Messages from the viewer change the active map, layer visibility,
 * selection and the view cone; document events send the same kinds of change back.
 * _ignoreDocumentEvents stops the viewer's own changes from being echoed to it. A second extension
 * found by CLSID supplies analysis events; elements collected between BeforeUpdates and
 * AfterUpdates drive a partial re-export of the affected layers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using Microsoft.Win32;
using ESRI.ArcGIS.Geometry;
using ZalroFen.Shared;
using System.IO;
using System.Reflection;

namespace ZalroFen.MxExtension
{
    [ComVisible(true), Guid(ClassId), ProgId(ProgId)]
    public partial class ZalroFenExtension : IExtension, IExtensionConfig, IPersistStream, IZalroFenMessengerParent
    {
        #region Class data
        /// <summary>
        /// Used three ways: in the Guid attribute for COM registration, in GetClassID for
        /// persistence, and, wrapped in braces, by GetInstance to look the extension up by CLSID.
        /// </summary>
        public const string ClassId = "c3271ab2-850c-40d8-80c4-37395842c6c8";
        public const string ProgId = "ZalroFen.MxExtension.ZalroFenExtension";

        /// <summary>
        /// Persisted through IPersistStream. Save and Load use the keys "Scene", "LinkWithViewer"
        /// and "ViewCone".
        /// </summary>
        private PropertySet _props;
        private IApplication _app;
        /// <summary>
        /// Can be null after Document_NewDocument, so every handler that uses it checks for null
        /// first.
        /// </summary>
        private ExportScene _scene;
        /// <summary>
        /// Created in the constructor, but it only listens once Startup has run. Shutdown sets it
        /// to null, and the send paths check for that.
        /// </summary>
        private ZalroFenMessenger _viewerMessenger = null;
        private bool _linkWithViewer = true;
        /// <summary>
        /// Load sets this when the stream held a scene. Document_OpenDocument then keeps that scene
        /// instead of calling CreateScene, and clears the flag for the next document.
        /// </summary>
        private bool _loadedScene = false;
        private License _license = null;
        private ViewCone _viewCone = null;
        /// <summary>
        /// Each viewer handler checks InvokeRequired and, if it is true, re-invokes itself through
        /// this object before touching ArcMap.
        /// </summary>
        private UIInvoker _invoker = new UIInvoker();
        /// <summary>
        /// Set to true while a change from the viewer is being applied to ArcMap.
        /// ActiveView_ContentsChanged and ActiveView_FocusMapChanged then skip sending that change
        /// back to the viewer.
        /// </summary>
        private bool _ignoreDocumentEvents = false;
        /// <summary>
        /// Read by the selection code: ShowViewerSelection refreshes it, and SendSelectionToViewer
        /// and GetLayer take its FocusMap.
        /// </summary>
        private IActiveView _activeView = null;
        /// <summary>
        /// Holds the last known Visible value of each layer. UpdateLayerVisibility compares each
        /// layer against it to spot changes.
        /// </summary>
        private Dictionary<ILayer, bool> _layerVisible = new Dictionary<ILayer, bool>();
        #endregion

        #region COM Registration Function(s)
        [ComRegisterFunction()]
        static void ComRegister(String regKey)
        {
            // Registers the class in the ArcMap extension component category, which is how ArcMap
            // discovers it.
            ESRI.ArcGIS.ADF.CATIDs.MxExtension.Register(regKey);
        }

        [ComUnregisterFunction()]
        static void ComUnregister(String regKey)
        {
            ESRI.ArcGIS.ADF.CATIDs.MxExtension.Unregister(regKey);
        }
        #endregion

        #region IExtension
        public string Description
        {
            get { return "Scenario 3D\r\nCopyright © Fenberia, LLC 2014\r\n\r\nScenario 3D Extension"; }
        }

        public string ProductName
        {
            get { return "Scenario 3D"; }
        }
        private esriExtensionState m_enableState;
        public esriExtensionState State
        {
            get
            {
                return m_enableState;
            }
            set
            {
                // The early return for a state that has not changed applies only once
                // m_enableState is nonzero. While it is still 0, every request goes on to the
                // switch.
                if (m_enableState != 0)
                {
                    if (value == m_enableState)
                    {
                        return;
                    }
                }

                esriExtensionState requestedState = value;
                // proceed with requested state change

                switch (requestedState)
                {
                    case esriExtensionState.esriESEnabled:
                        // figure out if I can enable. It's happening after being disabled
                        if (m_enableState == esriExtensionState.esriESUnavailable)
                        {
                            // Enabling from the Unavailable state is refused with a COMException,
                            // which ArcMap receives.
                            throw new COMException("Cannot enable extension");
                        }
                        m_enableState = StateCheck(true);
                        break;

                    // The value 0 is handled the same way as an explicit disable.
                    case 0:
                    case esriExtensionState.esriESDisabled:
                        esriExtensionState newState = StateCheck(false);
                        if (newState != m_enableState)
                        {
                            m_enableState = newState;
                        }
                        break;
                }  // switch 
            }
        }

        /// <summary>
        /// Maps the request straight to Enabled or Disabled. No licence or environment check takes
        /// place here.
        /// </summary>
        private esriExtensionState StateCheck(bool requestEnable)
        {
            return requestEnable ? esriExtensionState.esriESEnabled : esriExtensionState.esriESDisabled;
        }

        public static ZalroFenExtension GetInstance(IApplication app)
        {
            ESRI.ArcGIS.esriSystem.UID id = new UIDClass();
            // FindExtensionByCLSID expects the braced GUID string form.
            id.Value = "{" + ZalroFenExtension.ClassId + "}";
            return (ZalroFenExtension)app.FindExtensionByCLSID(id);
        }

        private IDocumentEvents_Event _documentEvents;
        public bool IsAnalysis
        {
            get
            {
                // Every read calls GetAnalysis again, which logs and looks up the registry and the
                // other extension each time.
                return GetAnalysis() != null;
            }
        }

        /// <summary>
        /// Finds the other extension and wraps its ActiveAnalysis property, typed against the
        /// interface in the assembly under that extension's install directory. Returns null if the
        /// extension is absent, if the analysis is null, or if anything throws. Exceptions are
        /// logged, and the "not found" message is logged after them too.
        /// </summary>
        public ObjectWrapper GetAnalysis()
        {
            Log.WriteLine("Checking for Scenario 360 Analysis.");
            try
            {
                string s360Path = GetS360Path();
                ObjectWrapper ext = GetS360Extension();
                if (!ObjectWrapper.IsNull(ext))
                {
                    // If GetS360Path returned an empty string, Path.Combine leaves only the bare
                    // assembly file name.
                    ObjectWrapper analysis = new ObjectWrapper(ext.GetProperty("ActiveAnalysis"), System.IO.Path.Combine(s360Path, "CommunityViz.Analysis.dll"), "CommunityViz.Analysis.ICVAnalysis");
                    Log.WriteLine("Scenario 360 Extension found.");
                    if (analysis.Null)
                    {
                        Log.WriteLine("\tNo analysis found.");
                        return null;
                    }
                    else
                    {
                        Log.WriteLine("\tAnalysis found.");
                        return analysis;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex);
            }
            Log.WriteLine("Scenario 360 Extension not found.");
            return null;
        }
        /// <summary>
        /// Looks the extension up by its fixed CLSID. Returns null when it is not loaded or when
        /// the lookup throws; the exception is logged.
        /// </summary>
        public ObjectWrapper GetS360Extension()
        {
            try
            {
                string s360Path = GetS360Path();
                ESRI.ArcGIS.esriSystem.UID uid = new ESRI.ArcGIS.esriSystem.UIDClass();
                uid.Value = "{417F924A-C77A-4E94-9EA7-D6DCA4116C9F}";
                ESRI.ArcGIS.esriSystem.IExtension ext = _app.FindExtensionByCLSID(uid);
                if (ext != null)
                {
                    ObjectWrapper extWrapper = new ObjectWrapper(ext, System.IO.Path.Combine(s360Path, "CommunityViz.MxExtension.dll"), "CommunityViz.MxExtension.MxExtension");
                    return extWrapper;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex);
            }
            return null;
        }


        /// <summary>
        /// Reads InstallDir from the native registry view first, then from the Wow6432Node view
        /// used by 32-bit installs. Returns an empty string if neither key exists or if reading
        /// fails. If the key exists but the value does not, GetValue returns null and so does this
        /// method.
        /// </summary>
        public string GetS360Path()
        {
            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CommunityViz\Scenario 360");
                if (regKey == null)
                {
                    regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\CommunityViz\Scenario 360");
                }
                if (regKey != null)
                {
                    return (string)regKey.GetValue("InstallDir");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex);
            }
            return "";
        }


        public string AnalysisPath
        {
            get
            {
                // Returns an empty string rather than null when no analysis is active.
                ObjectWrapper analysis = GetAnalysis();
                if (!ObjectWrapper.IsNull(analysis))
                {
                    return (string)analysis.GetProperty("Path");
                }
                return "";
            }
        }

        /// <summary>
        /// Validation runs once, and the License object is cached. Later calls only read its
        /// Status, so a licence that changes during the session is not picked up.
        /// </summary>
        public bool HasLicense()
        {
            if (_license == null)
            {
                _license = new License();
                Log.WriteLine("Validating license");
                LicenseStatus status = _license.Validate();
                Log.WriteLine("License status: " + status);
            }
            return _license.Status == LicenseStatus.Valid;
        }

        public ZalroFenExtension()
        {
            _scene = new ExportScene();
            _props = new PropertySet();
            // The messenger is created and wired up before _app exists. StartListen is deferred to
            // Startup.
            _viewerMessenger = new ZalroFenMessenger("27601");
            _viewerMessenger.ActiveMapChanged += new EventHandler<MapEventArgs>(Viewer_ActiveMapChanged);
            _viewerMessenger.LayerVisibilityChanged += new EventHandler<LayerEventArgs>(Viewer_LayerVisibilityChanged);
            _viewerMessenger.SettingChanged += new EventHandler<SettingEventArgs>(Viewer_SettingChanged);
            _viewerMessenger.ViewConeChanged += new EventHandler<ViewConeEventArgs>(Viewer_ViewConeChanged);
            _viewerMessenger.ClientDisconnected += new EventHandler(Viewer_ClientDisconnected);
            _viewerMessenger.MessageReceived += new EventHandler<MessageEventArgs>(Viewer_MessageReceived);
        }

        ~ZalroFenExtension()
        {
            // Shutdown also runs from the finalizer, which is why it tolerates a messenger that is
            // already null and ignores errors from Close.
            Shutdown();
        }

        public ExportScene Scene
        {
            [DebuggerStepThrough]
            get { return _scene; }
        }

        /// <summary>
        /// Replaces the current scene with a new one built from the open document. When an analysis
        /// is active, the description uses the last segment of the analysis path; for example,
        /// C:\Data\Plan gives "3D scene created from Plan".
        /// </summary>
        public ExportScene CreateScene()
        {
            _scene = new ExportScene();
            _scene.Initialize(MxDoc);
            try
            {
                if (IsAnalysis)
                {
                    _scene.Description = string.Format("3D scene created from {0}", System.IO.Path.GetFileName(Util.RemoveTrailingSlash(AnalysisPath)));
                }
            }
            catch
            { 
                //When called from Edit->Options->Scenario 3D Settings preview is clicked, MxDoc is apparently not correctly setup,
                //so this wll throw an exception.
            }
            return _scene;
        }
        public ZalroFenMessenger Messenger
        {
            [DebuggerStepThrough]
            get { return _viewerMessenger; }
        }

        public IWin32Window AppWindow
        {
            // Creates a new wrapper on each call. AppWindow serves as the owner for the export
            // progress window.
            get { return new Win32Window(_app.hWnd); }
        }

        /// <summary>
        /// Get or set whether loading a scene from the app automatically updates scene settings from the viewing app
        /// </summary>
        public bool LinkWithViewer
        {
            get { return _linkWithViewer; }
            // Sends the new value to the viewer under the "LinkViewer" key as "True" or "False",
            // which Viewer_SettingChanged parses back. It also marks the document dirty so that
            // Save persists the value.
            set
            {
                _linkWithViewer = value;
                _viewerMessenger.SendSettingChanged("LinkViewer", _linkWithViewer.ToString());
                ArcUtil.SetDocumentDirty(_app.Document);
            }
        }

        public bool ShowViewCone
        {
            get
            {
                // Reads false until Load has created a view cone. Before that point the setter is
                // ignored.
                return _viewCone != null && _viewCone.Enabled;
            }
            set
            {
                if (_viewCone != null)
                {
                    _viewCone.Enabled = value;
                    // Redraws the window immediately so that the change to the cone shows without
                    // waiting for a refresh.
                    MxDoc.ActiveView.ScreenDisplay.UpdateWindow();
                    ArcUtil.SetDocumentDirty(_app.Document);
                }
            }
        }

        /// <summary>
        /// Walks every layer of every map, including layers inside groups because get_Layers is
        /// called with recursive set to true. It creates an Export3DLayerExt where one is missing
        /// and numbers layers whose ID is still 0. Numbering starts at the scene's next free ID, or
        /// at 1 without a scene. For example, with a next ID of 5 and two unnumbered layers, they
        /// get 5 and 6; layers that already have an ID keep it.
        /// </summary>
        private void AddLayerExtensions()
        {
            int i;
            uint id = 0;
            if (_scene != null)
            {
                id = _scene.GetNextLayerID();
            }
            else
            {
                id = 1;
            }
            for (i = 0; i < MxDoc.Maps.Count; i++)
            {
                IMap map = MxDoc.Maps.get_Item(i);
                IEnumLayer enums = map.get_Layers(null, true);
                ILayer layer = enums.Next();
                while (layer != null)
                {
                    Export3DLayerExt ext = Export3DLayerExt.GetLayerExtension(layer, true);
                    if (ext != null)
                    {
                        if (ext.LayerID == 0)
                        {
                            ext.LayerID = id;
                            id++;
                        }
                        // Attaches export settings to the live layer object, either by building
                        // new settings or by re-pointing existing ones.
                        if (ext.ExportSettings == null)
                        {
                            ext.ExportSettings = new ExportLayer(layer);
                        }
                        else
                        {
                            ext.ExportSettings.Layer = layer;
                        }
                    }
                    layer = enums.Next();
                }
            }
        }

        /// <summary>
        /// Runs after Load. It re-points every stored ExportSettings at the layer object its
        /// extension is attached to, and it does not create any extensions (the second argument is
        /// false).
        /// </summary>
        private void InitLayerExtensions()
        {
            int i;
            for (i = 0; i < MxDoc.Maps.Count; i++)
            {
                IMap map = MxDoc.Maps.get_Item(i);
                IEnumLayer enums = map.get_Layers(null, true);
                ILayer layer = enums.Next();
                while (layer != null)
                {
                    Export3DLayerExt ext = Export3DLayerExt.GetLayerExtension(layer, false);
                    if (ext != null && ext.ExportSettings != null)
                    {
                        ext.ExportSettings.Layer = layer;
                    }
                    layer = enums.Next();
                }
            }
        }

        /// <summary>
        /// Takes the visibility snapshot that UpdateLayerVisibility compares against. Without this
        /// snapshot, the first change to each layer would be recorded but not sent.
        /// </summary>
        private void StoreLayerVisibility()
        {
            foreach (IMap map in ArcUtil.GetMaps(MxDoc))
            {
                foreach (ILayer layer in ArcUtil.GetDataLayers(map))
                {
                    _layerVisible[layer] = layer.Visible;
                }
            }
        }

        private IMxDocument MxDoc
        {
            get
            {
                // Casts the application's document on every access. _app is only set in Startup,
                // so any use before then fails.
                return (IMxDocument)_app.Document;
            }
        }
        #endregion

        //Client GIS Application Name
        public string Name
        {
            get { return "Scenario 3D Viewer"; }
        }

        /// <summary>
        /// Errors from Close are swallowed so that the event unhooking below still runs. Setting
        /// the messenger to null makes later send paths skip sending.
        /// </summary>
        public void Shutdown()
        {
            Log.WriteLine("Extension shutting down.");
            if (_viewerMessenger != null)
            {
                try
                {
                    _viewerMessenger.Close();
                }
                catch
                { }
            }
            _viewerMessenger = null;
            StopDocumentEvents();
            StopAnalysisEvents();
        }

        public void Startup(ref object initializationData)
        {
            Log.WriteLine("Extension starting up.");
            // The "as" cast yields null if initializationData is not an IApplication.
            _app = initializationData as IApplication;
            // The messenger only begins to receive viewer messages from this point on.
            _viewerMessenger.StartListen();
            StartDocumentEvents();
        }

        #region IPersistStream
        public void GetClassID(out Guid pClassID)
        {
            pClassID = new Guid(ClassId);
        }

        public void GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            ((IPersistStream)_props).GetSizeMax(out pcbSize);
        }

        public void IsDirty()
        {
        }

        /// <summary>
        /// The order matters. The property set is read first, then the scene is restored and bound
        /// to the document, then the link flag and view cone are read, with the current values as
        /// fallbacks. Next the stored layer settings are re-bound, and the visibility baseline is
        /// taken before active-view events start. _loadedScene tells the coming
        /// Document_OpenDocument to keep this scene.
        /// </summary>
        public void Load(IStream pstm)
        {
            Log.WriteLine("Loading stream.");
            ((IPersistStream)_props).Load(pstm);
            _scene = (ExportScene)_props["Scene"];
            if (_scene != null)
            {
                _loadedScene = true;
                _scene.Initialize(MxDoc);
            }
            _linkWithViewer = _props.GetBool("LinkWithViewer", _linkWithViewer);
            // A new ViewCone is created on every load. Until the first load it stays null.
            _viewCone = new ViewCone(MxDoc);
            _viewCone.Enabled = _props.GetBool("ViewCone", _viewCone.Enabled);
            InitLayerExtensions();
            StoreLayerVisibility();
            StartActiveViewEvents();
        }

        /// <summary>
        /// Copies the current state into _props before serializing it. The "ViewCone" key is
        /// removed when there is no cone, so a value from an earlier load is not written again.
        /// </summary>
        public void Save(IStream pstm, int fClearDirty)
        {
            _props["Scene"] = _scene;
            _props["LinkWithViewer"] = _linkWithViewer;
            if (_viewCone != null)
            {
                _props["ViewCone"] = _viewCone.Enabled;
            }
            else
            {
                _props.RemoveProperty("ViewCone");
            }
            ((IPersistStream)_props).Save(pstm, fClearDirty);
        }
        #endregion

        #region IZalroFenMessengerParent
        string IZalroFenMessengerParent.PipeName
        {
            get
            {
                if (_viewerMessenger != null)
                {
                    // Returns an empty string once Shutdown has discarded the messenger.
                    return _viewerMessenger.ServerPipeName;
                }
                return "";
            }
        }

        string IZalroFenMessengerParent.SceneID
        {
            get
            {
                if (_scene != null)
                {
                    // The "B" format gives the GUID in braces. Without a scene, Guid.Empty is
                    // returned in the same format.
                    return _scene.SceneID.ToString("B");
                }
                else
                {
                    return Guid.Empty.ToString("B");
                }
            }
        }
        #endregion

        #region Event listeners

        /// <summary>
        /// Messenger events can arrive off the UI thread, so the handler re-invokes itself through
        /// _invoker. It acts only while linking is on and only for a map that the scene knows by
        /// ID. Because the flag is reset in finally, an ArcMap error while switching views cannot
        /// leave document events suppressed.
        /// </summary>
        private void Viewer_ActiveMapChanged(object sender, MapEventArgs e)
        {
            if (_invoker.InvokeRequired)
            {
                _invoker.Invoke(new EventHandler<MapEventArgs>(Viewer_ActiveMapChanged), sender, e);
            }
            else
            {
                if (_linkWithViewer && _scene != null)
                {
                    ExportMap map = _scene.Maps.GetByID(e.MapID);
                    if (map != null && map.Map != null)
                    {
                        try
                        {
                            _ignoreDocumentEvents = true;
                            // Making the map the active view raises the focus-map event, which the
                            // flag set above keeps from going back to the viewer.
                            MxDoc.ActiveView = (ESRI.ArcGIS.Carto.IActiveView)map.Map;
                            MxDoc.ActiveView.Refresh();
                            MxDoc.CurrentContentsView.Refresh(null);
                            MxDoc.ActiveView.ContentsChanged();
                        }
                        finally
                        {
                            _ignoreDocumentEvents = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the "LinkViewer" setting is recognised, and other names are ignored. bool.Parse
        /// accepts only "True" or "False" (case-insensitive) and throws FormatException on anything
        /// else.
        /// </summary>
        private void Viewer_SettingChanged(object sender, SettingEventArgs e)
        {
            switch (e.SettingName)
            {
                case "LinkViewer":
                    _linkWithViewer = bool.Parse(e.Value);
                    break;

            }
        }

        /// <summary>
        /// Applies a visibility change from the viewer to the layer with the matching scene ID.
        /// When an analysis is active, the same visibility is copied to the corresponding layers of
        /// the other scenarios. The flag stops the resulting ContentsChanged from being sent back.
        /// </summary>
        private void Viewer_LayerVisibilityChanged(object sender, LayerEventArgs e)
        {
            if (_invoker.InvokeRequired)
            {
                _invoker.Invoke(new EventHandler<LayerEventArgs>(Viewer_LayerVisibilityChanged), sender, e);
            }
            else
            {
                if (_linkWithViewer && _scene != null)
                {
                    ILayer layer = _scene.FindLayerByID(e.LayerID);
                    if (layer != null)
                    {
                        try
                        {
                            _ignoreDocumentEvents = true;
                            layer.Visible = e.Visible;
                            if (IsAnalysis)
                            {
                                foreach (ILayer otherLayer in ArcUtil.GetOtherScenarioLayers(layer, (IMxDocument)_app.Document))
                                {
                                    otherLayer.Visible = e.Visible;
                                }
                            }
                            MxDoc.CurrentContentsView.Refresh(layer);
                            MxDoc.ActiveView.Refresh();
                        }
                        finally
                        {
                            _ignoreDocumentEvents = false;
                        }
                    }
                }
            }
        }
        private void Viewer_ViewConeChanged(object sender, ViewConeEventArgs e)
        {
            if (_invoker.InvokeRequired)
            {
                _invoker.Invoke(new EventHandler<ViewConeEventArgs>(Viewer_ViewConeChanged), sender, e);
            }
            else
            {
                // SetViewCone returns true when it accepts the new position and field of view;
                // only then is the cone shown.
                if (_viewCone != null && _viewCone.SetViewCone(e.x, e.y, e.dx, e.dy, e.FOVAngle))
                {
                    _viewCone.Visible = true;
                    // Redraws only if the cone was drawn since the last refresh. Several rapid
                    // updates therefore produce one redraw rather than a queue of them.
                    if (_viewCone.Enabled && _viewCone.DrawnSinceRefresh)
                    {
                        _viewCone.DrawnSinceRefresh = false;
                        MxDoc.ActiveView.PartialRefresh(esriViewDrawPhase.esriViewForeground, null, null);
                        Win32Window win = new Win32Window(MxDoc.ActiveView.ScreenDisplay.hWnd);
                        win.Invalidate(false);
                        win.UpdateWindow();
                        // Pumps pending window messages so that the foreground redraw appears
                        // before the acknowledgement below goes out.
                        Application.DoEvents();
                    }
                }
                // The acknowledgement is sent whether or not the cone changed, so the sender is
                // never left waiting.
                _viewerMessenger.SendViewConeAcknowledged(e.Sender);
            }
        }
        /// <summary>
        /// Hides the cone once the viewer disconnects. Drawing errors are ignored, since the view
        /// may not be in a state to redraw.
        /// </summary>
        private void Viewer_ClientDisconnected(object sender, EventArgs e)
        {
            if (_invoker.InvokeRequired)
            {
                _invoker.Invoke(new EventHandler(Viewer_ClientDisconnected), sender, e);
            }
            else
            {
                if (_viewCone != null)
                {
                    try
                    {
                        _viewCone.Visible = false;
                        MxDoc.ActiveView.PartialRefresh(esriViewDrawPhase.esriViewForeground, null, null);
                        MxDoc.ActivatedView.ScreenDisplay.UpdateWindow();
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void Viewer_MessageReceived(object sender, MessageEventArgs e)
        {
            if (_invoker.InvokeRequired)
            {
                _invoker.Invoke(new EventHandler<MessageEventArgs>(Viewer_MessageReceived), sender, e);
            }
            else
            {
                // Other message types are ignored.
                switch (e.Message.Type)
                {
                    case MessageType.SelectionChanged:
                        ShowViewerSelection(new SelectionChangedMessage(e.Message));
                        break;
                    case MessageType.QuerySceneID:
                        if (_scene != null)
                        {
                            // Replies only when a scene exists. With no scene the query goes
                            // unanswered.
                            _viewerMessenger.SendMessage(new SceneIDMessage(_scene.SceneID));
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Replaces the selection of each listed feature layer with the feature IDs from the
        /// viewer. The uint IDs are cast back to int object IDs. Errors are caught per layer,
        /// including the case of a null _scene, so one failing layer does not stop the others. The
        /// geo-selection phase is redrawn once, at the end.
        /// </summary>
        private void ShowViewerSelection(SelectionChangedMessage message)
        {
            foreach (uint layerID in message.Layers)
            {
                try
                {
                    ILayer layer = _scene.FindLayerByID(layerID);
                    if (layer != null && layer is ESRI.ArcGIS.Carto.IFeatureLayer)
                    {
                        IFeatureSelection fsel = (IFeatureSelection)layer;
                        fsel.Clear();
                        List<uint> features = message.GetSelectedFeatures(layerID);
                        foreach (uint fid in features)
                        {
                            fsel.SelectionSet.Add((int)fid);
                        }
                    }
                }
                catch (Exception)
                {
                }

            }
            if (_activeView != null)
            {
                IEnvelope extent = _activeView.Extent;
                _activeView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection, null, extent);
            }
        }

        /// <summary>
        /// Re-hooks the analysis and active-view events for the newly opened document. A scene
        /// restored by Load is kept; otherwise CreateScene builds a fresh one.
        /// </summary>
        private void Document_OpenDocument()
        {
            Log.WriteLine("Document opened.");
            StopAnalysisEvents();
            StartS360Events();
            StartActiveViewEvents();
            if (!_loadedScene)
            {
                CreateScene();
            }
            _loadedScene = false;
        }

        /// <summary>
        /// Clears the scene, so the scene-dependent handlers do nothing until a scene is created or
        /// loaded.
        /// </summary>
        private void Document_NewDocument()
        {
            Log.WriteLine("New document.");
            StopAnalysisEvents();
            StartS360Events();
            StartActiveViewEvents();
            _scene = null;
            _loadedScene = false;
        }

        /// <summary>
        /// A contents change may be a user toggling visibility, so every layer is re-checked
        /// against the snapshot.
        /// </summary>
        private void ActiveView_ContentsChanged()
        {
            if (!_ignoreDocumentEvents)
            {
                UpdateLayerVisibility();
            }
        }

        /// <summary>
        /// Sends the new focus map only if it belongs to the scene. Maps the scene does not know
        /// are not reported.
        /// </summary>
        private void ActiveView_FocusMapChanged()
        {
            if (!_ignoreDocumentEvents && MxDoc.FocusMap != null && _scene != null)
            {
                ExportMap map = _scene.Maps.GetExportMap(MxDoc.FocusMap);
                if (_viewerMessenger != null && map != null)
                {
                    _viewerMessenger.SendActiveMapChanged(map.ID);
                }
            }
        }
        private void ActiveView_SelectionChanged()
        {
            SendSelectionToViewer();
        }

        /// <summary>
        /// Collects the selected object IDs of every exportable feature layer that has a scene ID
        /// above 0. IEnumIDs.Next returns -1 when it is exhausted. The message is sent even when it
        /// is empty, so that clearing a selection in ArcMap also clears it in the viewer.
        /// </summary>
        private void SendSelectionToViewer()
        {
            if (_viewerMessenger != null)
            {
                SelectionChangedMessage message = new SelectionChangedMessage();
                foreach (ILayer layer in ArcUtil.GetExportableLayers(_activeView.FocusMap))
                {
                    if (layer is IFeatureSelection)
                    {
                        uint layerID = Export3DLayerExt.GetLayerID(layer);
                        if (layerID > 0)
                        {
                            IFeatureSelection fsel = (IFeatureSelection)layer;
                            ISelectionSet sel = fsel.SelectionSet;
                            IEnumIDs ids = sel.IDs;
                            ids.Reset();
                            int id = ids.Next();
                            while (id >= 0)
                            {
                                message.AddSelectedFeature(layerID, (uint)id);
                                id = ids.Next();
                            }
                        }
                    }
                }
                _viewerMessenger.SendMessage(message);
            }
        }



        /// <summary>
        /// Matches the layer whose FeatureClass is the same COM object as the table, searching only
        /// the exportable layers of the focus map.
        /// </summary>
        private ILayer GetLayer(ITable table)
        {
            IMap map = _activeView.FocusMap;
            foreach (ILayer layer in ArcUtil.GetExportableLayers(map))
            {
                if (layer is IFeatureLayer && ((IFeatureLayer)layer).FeatureClass == table)
                {
                    return layer;
                }
            }
            return null;
        }

        /// <summary>
        /// For each data layer whose Visible value differs from the snapshot, sends the change if
        /// the layer has a nonzero scene ID, then updates the snapshot. A layer not yet in the
        /// snapshot is recorded silently, so the first sighting never triggers a message.
        /// </summary>
        private void UpdateLayerVisibility()
        {
            foreach (IMap map in ArcUtil.GetMaps(MxDoc))
            {
                foreach (ILayer layer in ArcUtil.GetDataLayers(map))
                {
                    if (_viewerMessenger != null && _layerVisible.ContainsKey(layer) && _layerVisible[layer] != layer.Visible)
                    {
                        uint id = Export3DLayerExt.GetLayerID(layer);

                        if (id != 0)
                        {
                            _viewerMessenger.SendLayerVisibilityChanged(id, layer.Visible);
                        }
                    }
                    _layerVisible[layer] = layer.Visible;
                }
            }
        }

        /// <summary>
        /// The delegates returned by AddEventHandler are kept so that exactly the same handlers can
        /// be removed later.
        /// </summary>
        private object _S360_AnalysisLoadedDelegate;

        private object _Analysis_BeforeUpdatesDelegate;
        private object _Analysis_ElementUpdatedDelegate;
        private object _Analysis_AfterUpdatesDelegate;

        private ObjectWrapper _analysis;
        private ObjectWrapper _s360Ext = null;

        /// <summary>
        /// Hooks AnalysisLoaded only once, the first time the other extension is found. If it is
        /// not found, the lookup is retried on the next document open or new document.
        /// </summary>
        private void StartS360Events()
        {
            if (ObjectWrapper.IsNull(_s360Ext))
            {
                _s360Ext = GetS360Extension();
                if (!ObjectWrapper.IsNull(_s360Ext))
                {
                    if (_S360_AnalysisLoadedDelegate == null)
                    {
                        _S360_AnalysisLoadedDelegate = _s360Ext.AddEventHandler("AnalysisLoaded", this, "S360_AnalysisLoaded");
                    }
                }
            }
        }

        private void StopS30Events()
        {
            if (_S360_AnalysisLoadedDelegate != null && !ObjectWrapper.IsNull(_s360Ext))
            {
                _s360Ext.RemoveEventHandler("AnalysisLoaded", _S360_AnalysisLoadedDelegate);
            }
            _S360_AnalysisLoadedDelegate = null;
            _s360Ext = null;
        }

        /// <summary>
        /// Hooks the three update events on the current analysis by handler method name. If no
        /// analysis is active, nothing is hooked.
        /// </summary>
        private void StartAnalysisEvents()
        {
            _analysis = GetAnalysis();
            if (!ObjectWrapper.IsNull(_analysis))
            {
                _Analysis_AfterUpdatesDelegate = _analysis.AddEventHandler("AfterUpdates", this, "Analysis_AfterUpdates");
                _Analysis_BeforeUpdatesDelegate = _analysis.AddEventHandler("BeforeUpdates", this, "Analysis_BeforeUpdates");
                _Analysis_ElementUpdatedDelegate = _analysis.AddEventHandler("ElementUpdated", this, "Analysis_ElementUpdated");
            }
        }

        /// <summary>
        /// Uses the AfterUpdates delegate as the sign that hooks exist, then removes all three. The
        /// analysis reference is dropped either way.
        /// </summary>
        private void StopAnalysisEvents()
        {
            if (_Analysis_AfterUpdatesDelegate != null && !ObjectWrapper.IsNull(_analysis))
            {
                _analysis.RemoveEventHandler("BeforeUpdates", _Analysis_BeforeUpdatesDelegate);
                _analysis.RemoveEventHandler("ElementUpdated", _Analysis_ElementUpdatedDelegate);
                _analysis.RemoveEventHandler("AfterUpdates", _Analysis_AfterUpdatesDelegate);
            }
            _analysis = null;
        }

        #region Analysis events for partial update

        /// <summary>
        /// A different analysis may now be active, so the handlers are moved from the old analysis
        /// to the new one.
        /// </summary>
        private void S360_AnalysisLoaded(object sender, object e)
        {
            StopAnalysisEvents();
            StartAnalysisEvents();
        }
        List<object> _updatedElements = null;

        /// <summary>
        /// Starts a fresh list for one batch of updates. ElementUpdated records elements only
        /// between this call and AfterUpdates.
        /// </summary>
        private void Analysis_BeforeUpdates(object scenario)
        {
            _updatedElements = new List<object>();
        }

        private void Analysis_ElementUpdated(object element, object scenario)
        {
            // Duplicates are skipped, so an element that updates several times in a batch is
            // handled once.
            if (_updatedElements != null && !_updatedElements.Contains(element))
            {
                _updatedElements.Add(element);
            }
        }

        /// <summary>
        /// Runs only while the scene allows updates and a batch is open. Updated attributes are
        /// turned into distinct ArcMap layers for the named scenario, and those layers are
        /// re-exported in a partial update. For example, three updated attributes, two of them on
        /// the same layer, give two layers and BeginPartialUpdate(_scene, 2). A reload message is
        /// sent for every layer that has export settings, even one with Export off.
        /// </summary>
        private void Analysis_AfterUpdates(object scenario)
        {
            if (_scene != null && _updatedElements != null && _scene.UpdateScene)
            {
                try  //The actual update code will log any errors, so we return control to the calling methods and avoid an exception trying to unwire events
                {
                    ObjectWrapper sc = new ObjectWrapper(scenario);
                    string scenarioName = (string)sc.GetProperty("Name");

                    List<ILayer> updatedLayers = new List<ILayer>();
                    ObjectWrapper element;
                    ObjectWrapper layer;
                    foreach (object o in _updatedElements)
                    {
                        element = new ObjectWrapper(o);
                        if (element.HasInterface("CommunityViz.Analysis.ICVAttribute"))
                        {
                            layer = new ObjectWrapper(element.GetProperty("Layer"));
                            object arcLayer = layer.ExecuteMethod("GetArcLayer", new Type[] { typeof(string) }, scenarioName);
                            if (arcLayer is ILayer && !updatedLayers.Contains((ILayer)arcLayer))
                            {
                                updatedLayers.Add((ILayer)arcLayer);
                            }
                        }
                    }
                    if (updatedLayers.Count > 0)
                    {
                        SceneExporter se = new SceneExporter();
                        // The progress window is shown over the ArcMap window and closed in the
                        // finally block, even if the export throws.
                        ExportProgressWindow.Show(this.AppWindow, se);
                        try
                        {
                            // Set before BeginPartialUpdate so the partial update starts without
                            // deleting existing files.
                            se.DeleteExistingFiles = false;
                            se.BeginPartialUpdate(_scene, updatedLayers.Count);
                            foreach (ILayer arcLayer in updatedLayers)
                            {
                                Export3DLayerExt ext = Export3DLayerExt.GetLayerExtension(arcLayer, false);
                                if (ext != null && ext.ExportSettings != null)
                                {
                                    ExportLayer exLayer = ext.ExportSettings;
                                    if (exLayer.Export)
                                    {
                                        se.ExportLayer(exLayer, false);
                                    }
                                    _viewerMessenger.SendReloadFeatures(ext.LayerID, null);
                                }
                            }
                            se.FinishPartialUpdate();
                        }
                        finally
                        {
                            ExportProgressWindow.CloseInstance();
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Closes the batch, so stray ElementUpdated calls are ignored until the next
                // BeforeUpdates.
                _updatedElements = null;
            }
        }
        #endregion


        #endregion
    }
}
