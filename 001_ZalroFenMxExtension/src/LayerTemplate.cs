/*
 * Named, described copy of a layer's export settings, written and read as XML by XmlSerialize;
 * only Settings and Description are persisted, and Name comes from the file name on load.
 */
using System.IO;
using ESRI.ArcGIS.Carto;

namespace ZalroFen.MxExtension
{
	[XmlPersist]
	public class LayerTemplate
	{
		private string _name;
		private System.Drawing.Image _thumbnail;

		[XmlPersist("Settings")]
		private ExportLayer _settings;		
		[XmlPersist("Description")]
		private string _description;

		public static LayerTemplate LoadFromFile(string filename)
		{
			LayerTemplate t = new LayerTemplate();
			if (t.Load(filename))
				return t;
			return null;
		}

		public LayerTemplate()
		{
		}

		public LayerTemplate(ExportLayer settings, string description)
		{
			// The clone is made exportable, with ID 0 and no template name, so applying it leaves
			// ID assignment to the scene and refers to no other template.
			_settings = settings.Clone();
			_settings.Export = true;
			_settings.ID = 0;
			_settings.Template = "";
			_description = description;
		}		

		public ExportLayer Settings
		{
			get { return _settings; }
		}			

		public string Name
		{
			get { return _name; }
		}

		public string Description
		{
			get { return _description; }
		}

		public System.Drawing.Image Thumbnail
		{
			get 
			{ 
				// Built once at 48 by 48 on first use, then reused.
				if (_thumbnail == null)
					_thumbnail = _settings.GetThumbnail(48, 48);
				return _thumbnail;                
			}
		}
		
		public bool Load(string filename)
		{
			// Any exception while loading returns false and leaves Name unchanged; LoadFromFile
			// then returns null.
			try
			{
				XmlSerialize.LoadFromFile(filename, this);
				_name = Path.GetFileNameWithoutExtension(filename);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public void Save(string filename)
		{
			XmlSerialize.SaveToFile(filename, this);
		}
	}
}
