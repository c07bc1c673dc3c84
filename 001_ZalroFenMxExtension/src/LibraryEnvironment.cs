/*
 * Reads a library environment's camera offset from an XML file named after the item in its
 * resolved folder, and loads its thumbnail from a matching "_up.jpg" image. The offset is read
 * again each time SetLocation runs.
 */
using System;
using System.Xml;
using System.Drawing;
using System.IO;
using ZalroFen.Shared;

namespace ZalroFen.MxExtension
{
    public class LibraryEnvironment : LibraryItem
    {
        /// <summary>
        /// Defaults to 0.5 and is replaced only when the XML holds a parseable
        /// Background/CameraOffset value.
        /// </summary>
        double _offset = 0.5;

        public LibraryEnvironment() { }

        public LibraryEnvironment(string location) : base(location) { }

        private LibraryEnvironment(LibraryEnvironment source)
            : base(source.Location)
        { }

        protected override void SetLocation(string location) {
            base.SetLocation(location);

            // Parse, path and XML errors are ignored, so _offset keeps its previous value; other
            // exceptions, such as IO errors, still propagate.
            try {
                string path = Library.GetFullPath(location);
                string filename = Path.Combine(path, string.Format("{0}.xml", this.Name));
                if (File.Exists(filename)) {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filename);
                    XmlNode camNode = doc.SelectSingleNode("Background/CameraOffset");
                    if (camNode != null) {
                        _offset = double.Parse(camNode.InnerText);
                    }
                }
            } catch (FormatException) {
            } catch (OverflowException) {
            } catch (ArgumentException) {
            } catch (XmlException) {
            }
        }

        /// <summary>
        /// Returns null when the resolved folder is missing; otherwise whatever LoadImage returns
        /// for "&lt;Name&gt;_up.jpg".
        /// </summary>
        protected override Image LoadThumbnail(int maxSize) {
            Image img = null;
            string dir = Library.GetFullPath(this.Location);
            if (Directory.Exists(dir)) {
                string filename = Path.Combine(dir, string.Format("{0}_up.jpg", this.Name));
                img = LoadImage(filename, maxSize);
            }
            return img;
        }

        public double CameraOffset {
            get { return _offset; }
        }
    }
}
