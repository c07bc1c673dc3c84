/*
 * Declares a COM-visible contract for zipping and unzipping files, plus an enum of scene file
 * layer kinds.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalroFen.Shared
{
    [ComVisible(true), Guid("737B2E5E-68DF-407b-814D-373B274218ED")]
    public interface IZipHelper
    {
        bool Unzip(string zipFileName, string targetDirectory, string fileFilter);
        bool Zip(string zipFileName, string sourceDirectory, bool recurse, string fileFilter);
        String UnzipToTempFolder(string zipFileName);
        String GetLastError();
    }

    /// <summary>
    /// The explicit values keep each member's number fixed even if members are reordered.
    /// </summary>
    public enum SceneFileLayerType
    {
        Image = 0,          // ImageRectangle
        ModelPoints = 1,    // PointMarker
        Extruded = 2,       // Extruded3D
    }
}
