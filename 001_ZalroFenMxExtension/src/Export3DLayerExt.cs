/*
 * Attaches export settings and a numeric layer ID to an ArcGIS layer as a COM-visible layer
 * extension that is persisted with the layer. All state lives in one PropertySet, and the
 * IPersistStream members hand persistence straight to it. The static helpers find this extension
 * among a layer's extensions, optionally add one, and read or set its ID. GetLayerExtension also
 * points any stored ExportSettings back at the layer it was looked up on, and setting LayerID
 * copies the value into those settings.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;

using System.Xml.Serialization;
using ZalroFen.Shared;

namespace ZalroFen.MxExtension
{
	[ProgId ("ZalroFen.LayerExt")]
	[ComVisible (true)]
	[Guid("9fea95c3-7541-4498-b909-db6dde807335")]
	public class Export3DLayerExt : IPersistStream, IPersist
	{
		/// <summary>
		/// Matches the Guid attribute and is the class ID that both GetClassID implementations
		/// report for persistence.
		/// </summary>
		public const string ClassId = "9fea95c3-7541-4498-b909-db6dde807335";
		public const string ProgId = "ZalroFen.LayerExt";
		/// <summary>
		/// Holds the "LayerID" and "ExportSettings" entries, which are the only state saved and
		/// loaded.
		/// </summary>
		private PropertySet _Props = new PropertySet();

		public static Export3DLayerExt GetLayerExtension (ILayer layer, bool addIfMissing)
		{
			Export3DLayerExt retval = null;

			if (layer is ILayerExtensions)
			{
				ILayerExtensions exts = (ILayerExtensions)layer;

				// The loop stops at the first matching extension, so any later duplicates are
				// ignored.
				for (int i = 0; i < exts.ExtensionCount && retval == null; i++)
				{
					if (exts.get_Extension(i) is Export3DLayerExt)
					{
						retval = (Export3DLayerExt)exts.get_Extension(i);
					}
				}

				if (retval == null)
				{
					if (addIfMissing)
					{
						retval = new Export3DLayerExt();
						exts.AddExtension(retval);
					}
				}
			}

			// Refreshed on each lookup so the settings refer to the layer passed in.
			if (retval != null && retval.ExportSettings != null)
			{
				retval.ExportSettings.Layer = layer;
			}

			return retval;
		}

		public static Export3DLayerExt GetLayerExtension (ILayer layer)
		{
			return GetLayerExtension (layer, true);
		}

		public static void RemoveLayerExtension (ILayer layer)
		{
			if (layer is ILayerExtensions)
			{
				List<int> removeIndexes = new List<int> ();

				ILayerExtensions exts = (ILayerExtensions)layer;
				// Indexes are gathered from last to first so that removing them in that order does
				// not shift the positions still to be removed.
				for (int i = exts.ExtensionCount - 1; i >= 0; i--)
				{
					if (exts.get_Extension(i) is Export3DLayerExt)
					{
						removeIndexes.Add (i);
					}
				}

				foreach (int i in removeIndexes)
				{
					exts.RemoveExtension (i);
				}
			}
		}

		/// <summary>
		/// Looks up without adding, so a layer with no extension reads as ID 0, the same as a fresh
		/// extension.
		/// </summary>
		public static uint GetLayerID (ILayer layer)
		{
			Export3DLayerExt ext = GetLayerExtension (layer, false);
			if (ext == null)
			{
				return 0;
			}
			else
			{
				return ext.LayerID;
			}
		}

		public static bool SetLayerID (ILayer layer, uint id)
		{
			// Adds an extension if missing, so this returns false only when the layer does not
			// support extensions.
			Export3DLayerExt ext = GetLayerExtension (layer, true);
			if (ext != null)
			{
				ext.LayerID = id;
				return true;
			}
			else
			{
				return false;
			}
		}

		public Export3DLayerExt () : this (0)
		{
		}

		public Export3DLayerExt (uint layerID)
		{
			_Props["LayerID"] = layerID;
		}

		public uint LayerID
		{
			get
			{
				// Both constructors and the setter store a uint under this key, which the cast
				// relies on.
				return (uint)_Props.GetProperty ("LayerID", 0);
			}
			set
			{
				_Props["LayerID"] = value;

				if (ExportSettings != null)
				{
					ExportSettings.ID = value;
				}
			}
		}

		public ExportLayer ExportSettings
		{
			get
			{
				return (ExportLayer)_Props["ExportSettings"];
			}
			set
			{
				// Null removes the entry instead of storing null.
				if (value == null)
				{
					_Props.RemoveProperty ("ExportSettings");
					return;
				}

				_Props["ExportSettings"] = value;
			}
		}

		#region IPersistStream Members

		public void GetClassID (out Guid pClassID)
		{
			pClassID = new Guid(ClassId);
		}

		/// <summary>
		/// Size, dirty state, load and save are all delegated to the property set, so its contents
		/// alone define the stream format.
		/// </summary>
		public void GetSizeMax (out _ULARGE_INTEGER pcbSize)
		{
			((IPersistStream)_Props).GetSizeMax (out pcbSize);
		}

		public void IsDirty ()
		{
			((IPersistStream)_Props).IsDirty ();
		}

		public void Load (IStream pstm)
		{
			((IPersistStream)_Props).Load (pstm);
		}

		public void Save (IStream pstm, int fClearDirty)
		{
			((IPersistStream)_Props).Save (pstm, fClearDirty);
		}

		#endregion

		#region IPersist Members

		void IPersist.GetClassID (out Guid pClassID) {
			pClassID = new Guid(ClassId);
		}

		#endregion
	}
}
