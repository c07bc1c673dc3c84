/*
 * Converts between library paths and full file-system paths. A library path is relative to
 * FixedSettings.LibraryRoot or carries the LibPathKey prefix. Files and folders are sorted into
 * environment, material, model or generic LibraryItem objects. The class also keeps the static
 * Favorites and Recent lists that the rest of the extension shares. LoadSettings and SaveSettings
 * round-trip both lists through two XML files in FixedSettings.AppDataDir, and loaded entries pass
 * through MakeLibraryItem so their subclasses are rebuilt. GetFullPath underlies the directory
 * checks, template loading and recent-list matching, so LibraryRoot must be set before any of
 * these run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using ESRI.ArcGIS.Carto;

namespace ZalroFen.MxExtension
{
    public class Library
    {
        /// <summary>
        /// Marks a path as relative to the library root; GetLibraryPath adds it, while GetFullPath
        /// and GetNicePath strip it.
        /// </summary>
        public const string LibPathKey = @"$LIBRARY\";

        /// <summary>
        /// Any exception is swallowed, and each list is replaced only when its file exists, so a
        /// missing file keeps the list as it was.
        /// </summary>
        public static void LoadSettings()
        {
            try
            {
                string filename = Path.Combine(FixedSettings.AppDataDir, "LibraryFavorites.xml");
                if (File.Exists(filename))
                {
                    _favorites.Clear();
                    ArrayList list = (ArrayList)XmlSerialize.LoadFromFile(filename, typeof(ArrayList));
                    // Deserialized entries come back as plain LibraryItem objects. MakeLibraryItem
                    // rebuilds Environment, Material and Model entries as their subclasses with
                    // locations in library form, and keeps Generic entries as they are.
                    foreach (LibraryItem item in list)
                        _favorites.Add(Library.MakeLibraryItem(item));
                }

                filename = Path.Combine(FixedSettings.AppDataDir, "LibraryRecent.xml");
                if (File.Exists(filename))
                {
                    _recent.Clear();
                    ArrayList list = (ArrayList)XmlSerialize.LoadFromFile(filename, typeof(ArrayList));
                    foreach (LibraryItem item in list)
                        _recent.Add(Library.MakeLibraryItem(item));
                }
            }
            catch (Exception)
            {
            }
        }

        public static void SaveSettings()
        {
            try
            {
                // The directory is created first so the two saves below have somewhere to write;
                // errors are ignored as in LoadSettings.
                if (!Directory.Exists(FixedSettings.AppDataDir)) Directory.CreateDirectory(FixedSettings.AppDataDir);

                string filename = Path.Combine(FixedSettings.AppDataDir, "LibraryFavorites.xml");
                // Wrapped in an ArrayList to match the type LoadSettings reads back.
                XmlSerialize.SaveToFile(filename, new ArrayList(_favorites));

                filename = Path.Combine(FixedSettings.AppDataDir, "LibraryRecent.xml");
                XmlSerialize.SaveToFile(filename, new ArrayList(_recent));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Any unrooted path counts as a library path even without the prefix: trees\oak.3ds is
        /// true, C:\maps\a.3ds is false, and null or empty is false.
        /// </summary>
        public static bool IsLibraryPath(string path)
        {
            if (String.IsNullOrEmpty(path)) return false;
            if (path.StartsWith(LibPathKey)) return true;
            return !Path.IsPathRooted(path);
        }

        /// <summary>
        /// Library paths are resolved against the root after the prefix is stripped and backslashes
        /// are turned into the platform separator; rooted paths pass through. With root D:\Lib,
        /// both $LIBRARY\trees\oak.3ds and trees\oak.3ds give D:\Lib\trees\oak.3ds.
        /// </summary>
        public static string GetFullPath(string libFileName)
        {
            string path = FixedSettings.LibraryRoot, prevPath;

            if (IsLibraryPath(libFileName))
            {
                if (libFileName.StartsWith(LibPathKey))
                {
                    libFileName = libFileName.Substring(LibPathKey.Length);
                }
                prevPath = Path.Combine(path, libFileName.Replace('\\', Path.DirectorySeparatorChar));
            }
            else if (Path.IsPathRooted(libFileName))
            {
                prevPath = libFileName;
            }
            else
            {
                // Reached only when the name is null or empty, since every other input is caught
                // by one of the branches above; an empty name yields the root itself.
                prevPath = Path.Combine(path, libFileName);
            }

            return prevPath;
        }

        /// <summary>
        /// The root match ignores case, and the text after the root's length is appended to the
        /// prefix unchanged. Rooted paths outside the root and already-prefixed paths are returned
        /// as given; any other relative name just gains the prefix.
        /// </summary>
        public static string GetLibraryPath(string fsFileName)
        {
            string path;
            if (fsFileName.ToLower().StartsWith(FixedSettings.LibraryRoot.ToLower()))
            {
                path = LibPathKey + fsFileName.Substring(FixedSettings.LibraryRoot.Length);
            }
            else if (Path.IsPathRooted(fsFileName) || fsFileName.StartsWith(LibPathKey))
            {
                path = fsFileName;
            }
            else
            {
                path = LibPathKey + fsFileName;
            }
            return path;
        }

        /// <summary>
        /// Only the LibPathKey prefix is removed; any other path is returned as it is.
        /// </summary>
        public static string GetNicePath(string libFileName)
        {
            if (IsLibraryPath(libFileName) && libFileName.StartsWith(LibPathKey))
                return libFileName.Substring(Library.LibPathKey.Length);
            return libFileName;
        }

        /// <summary>
        /// A name with any directory part is resolved by GetFullPath without checking that it
        /// exists. A bare file name is searched depth-first through the root's folder tree with an
        /// explicit stack, returning the first match or null.
        /// </summary>
        public static string SearchLibrary(string filename)
        {
            if (Path.GetFileName(filename) != filename)
            {
                return GetFullPath(filename);
            }

            Stack<DirectoryInfo> dirs = new Stack<DirectoryInfo>();
            dirs.Push(new DirectoryInfo(FixedSettings.LibraryRoot));
            while (dirs.Count > 0)
            {
                DirectoryInfo dir = dirs.Pop();
                string filePath = Path.Combine(dir.FullName, filename);
                if (File.Exists(filePath))
                {
                    return filePath;
                }

                // Subfolders pushed last are popped first, so siblings are visited in the reverse
                // of the order GetDirectories returns them.
                foreach (DirectoryInfo d in dir.GetDirectories())
                {
                    dirs.Push(d);
                }
            }

            return null;
        }

        /// <summary>
        /// Order matters here. A folder under a backgrounds folder becomes an environment, and any
        /// other existing folder becomes a generic item before extensions are looked at, so a
        /// folder named like an image is never made a material. Errors while checking for the
        /// folder are ignored.
        /// </summary>
        public static LibraryItem MakeLibraryItem(string filename)
        {
            if (Library.IsEnvironment(filename))
                return new LibraryEnvironment(filename);

            try
            {
                if (System.IO.Directory.Exists(Library.GetFullPath(filename)))
                    return new LibraryItem(filename);
            }
            catch { }

            string ext = Path.GetExtension(filename);
            if (Library.IsImageFile(ext) || Library.IsMaterialFile(ext))
            {
                return new LibraryMaterial(filename);
            }
            else if (Library.IsModelFile(ext))
            {
                return new LibraryModel(filename);
            }
            else
                return new LibraryItem(filename);
        }

        /// <summary>
        /// Rebuilds the subclass from a deserialized item's ItemType, normalizing Location with
        /// GetLibraryPath; Generic and unknown types return the same instance.
        /// </summary>
        public static LibraryItem MakeLibraryItem(LibraryItem source)
        {
            switch (source.ItemType)
            {
                case LibraryItemType.Environment:
                    return new LibraryEnvironment(GetLibraryPath(source.Location));
                case LibraryItemType.Material:
                    return new LibraryMaterial(GetLibraryPath(source.Location));
                case LibraryItemType.Model:
                    return new LibraryModel(GetLibraryPath(source.Location));
                case LibraryItemType.Generic:
                default:
                    return source;
            }
        }

        /// <summary>
        /// The path may be in library form; any load failure yields null instead of an exception.
        /// </summary>
        public static LayerTemplate LoadTemplate(string path)
        {
            path = GetFullPath(path);
            try
            {
                return LayerTemplate.LoadFromFile(path);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Expects the extension with its leading dot, as Path.GetExtension gives it, and ignores
        /// case. An empty extension matches none of the three checks.
        /// </summary>
        public static bool IsImageFile(string extension)
        {
            switch (extension.ToLower())
            {
                case ".jpg":
                case ".gif":
                case ".png":
                case ".bmp":
                case ".tif":
                    return true;
            }
            return false;
        }

        public static bool IsModelFile(string extension)
        {
            switch (extension.ToLower())
            {
                case ".3ds":
                case ".kmz":
                case ".flt":
                case ".dae":
                    return true;
            }
            return false;
        }

        public static bool IsMaterialFile(string extension)
        {
            switch (extension.ToLower())
            {
                case ".template":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True only for an existing folder whose parent folder is named backgrounds in any case,
        /// e.g. D:\Lib\backgrounds\sky. For a drive root GetDirectoryName gives null, the call on
        /// it throws, and the catch turns that into false.
        /// </summary>
        public static bool IsEnvironment(string location)
        {
            string path = Library.GetFullPath(location);
            if (Directory.Exists(path))
            {
                try
                {
                    string par = Path.GetDirectoryName(path);
                    if (par.ToLower().EndsWith(Path.DirectorySeparatorChar + "backgrounds"))
                        return true;
                }
                catch { }
            }

            return false;
        }

        private static List<LibraryItem> _favorites = new List<LibraryItem>();
        public static List<LibraryItem> Favorites { get { return _favorites; } }
        /// <summary>
        /// Duplicates are judged by the stored Location text, ignoring case, without resolving
        /// through GetFullPath as AddToRecent does.
        /// </summary>
        public static void AddToFavorites(LibraryItem item)
        {
            foreach (LibraryItem libItem in _favorites)
                if (libItem.Location.ToLower() == item.Location.ToLower())
                    return;

            _favorites.Add(item);
        }

        private static List<LibraryItem> _recent = new List<LibraryItem>();
        public static List<LibraryItem> Recent { get { return _recent; } }
        /// <summary>
        /// Entries match by resolved full path, ignoring case. A match is moved to the front
        /// instead of being duplicated, and the list is trimmed to 20 entries by dropping from the
        /// end.
        /// </summary>
        public static void AddToRecent(LibraryItem item)
        {
            LibraryItem itemToRemove = null;
            foreach (LibraryItem libItem in _recent)
            {
                if (Library.GetFullPath(libItem.Location).ToLower() == Library.GetFullPath(item.Location).ToLower())
                {
                    itemToRemove = libItem;
                    break;
                }
            }
            if (itemToRemove != null)
                _recent.Remove(itemToRemove);

            _recent.Insert(0, item);
            while (_recent.Count > 20)
                _recent.RemoveAt(20);
        }
    }
}
