using System;
using System.Drawing;
using System.IO;

using ZalroFen.Shared;

namespace ZalroFen.MxExtension {
  /// <summary>
  /// Represents an item that can be stored in and retrieved from a library.
  /// </summary>
  [XmlPersist]
  public class LibraryItem {
    /// <summary>
    /// Stays Unknown when the location is null or empty, and also for an extension that is neither
    /// material, image nor model.
    /// </summary>
    private LibraryItemType _itemType;
    private string _location;

    private Image _thumbnail;
    private Image _largeThumbnail;

    public LibraryItem() {
    }

    public LibraryItem(string location) {
      SetLocation(location);
    }

    [XmlPersist]
    public virtual LibraryItemType ItemType {
      get { return _itemType; }
    }

    [XmlPersist]
    public virtual string Location {
      get { return _location; }
      set { SetLocation(value); }
    }

    /// <summary>
    /// The base name of the item, i.e. its filename without the directory.
    /// </summary>
    public virtual String Name {
      get { return System.IO.Path.GetFileName(_location?.Replace('\\', System.IO.Path.DirectorySeparatorChar)); }
    }

    public bool Empty {
      get { return String.IsNullOrEmpty(_location); }
    }

    /// <summary>
    /// Returns a small thumbnail image that can be displayed as a view of the item.
    /// </summary>
    public Image Thumbnail {
      get {
        if (_thumbnail == null) {
          // Loaded lazily on first access and cached; a blank 64x64 bitmap stands in when no image
          // can be loaded, so callers never get null.
          _thumbnail = LoadThumbnail(64);
          if (_thumbnail == null) {
            _thumbnail = new Bitmap(64, 64);
          }
        }
        return _thumbnail;
      }
      set {
        _thumbnail = value;
      }
    }

    /// <summary>
    /// Returns a large thumbnail image that can be displayed as a view of the item.
    /// </summary>
    public Image LargeThumbnail {
      get {
        if (_largeThumbnail == null) {
          // Same caching rule as Thumbnail, at 192 pixels.
          _largeThumbnail = LoadThumbnail(192);
          if (_largeThumbnail == null) {
            _largeThumbnail = new Bitmap(192, 192);
          }
        }
        return _largeThumbnail;
      }
      set {
        _largeThumbnail = value;
      }
    }

    /// <summary>
    /// Forces the specified location for this item, overriding any logic that might change it.
    /// </summary>
    public void ForceLocation(string location) {
      // Bypasses SetLocation, so ItemType is left as it was and the path is stored exactly as
      // given.
      _location = location;
    }

    protected virtual Image LoadThumbnail(int maxSize) {
      return new Bitmap(maxSize, maxSize);
    }

    protected virtual void SetLocation(string location) {
      // An empty location resets the type but keeps any previous _location.
      if (string.IsNullOrEmpty(location)) {
        _itemType = LibraryItemType.Unknown;
        return;
      }
      //Environment
      if (Library.IsEnvironment(location)) {
        _location = Library.GetLibraryPath(location);
        _itemType = LibraryItemType.Environment;
        return;
      }
      //Recognize library folders
      _itemType = LibraryItemType.Unknown;
      // Directory.Exists is checked on the full path, while the stored location is the
      // library-relative form.
      string fullpath = Library.GetFullPath(location);
        
      try {
        if (System.IO.Directory.Exists(fullpath))
          _itemType = LibraryItemType.Folder;
      } catch {
      }

      _location = Library.GetLibraryPath(location);

      if (_itemType == LibraryItemType.Unknown) {
        string extension = System.IO.Path.GetExtension(location);
        // A file with no extension is rejected; a folder never reaches this point because its type
        // is already Folder.
        if (string.IsNullOrEmpty(extension)) throw new ArgumentException("Unknown library item type");
        if ((Library.IsMaterialFile(extension)) || (Library.IsImageFile(extension))) {
          _itemType = LibraryItemType.Material;
        } else if (Library.IsModelFile(extension)) {
          _itemType = LibraryItemType.Model;
        }           
      }
    }

    protected Image LoadImage(string filename, int maxSize) {
      Image image = null;
      if (!String.IsNullOrEmpty(filename)) {
        filename = Library.GetFullPath(filename);
        try {
          Image fullsize = Image.FromFile(filename);
          if (fullsize != null) {
            // Only shrinks, never enlarges. Example: 400x200 with maxSize 64 gives ratio 2, so
            // 64x32; 200x400 gives 32x64.
            if ((fullsize.Width > maxSize) || (fullsize.Height > maxSize)) {
              int width, height;
              double ratio = ((double)fullsize.Width) / fullsize.Height;
              if (fullsize.Width > fullsize.Height) {
                width = maxSize;
                height = (int)(maxSize / ratio);
              } else {
                height = maxSize;
                width = (int)(maxSize * ratio);
              }
              image = ImageUtil.ResizeImage(fullsize, width, height);
              fullsize.Dispose();
            } else {
              image = fullsize;
            }
          }
        } catch { }
      }
      return image;
    }
  }  
}
