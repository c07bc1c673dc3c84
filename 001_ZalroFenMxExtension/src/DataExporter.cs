/*
 * Writes the attribute table of feature layers as CSV files inside a ScenePackage. CopyLayerData
 * gives each layer a unique file name and opens a search cursor over all of its features. It
 * streams the rows through WriteCSV, releases the cursor, and returns the file name, or an empty
 * string for layers that are not feature layers. Names come from a counter shared by all calls on
 * one exporter, so each call yields a different name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using ZalroFen.Shared;

namespace ZalroFen.MxExtension
{
	public class DataExporter
	{
		private string _sceneName;
		/// <summary>
		/// Appended to each layer name and then incremented, so layers with the same name still get
		/// distinct files.
		/// </summary>
		private int _nextLayerID = 0;
		private ScenePackage _package;

		public DataExporter(ScenePackage package, string sceneName, bool clearDatabase)
		{
			_package = package;
			_sceneName = sceneName;
		}

		public string CopyLayerData (ILayer layer)
		{
			string filename;

			if (layer is IFeatureLayer)
			{
				filename = GetUniqueName (layer.Name) + ".csv";
				// A null filter returns every feature; the true argument requests a recycling
				// cursor.
				ICursor cursor = (ICursor)((IFeatureLayer)layer).Search (null, true);
				Stream file = _package.AddNewFile (filename);
				WriteCSV (cursor, file);
				ArcUtil.ReleaseComObject (cursor);
			}
			else
			{
				filename = "";
			}

			return filename;
		}

		/// <summary>
		/// E.g. "Road Lines.v2" with the counter at 3 gives "Road_Lines_v23".
		/// </summary>
		private string GetUniqueName (string baseName)
		{
			string retval = baseName + _nextLayerID.ToString ();
			retval = retval.Replace (' ', '_');
			retval = retval.Replace ('.', '_');
			_nextLayerID++;

			return retval;
		}


		private void WriteCSV (ICursor cursor, Stream stream)
		{
			StreamWriter w = new StreamWriter (stream);

			// First write the header line
			List<int> fieldIndexes = new List<int> ();	// Indexes of fields we need to write - geometry, blob, raster and XML fields are skipped.
			for (int i = 0; i < cursor.Fields.FieldCount; i++)
			{
				IField field = cursor.Fields.get_Field (i);
				switch (field.Type)
				{
				case esriFieldType.esriFieldTypeSmallInteger:
				case esriFieldType.esriFieldTypeInteger:
				case esriFieldType.esriFieldTypeSingle:
				case esriFieldType.esriFieldTypeDouble:
				case esriFieldType.esriFieldTypeString:
				case esriFieldType.esriFieldTypeDate:
				case esriFieldType.esriFieldTypeOID:
				case esriFieldType.esriFieldTypeGUID:
				case esriFieldType.esriFieldTypeGlobalID:
					// A comma is written only before the second and later kept columns.
					if (fieldIndexes.Count > 0)
					{
						w.Write (",");
					}
					w.Write ("\"{0}\"", field.AliasName);
					fieldIndexes.Add (i);
					break;
				default:
					break;
				}
			}

			IRow row = cursor.NextRow ();
			while (row != null)
			{
				w.WriteLine ();
				bool first = true;
				foreach (int i in fieldIndexes)
				{
					object value = row.get_Value (i);
					string s = value.ToString ();
					// Quotes and line breaks are replaced so each value stays one quoted cell on a
					// single line.
					s = s.Replace ("\"", "&quot;");
					s = s.Replace ("\r\n", "<br>");
					s = s.Replace ("\n", "<br>");
					if (first)
					{
						first = false;
					}
					else
					{
						w.Write (",");
					}
					w.Write ("\"{0}\"", s);
				}
				row = cursor.NextRow ();
			}

			// The writer is flushed but not disposed, leaving the package's stream open.
			w.Flush ();
		}
	}
}
