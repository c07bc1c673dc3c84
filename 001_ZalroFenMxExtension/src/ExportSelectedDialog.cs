/*
 * Lets the user pick which layers of the scene's focus map to export, and optionally export only
 * their selected features. OnLoad fills the list, pre-checking layers that have selected features,
 * and CheckLayerSelection keeps the Export button and the selection-only checkbox in step with the
 * checked rows. The Export button runs a partial update over the checked layers, or a whole-scene
 * export if the partial update cannot begin, then sends reload messages per layer. _ignoreChecked
 * stops check changes made by the code from re-entering the ItemChecked handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Display;


using ZalroFen.Shared;

namespace ZalroFen.MxExtension {
  public partial class ExportSelectedDialog : Form {
    private ExportScene _scene;
    /// <summary>
    /// True only while code is changing check states, so lstLayers_ItemChecked neither reacts to
    /// them nor recomputes button states once per row.
    /// </summary>
    private bool _ignoreChecked;
    /// <summary>
    /// Set by the ShowDialog(owner) overload so that the progress window can be parented to the
    /// same owner as this dialog.
    /// </summary>
    private IWin32Window _owner;

    public ExportSelectedDialog(ExportScene scene) {
      InitializeComponent();
      _scene = scene;
    }

    /// <summary>
    /// Adds one row per layer from GetLayers(false), with the layer in Tag and its selection count
    /// as the second column (empty for layers without feature selection). Layers with a selection
    /// start checked, and chkSelected is then checked too.
    /// </summary>
    private void ListLayers(IMap map) {
      lstLayers.Items.Clear();
      map = _scene.MxDocument.FocusMap;

      IFeatureSelection featureSelection;
      ISelectionSet selectionSet;

      ExportMap exportMap = _scene.Maps.GetExportMap(map);

      ListViewItem item;
      foreach (ExportLayer exportLayer in exportMap.GetLayers(false)) {
        item = lstLayers.Items.Add(exportLayer.Name);
        item.Tag = exportLayer;
        item.Checked = false;
        if (exportLayer.Layer is IFeatureSelection) {
          featureSelection = (IFeatureSelection)exportLayer.Layer;
          selectionSet = featureSelection.SelectionSet;
          item.SubItems.Add(selectionSet.Count.ToString());
          if (selectionSet.Count > 0) {
            // Suppresses the ItemChecked handler for this row; the single CheckLayerSelection call
            // after the loop sets the button states once.
            _ignoreChecked = true;
            item.Checked = (selectionSet.Count > 0);
            _ignoreChecked = false;
            chkSelected.Checked = true;
          }
        } else {
          item.SubItems.Add("");
        }
      }
      CheckLayerSelection();
    }

    /// <summary>
    /// Export is enabled when any row is checked; the selection-only box is enabled only when at
    /// least one checked layer has selected features. After the first such layer is found, the
    /// selection counts of the remaining rows are no longer read.
    /// </summary>
    private void CheckLayerSelection() {
      bool hasChecked = false;
      bool hasSelection = false;
      ExportLayer exportLayer;
      IFeatureSelection featureSelection;

      foreach (ListViewItem item in lstLayers.Items) {
        if (item.Checked) {
          exportLayer = (ExportLayer)item.Tag;
          if ((!hasSelection) && (exportLayer.Layer is IFeatureSelection)) {
            featureSelection = (IFeatureSelection)exportLayer.Layer;
            if (featureSelection.SelectionSet.Count > 0) {
              hasSelection = true;
            }
          }
          hasChecked = true;
        }
      }
      btnExport.Enabled = hasChecked;
      chkSelected.Enabled = hasSelection;
    }

    private void ExportSelectedLayers() {
      try {
        List<ExportLayer> exportLayers = new List<ExportLayer>();
        foreach (ListViewItem item in lstLayers.Items) {
          if (item.Checked) {
            exportLayers.Add((ExportLayer)item.Tag);
          }
        }
        if (exportLayers.Count > 0) {
          Dictionary<uint, List<uint>> exportedFeatureIds = new Dictionary<uint, List<uint>>();

          // A disabled checkbox means whole layers are exported even if it is still ticked, e.g.
          // after unchecking the only layer that had a selection.
          bool exportOnlySelected = chkSelected.Enabled && chkSelected.Checked;

          ZalroFenExtension extension = ZalroFenExtension.GetInstance(((IDocument)_scene.MxDocument).Parent);
          SceneExporter exporter = new SceneExporter();

          // Closed by CloseInstance in the finally block, whichever path the export takes.
          ExportProgressWindow.Show(_owner, exporter);

          // If the partial update cannot start, the else branch exports the entire scene,
          // including unchecked layers.
          if (exporter.BeginPartialUpdate(_scene, exportLayers.Count)) {
            foreach (ExportLayer exportLayer in exportLayers) {
              try {
                if (exportOnlySelected) {
                  exporter.DeleteExistingFiles = false;
                }
                exporter.ExportLayer(exportLayer, exportOnlySelected);

                List<uint> exportedFeatures;
                // Layers without feature selection, and all layers when exporting whole layers,
                // get an empty list.
                if ((exportLayer.Layer is IFeatureSelection) && exportOnlySelected) {
                  exportedFeatures = exporter.GetExportedFeatures(exportLayer);
                } else {
                  exportedFeatures = new List<uint>();
                }
                //if there is a selection but none of the selected features are in the scene, skip this layer
                if (!((exportLayer.Layer is IFeatureSelection) && exportOnlySelected && (exportedFeatures.Count == 0))) {
                  exportedFeatureIds[exportLayer.ID] = exportedFeatures;
                }
              } catch (Exception ex) {
                //Don't return because other layers may export correctly
                System.Windows.Forms.MessageBox.Show(ex.ToString());
              }

              // Checked after every layer, even one that threw; breaking out still runs
              // FinishPartialUpdate and the reload messages for the layers done so far.
              if (exporter.Cancelled) {
                MessageBox.Show(this, "The scene export was cancelled.", "Export Scene", MessageBoxButtons.OK, MessageBoxIcon.Information);
                break;
              }
            }

            exporter.FinishPartialUpdate();

            foreach (uint layerId in exportedFeatureIds.Keys) {
              //return the exported features so that they can be reloaded
              List<uint> exportedFeatures = exportedFeatureIds[layerId];
              extension.Messenger.SendReloadFeatures(layerId, exportedFeatures);
            }

          } else {
            // we need to export whole map
            exporter.Export(_scene);

            if (exporter.Cancelled) {
              MessageBox.Show(this, "The scene export was cancelled.", "Export Scene", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
          }
        }
      } catch (Exception ex) {
        // Catches failures outside the per-layer loop, including failures in BeginPartialUpdate or
        // the whole-scene export.
        Util.ShowError(this, ex);
      } finally {
        ExportProgressWindow.CloseInstance();
      }
    }

    /// <summary>
    /// Hides Form.ShowDialog(owner) to capture the owner; a call made through a Form reference
    /// bypasses this and leaves _owner unset.
    /// </summary>
    public new DialogResult ShowDialog(IWin32Window owner) {
      _owner = owner;
      return base.ShowDialog(owner);
    }

    /// <summary>
    /// Fills the list before base.OnLoad raises the Load event.
    /// </summary>
    protected override void OnLoad(EventArgs e) {
      ListLayers(_scene.MxDocument.FocusMap);
      base.OnLoad(e);
    }
    private void btnExport_Click(object sender, EventArgs e) {
      ExportSelectedLayers();
      // Reached even after a failed or cancelled export, because ExportSelectedLayers handles its
      // own exceptions.
      this.DialogResult = DialogResult.OK;
    }
    /// <summary>
    /// Holding Ctrl while checking or unchecking a row gives every row the same state. The flag,
    /// reset in finally, keeps these changes from re-entering this handler, so CheckLayerSelection
    /// runs once.
    /// </summary>
    private void lstLayers_ItemChecked(object sender, ItemCheckedEventArgs e) {
      if (!_ignoreChecked) {
        if ((ModifierKeys & Keys.Control) == Keys.Control) {
          try {
            _ignoreChecked = true;
            foreach (ListViewItem item in lstLayers.Items) {
              item.Checked = e.Item.Checked;
            }
          } finally {
            _ignoreChecked = false;
          }
        }
        CheckLayerSelection();
      }
    }
  }
}
