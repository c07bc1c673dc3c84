/*
 * Exposes zip extraction and creation through COM by wrapping SharpZipLib's FastZip. Each Unzip or
 * Zip call clears the stored error, catches any exception and returns false instead. A caller
 * therefore learns what failed only by calling GetLastError on the same instance, before another
 * call overwrites the error.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

using ICSharpCode.SharpZipLib.Zip;

namespace ZalroFen.Shared
{
    /// <summary>
    /// ActiveX wrapper for ICSharpCode.SharpZipLib.Zip.FastZip
    /// </summary>
    [
    ComVisible(true),
    Guid("747B5396-5B8E-460d-9C81-DA9396EF1A0E"),
    ClassInterface(ClassInterfaceType.None)
    ]
    
    public class ZipHelper : IZipHelper
    {
        private Exception _lastError;

        public bool Unzip(string zipFileName, string targetDirectory, string fileFilter)
        {
            _lastError = null;
      
            FastZip zipper = new FastZip();

            try
            {
                zipper.ExtractZip(zipFileName, targetDirectory, fileFilter);
                return true;
            }
            catch (Exception ex)
            {
                _lastError = ex;
                return false;
            }
        }
        public string UnzipToTempFolder(string zipFileName)
        {
            // Get the system temp path
            string tmp = Path.GetTempPath();
            string id = Path.GetRandomFileName();
            
            string targetFolder = Path.Combine(tmp, id);
            // Make sure we are not overwriting something else!
            while ((Directory.Exists(targetFolder)) || (File.Exists(targetFolder)))
            {
                id = Path.GetRandomFileName();
                targetFolder = Path.Combine(tmp, id);
            }

            // Returns the new folder's path on success or null on failure; on success the folder
            // is left for the caller to delete.
            if (Unzip(zipFileName, targetFolder, ""))
            {
                return targetFolder;
            }
            else
            {
                return null;
            }
        }

        public bool Zip(string zipFileName, string sourceDirectory, bool recurse, string fileFilter)
        {
            _lastError = null;

            FastZip zipper = new FastZip();

            try
            {
                // The recurse flag controls whether subfolders of sourceDirectory are included,
                // and fileFilter is passed to FastZip unchanged.
                zipper.CreateZip(zipFileName, sourceDirectory, recurse, fileFilter);
                return true;
            }
            catch (Exception ex)
            {
                _lastError = ex;
                return false;
            }
        }

        /// <summary>
        /// Gives only the exception's Message text, or an empty string when the last call succeeded
        /// or none has run.
        /// </summary>
        public string GetLastError()
        {
            if (_lastError != null)
            {
                return _lastError.Message;
            }
            else
            {
                return "";
            }
        }
    }
}
