// A stand-in for the GIS desktop host: its main window. A table of contents (maps and their
// layers with visibility ticks; the selected map is the focus map), a map view that draws the
// focus map plainly and raises its AfterDraw, the host's menus, and the add-in's command bars
// built from their items by ProgId, with Enabled and Checked polled.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace HostStandIn
{
  public class MainWindow : Form
  {
    private readonly HostApplication _app;
    private readonly TreeView _toc = new TreeView { Dock = DockStyle.Left, Width = 230, CheckBoxes = true, HideSelection = false };
    private readonly MapView _view = new MapView { Dock = DockStyle.Fill, BackColor = Color.White };
    private readonly List<ToolStrip> _bars = new List<ToolStrip>();
    private readonly ToolStrip _custom = new ToolStrip { Text = "Commands", Visible = false, Dock = DockStyle.Top };
    private readonly Dictionary<ToolStripItem, BaseCommand> _polled = new Dictionary<ToolStripItem, BaseCommand>();
    private readonly Timer _poll = new Timer { Interval = 500 };
    private bool _syncing, _tocPending;

    public MainWindow(HostApplication app)
    {
      _app = app;
      Size = new Size(1100, 750);
      _app.Display.Control = _view;
      _view.Paint += PaintMap;
      _app.ViewInvalidated += map => { if (map == _app.Doc.FocusMap) _view.Invalidate(); };
      _app.Doc.Changed += ScheduleToc;
      _toc.BeforeCheck += (s, e) => e.Cancel = !_syncing && e.Node.Tag is IMap;
      _toc.AfterCheck += (s, e) => { if (!_syncing && e.Node.Tag is ILayer) _app.Doc.SetVisible((ILayer)e.Node.Tag, e.Node.Checked); };
      // Selecting a data frame, or a layer inside one, makes that map the focus map here; in
      // ArcMap a selection in the table of contents leaves the focus map unchanged, and a data
      // frame must be activated to become the focus map.
      _toc.AfterSelect += (s, e) => { if (!_syncing) _app.Doc.SetFocusMap((IMap)(e.Node.Tag as IMap ?? e.Node.Parent.Tag)); };

      MenuStrip menu = new MenuStrip { Dock = DockStyle.Top };
      menu.Items.Add(Menu("&File", Item("&New", () => { if (ConfirmDiscard()) _app.Doc.New(); }), Item("&Open...", OpenDocument),
        Item("&Save", () => Save(false)), Item("Save &As...", () => Save(true)), Item("&Add Data...", AddData),
        new ToolStripSeparator(), Item("E&xit", Close)));
      menu.Items.Add(Menu("&Insert", Item("&Data Frame", () => _app.Doc.InsertMap())));
      ToolStripMenuItem selectAll = Item("Select &All Features", () => _app.Doc.SelectAll((IFeatureLayer)_toc.SelectedNode.Tag));
      ToolStripMenuItem selection = Menu("&Selection", selectAll, Item("&Clear Selection", () => _app.Doc.ClearSelection()));
      selection.DropDownOpening += (s, e) => selectAll.Enabled = _toc.SelectedNode != null && _toc.SelectedNode.Tag is IFeatureLayer;
      menu.Items.Add(selection);
      menu.Items.Add(Menu("&Customize", CustomizeToolbars(), CustomizeCommands(), CustomizeExtensions()));
      MainMenuStrip = menu;

      Controls.Add(_view);
      Controls.Add(new Splitter { Dock = DockStyle.Left });
      Controls.Add(_toc);
      _bars.ForEach(Controls.Add);
      Controls.Add(menu);
      _poll.Tick += (s, e) => Poll();
      _poll.Start();
      RebuildToc();
      Poll();
    }

    private static ToolStripMenuItem Menu(string text, params ToolStripItem[] items)
    {
      ToolStripMenuItem menu = new ToolStripMenuItem(text);
      menu.DropDownItems.AddRange(items);
      return menu;
    }

    private ToolStripMenuItem Item(string text, Action action)
    {
      ToolStripMenuItem item = new ToolStripMenuItem(text);
      item.Click += (s, e) => Try(text, action);
      return item;
    }

    private void Try(string what, Action action)
    {
      try
      {
        action();
      }
      catch (Exception ex)
      {
        MessageBox.Show(this, ex.ToString(), what.Replace("&", ""), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    // Customize > Toolbars: the bars of MxCommandBars (all shown at first) and the host's own bar.
    private ToolStripMenuItem CustomizeToolbars()
    {
      ToolStripMenuItem menu = new ToolStripMenuItem("&Toolbars");
      foreach (ToolStrip strip in _app.Bars.Select(BuildBar).Concat(new[] { _custom }).Reverse())
      {
        ToolStrip bar = strip;
        _bars.Add(bar);
        ToolStripMenuItem item = new ToolStripMenuItem(bar.Text) { Checked = bar.Visible };
        item.Click += (s, e) => bar.Visible = item.Checked = !item.Checked;
        menu.DropDownItems.Insert(0, item);
      }
      return menu;
    }

    // Customize > Commands: the commands of MxCommands by category; a tick puts one on the host's bar.
    private ToolStripMenuItem CustomizeCommands()
    {
      ToolStripMenuItem menu = new ToolStripMenuItem("&Commands");
      foreach (IGrouping<string, BaseCommand> category in _app.Commands.GroupBy(c => c.Category ?? ""))
      {
        ToolStripMenuItem group = new ToolStripMenuItem(category.Key);
        foreach (BaseCommand command in category)
        {
          ToolStripMenuItem item = new ToolStripMenuItem(command.Caption ?? command.Name);
          ToolStripItem button = null;
          item.Click += (s, e) =>
          {
            if (button == null)
            {
              button = CreateItem(command, true);
              _custom.Items.Add(button);
            }
            else
            {
              _custom.Items.Remove(button);
              _polled.Remove(button);
              button = null;
            }
            item.Checked = button != null;
            _custom.Visible = _custom.Items.Count > 0;
            Poll();
          };
          group.DropDownItems.Add(item);
        }
        menu.DropDownItems.Add(group);
      }
      return menu;
    }

    // Customize > Extensions: a tick sets the extension's State.
    private ToolStripMenuItem CustomizeExtensions()
    {
      ToolStripMenuItem menu = new ToolStripMenuItem("&Extensions");
      foreach (IExtensionConfig extension in _app.Extensions.OfType<IExtensionConfig>())
      {
        ToolStripMenuItem item = new ToolStripMenuItem(extension.ProductName) { ToolTipText = extension.Description };
        item.Checked = extension.State == esriExtensionState.esriESEnabled;
        item.Click += (s, e) =>
        {
          Try(item.Text, () => extension.State = item.Checked ? esriExtensionState.esriESDisabled : esriExtensionState.esriESEnabled);
          item.Checked = extension.State == esriExtensionState.esriESEnabled;
          Poll();
        };
        menu.DropDownItems.Add(item);
      }
      return menu;
    }

    private ToolStrip BuildBar(BaseCommandBar bar)
    {
      ToolStrip strip = new ToolStrip { Text = bar.Caption ?? bar.Name, Dock = DockStyle.Top };
      AddItems(strip.Items, bar, true);
      return strip;
    }

    // A menu on a toolbar is a drop-down, inside a menu a sub-menu; BeginGroup is a separator.
    private void AddItems(ToolStripItemCollection items, BaseCommandBar bar, bool onToolbar)
    {
      foreach (BarItem barItem in bar.Items)
      {
        object item = _app.GetItem(barItem.ProgId);
        if (item == null)
        {
          Console.Error.WriteLine("No class for " + barItem.ProgId);
          continue;
        }
        if (barItem.BeginGroup && items.Count > 0)
        {
          items.Add(new ToolStripSeparator());
        }
        items.Add(CreateItem(item, onToolbar));
      }
    }

    private ToolStripItem CreateItem(object item, bool onToolbar)
    {
      BaseCommandBar menu = item as BaseCommandBar;
      if (menu != null)
      {
        ToolStripDropDownItem dropDown = onToolbar ? (ToolStripDropDownItem)new ToolStripDropDownButton(menu.Caption) : new ToolStripMenuItem(menu.Caption);
        AddItems(dropDown.DropDownItems, menu, false);
        dropDown.DropDownOpening += (s, e) => Poll();
        return dropDown;
      }
      BaseCommand command = (BaseCommand)item;
      ToolStripItem control = onToolbar ? (ToolStripItem)new ToolStripButton(command.Caption) : new ToolStripMenuItem(command.Caption);
      if (command.Bitmap != null)
      {
        control.Image = command.Bitmap;
        control.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
      }
      control.ToolTipText = command.Tooltip ?? command.Caption;
      control.Click += (s, e) => { Try(command.Caption ?? command.Name, () => HostApplication.Click(command)); Poll(); };
      _polled[control] = command;
      return control;
    }

    // A disabled command is greyed and cannot be clicked.
    private void Poll()
    {
      foreach (KeyValuePair<ToolStripItem, BaseCommand> pair in _polled)
      {
        pair.Key.Enabled = HostApplication.IsEnabled(pair.Value);
        bool isChecked;
        try
        {
          isChecked = pair.Value.Checked;
        }
        catch (Exception)
        {
          isChecked = false;
        }
        if (pair.Key is ToolStripMenuItem)
        {
          ((ToolStripMenuItem)pair.Key).Checked = isChecked;
        }
        else if (pair.Key is ToolStripButton)
        {
          ((ToolStripButton)pair.Key).Checked = isChecked;
        }
      }
      ShowTitle();
    }

    private void ShowTitle()
    {
      Text = _app.Doc.Title + (_app.Doc.Dirty ? "*" : "") + " - Host";
    }

    private void ScheduleToc()
    {
      if (!IsHandleCreated)
      {
        RebuildToc();
      }
      else if (!_tocPending)
      {
        _tocPending = true;
        BeginInvoke(new Action(RebuildToc));
      }
    }

    private void RebuildToc()
    {
      _tocPending = false;
      _syncing = true;
      object selected = _toc.SelectedNode == null ? null : _toc.SelectedNode.Tag;
      _toc.BeginUpdate();
      _toc.Nodes.Clear();
      for (int i = 0; i < _app.Doc.Maps.Count; i++)
      {
        MapClass map = (MapClass)_app.Doc.Maps.get_Item(i);
        TreeNode node = new TreeNode(map.Name) { Tag = map, Checked = true };
        if (map == _app.Doc.FocusMap)
        {
          node.NodeFont = new Font(_toc.Font, FontStyle.Bold);
        }
        foreach (ILayer layer in map.Layers)
        {
          node.Nodes.Add(new TreeNode(layer.Name) { Tag = layer, Checked = layer.Visible });
        }
        _toc.Nodes.Add(node);
        node.Expand();
      }
      IEnumerable<TreeNode> nodes = _toc.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>().Concat(new[] { n }));
      _toc.SelectedNode = nodes.FirstOrDefault(n => n.Tag == selected && n.Parent != null && n.Parent.Tag == _app.Doc.FocusMap)
        ?? nodes.FirstOrDefault(n => n.Tag == _app.Doc.FocusMap);
      _toc.EndUpdate();
      _syncing = false;
      _view.Invalidate();
      ShowTitle();
    }

    // The focus map's visible layers on the display, bottom layer first, then AfterDraw in the
    // foreground phase.
    private void PaintMap(object sender, PaintEventArgs e)
    {
      MapClass map = (MapClass)_app.Doc.FocusMap;
      IDisplayTransformation transform = _app.Display.DisplayTransformation;
      transform.DeviceFrame = new tagRECT { right = _view.ClientSize.Width, bottom = _view.ClientSize.Height };
      transform.VisibleBounds = map.Extent;
      _app.Display.Graphics = e.Graphics;
      // Each visible layer is drawn only in the geography phase, and AfterDraw fires once, for the
      // foreground phase; ArcMap draws several phases, including selection and graphics, and
      // raises AfterDraw once for each.
      for (int i = map.LayerCount - 1; i >= 0; i--)
      {
        try
        {
          if (map.get_Layer(i).Visible)
          {
            map.get_Layer(i).Draw(esriDrawPhase.esriDPGeography, _app.Display, null);
          }
        }
        catch (Exception ex)
        {
          Console.Error.WriteLine("Cannot draw " + map.get_Layer(i).Name + ": " + ex.Message);
        }
      }
      MxDocument.Raise(() => map.FireAfterDraw(_app.Display, esriViewDrawPhase.esriViewForeground));
      _app.Display.Graphics = null;
    }

    private bool ConfirmDiscard()
    {
      if (!_app.Doc.Dirty)
      {
        return true;
      }
      DialogResult answer = MessageBox.Show(this, "Save changes to " + _app.Doc.Title + "?", "Host", MessageBoxButtons.YesNoCancel);
      return answer == DialogResult.No || (answer == DialogResult.Yes && Save(false));
    }

    private void OpenDocument()
    {
      using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Host documents (*" + Program.DocumentExtension + ")|*" + Program.DocumentExtension })
      {
        if (ConfirmDiscard() && dialog.ShowDialog(this) == DialogResult.OK)
        {
          _app.Doc.Open(dialog.FileName);
        }
      }
    }

    private bool Save(bool pickName)
    {
      string path = _app.Doc.FilePath;
      if (pickName || path == null)
      {
        using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Host documents (*" + Program.DocumentExtension + ")|*" + Program.DocumentExtension, DefaultExt = Program.DocumentExtension })
        {
          if (dialog.ShowDialog(this) != DialogResult.OK)
          {
            return false;
          }
          path = dialog.FileName;
        }
      }
      _app.Doc.Save(path);
      return true;
    }

    // Shapefiles, ASCII grids and images with world files; or a point shapefile as a TIN.
    private void AddData()
    {
      using (OpenFileDialog dialog = new OpenFileDialog { Multiselect = true, Filter = "Data (*.shp;*.asc;*.jpg;*.png;*.tif;*.bmp)|*.shp;*.asc;*.jpg;*.png;*.tif;*.bmp|Point shapefile as a TIN (*.shp)|*.shp" })
      {
        if (dialog.ShowDialog(this) == DialogResult.OK)
        {
          foreach (string file in dialog.FileNames)
          {
            _app.Doc.AddData(_app.Doc.FocusMap, (dialog.FilterIndex == 2 ? "tin:" : "") + file);
          }
        }
      }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
      e.Cancel = !ConfirmDiscard();
      base.OnFormClosing(e);
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      _poll.Stop();
      _app.Exit();
      base.OnFormClosed(e);
    }

    private class MapView : Panel
    {
      public MapView()
      {
        DoubleBuffered = true;
        ResizeRedraw = true;
      }
    }
  }
}
