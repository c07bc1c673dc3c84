/*
 * Represents a model in the library whose thumbnail is an image file beside it with the same base
 * name.
 */
using System.Drawing;
using System.IO;

namespace ZalroFen.MxExtension
{
    public class LibraryModel : LibraryItem
    {
        public LibraryModel() { }
        
        public LibraryModel(string filename) : base(filename) { }

        /// <summary>
        /// Copies only Location from the source.
        /// </summary>
        private LibraryModel(LibraryModel source) : base(source.Location) { }

        /// <summary>
        /// Drops the extension from the full path and tries .jpg, .bmp, .png, then .gif; the first
        /// existing file that loads wins. Example: car.obj checks car.jpg first. A path without an
        /// extension is used whole as the base. Returns null if no image is found.
        /// </summary>
        protected override Image LoadThumbnail(int maxSize)
        {
            string[] exts = new string[] { ".jpg", ".bmp", ".png", ".gif" };
            string filename;

            filename = Library.GetFullPath(this.Location);
            int extLen = Path.GetExtension(filename).Length;
            filename = filename.Substring(0, filename.Length - extLen);

            Image thumbnail = null;
            foreach (string ext in exts)
            {
                string fullPath = filename + ext;
                if (System.IO.File.Exists(fullPath))
                {
                    thumbnail = LoadImage(fullPath, maxSize);
                    if (thumbnail != null)
                        break;
                }
            }
            return thumbnail;
        }
    }
}
