/*
 * A zip package of scene files, built on SharpZipLib. It works in one of two modes: write mode,
 * where Create makes a ZipOutputStream and CopyIntoPackage or AddNewFile append entries, or read
 * mode, where a ZipFile opened on an existing file serves GetFile, CopyOutOfPackage and
 * CopyAllFiles. Open and Close count references: the first Open picks the mode by whether the file
 * exists, later Opens only add to the count, and the last Close finishes and closes whichever
 * stream is open. Write methods use _output and read methods use _file, so the mode decides which
 * calls can work.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

namespace ZalroFen.Shared
{
  public class ScenePackage
  {
    string _filename;
    ZipOutputStream _output;
    ZipFile _file;
    /// <summary>
    /// Names written during this session. In write mode, HasFile and GetUniqueName check this list
    /// instead of the archive.
    /// </summary>
    List<string> _addedFiles;
    int _refCount;

    public ScenePackage (string filename)
    {
      _filename = filename;
      _output = null;
      _file = null;
      _addedFiles = new List<string>();
      _refCount = 0;
    }

    ~ScenePackage ()
    {

    }

    public string Filename
    {
      get
      {
        return _filename;
      }
    }

    /// <summary>
    /// FileMode.Create truncates any existing file. The count is set straight to 1, so calling this
    /// after Open resets any nesting.
    /// </summary>
    public void Create()
    {
      _output = new ZipOutputStream (new FileStream (_filename, FileMode.Create));
      _addedFiles = new List<string>();
      _refCount = 1;
    }

    /// <summary>
    /// Example: on a missing file the first Open calls Create and returns 1; a second Open returns
    /// 2; Close returns 1; the next Close returns 0 and finishes the zip.
    /// </summary>
    public int Open ()
    {
      if (_refCount < 1)
      {
        if (!File.Exists (_filename))
        {
          Create();
        }
        else
        {
          _file = new ZipFile (_filename);
        }
        _refCount = 1;
      }
      else
      {
        _refCount ++;
      }

      return _refCount;
    }

    /// <summary>
    /// Does nothing and returns 0 when already closed. Finish writes the zip's central directory
    /// before the underlying file is closed.
    /// </summary>
    public int Close ()
    {
      if (_refCount > 0)
      {
        _refCount --;
        if (_refCount < 1)
        {
          if (_output != null)
          {
            _output.Finish();
            _output.Close();
            _output = null;
          }

          if (_file != null)
          {
            _file.Close();
            _file = null;
          }
        }
      }

      return _refCount;
    }

    /// <summary>
    /// The entry is named after the file name alone, with its directory removed.
    /// </summary>
    public void CopyIntoPackage (string filename)
    {
      CopyIntoPackage (filename, Path.GetFileName (filename));
    }

    /// <summary>
    /// The fallback runs only when the FileStream constructor itself failed, which leaves file
    /// null. Path.GetTempFileName creates an empty file, so File.Copy needs overwrite set to true.
    /// A failure to delete the temp file is ignored.
    /// </summary>
    public void CopyIntoPackage (string filename, string name)
    {
      FileStream file = null;
      try
      {
        file = new FileStream (filename, FileMode.Open, FileAccess.Read);
        CopyIntoPackage (file, name);
      }
      catch (IOException) when (file == null)
      {
        // Ok, the file could not be opened, it is probably locked, try copying it to a temp file
        // and copy that ... (a failure while its entry is written reaches the caller)

        string tempFile = Path.GetTempFileName();

        File.Copy (filename, tempFile, true);

        CopyIntoPackage (tempFile, name);

        try
        {
          File.Delete (tempFile);
        }
        catch
        {
        }        
      }
      finally
      {
        if (file != null)
        {
          file.Close();
        }
      }
    }

    /// <summary>
    /// Starts a new entry and copies the stream into it until Read returns 0; the stream is not
    /// closed here.
    /// </summary>
    public void CopyIntoPackage (Stream stream, string name)
    {
      ZipEntry entry = new ZipEntry (name);
      _output.PutNextEntry (entry);
      CopyStream (stream, _output);

      _addedFiles.Add (name);
    }

    /// <summary>
    /// Copies only the files directly inside folder, not subfolders, joining names with a
    /// backslash. Example: name "tex" and file "a.png" make "tex\a.png", the form CopyOutOfPackage
    /// matches.
    /// </summary>
    public void CopyFolderIntoPackage (string folder, string name)
    {
      string filename;
      DirectoryInfo dir = new DirectoryInfo (folder);
      foreach (FileInfo file in dir.GetFiles())
      {
        filename = name + "\\" + file.Name;
        CopyIntoPackage (file.FullName, filename);
      }
    }

    /// <summary>
    /// Returns the package's own output stream, positioned inside the new entry. Writes go to this
    /// entry until the next entry is started, and the caller should not close the stream.
    /// </summary>
    public Stream AddNewFile (string name)
    {
      ZipEntry entry = new ZipEntry(name);
      _output.PutNextEntry (entry);

      _addedFiles.Add (name);

      return _output;
    }

    /// <summary>
    /// Read mode only. Returns null when the package has no entry with that name.
    /// </summary>
    public Stream GetFile (string name)
    {
      ZipEntry entry = _file.GetEntry (name);
      if (entry == null)
      {
        return null;
      }

      return _file.GetInputStream (entry);
    }

    /// <summary>
    /// In write mode, only entries added in this session are known.
    /// </summary>
    public bool HasFile (string name)
    {
      if (_file == null)
      {
        return _addedFiles.Contains (name);
      }
      else
      {
        return (_file.GetEntry (name) != null);
      }
    }

    /// <summary>
    /// The trailing backslash makes "tex" match "tex\..." but not "texture\...". Entries are
    /// flattened to bare file names in destFolder, and any existing files there are overwritten.
    /// </summary>
    public void CopyOutOfPackage (string folder, string destFolder)
    {
      if (!folder.EndsWith ("\\"))
      {
        folder += "\\";
      }
      foreach (ZipEntry entry in _file)
      {
        if (entry.Name.StartsWith (folder))
        {
          string filename = Path.Combine (destFolder, Path.GetFileName (entry.Name));
          using (Stream input = _file.GetInputStream (entry))
          using (FileStream output = new FileStream (filename, FileMode.Create))
          {
            CopyStream (input, output);
          }
        }
      }
    }

    /// <summary>
    /// Copies only entries the destination does not already have, so the destination must be open
    /// in write mode.
    /// </summary>
    public void CopyAllFiles (ScenePackage destination)
    {
      foreach (ZipEntry entry in _file)
      {
        if (!destination.HasFile (entry.Name))
        {
          Stream input = _file.GetInputStream (entry);
          destination.CopyIntoPackage (input, entry.Name);
        }
      }
    }

    /// <summary>
    /// Example: prefix "layer" and extension ".png" try layer0.png, then layer1.png, and so on.
    /// Read mode checks the archive ignoring case; write mode checks the added names exactly.
    /// </summary>
    public string GetUniqueName (string prefix, string extension)
    {
      int count = 0;
      string name = prefix + count.ToString() + extension;
      while ((_file != null && _file.FindEntry (name, true) >= 0) || 
             (_file == null && _addedFiles.Contains (name)))
      {
        count ++;
        name = prefix + count.ToString() + extension;
      }
      return name;
    }

    /// <summary>
    /// Copies in chunks of up to 1,000,000 bytes until Read returns 0; the final Write of 0 bytes
    /// has no effect.
    /// </summary>
    private void CopyStream (Stream source, Stream dest)
    {
      int bytes;
      byte[] buffer = new byte[1000000];
      bytes = 1;
      while (bytes > 0)
      {
        bytes = source.Read (buffer, 0, buffer.Length);
        dest.Write (buffer, 0, bytes);
      }

      dest.Flush();
    }
  }
}
