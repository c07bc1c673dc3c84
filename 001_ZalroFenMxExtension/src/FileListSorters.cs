using System;
using System.Collections.Generic;
using System.IO;

namespace ZalroFen.MxExtension
{
    /// <summary>
    /// Represents a sorting module for a list of FileInfos
    /// </summary>
    public class FileInfoComparer : IComparer<FileInfo>
    {
        #region IComparer Members

        /// <summary>
        /// Compares two FileInfos
        /// </summary>
        /// <param name="x">A FileInfo to compare</param>
        /// <param name="y">Another FileInfo to compare</param>
        /// <returns>A value indicating the sort order of the two FileInfos
        /// -1 indicates that X comes before Y in sort order
        /// 1 indicates that Y comes before X in sort order
        /// 0 indicates that order does not matter
        /// </returns>
        public int Compare(FileInfo x, FileInfo y)
        {
            // Culture-sensitive ordinal-free comparison of the bare file name, so files with the
            // same name in different folders compare equal.
            return x.Name.CompareTo(y.Name);
        }

        #endregion
    }

    /// <summary>
    /// Represents a sorting module for a list of DirectoryInfo
    /// </summary>
    public class DirectoryInfoComparer : IComparer<DirectoryInfo>
    {
        #region IComparer Members

        /// <summary>
        /// Compares two DirectoryInfos
        /// </summary>
        /// <param name="x">A DirectoryInfo to compare</param>
        /// <param name="y">Another DirectoryInfo to compare</param>
        /// <returns>A value indicating the sort order of the two DirectoryInfos
        /// -1 indicates that X comes before Y in sort order
        /// 1 indicates that Y comes before X in sort order
        /// 0 indicates that order does not matter
        /// </returns>
        public int Compare(DirectoryInfo x, DirectoryInfo y)
        {
            // Only the leaf directory name is compared, not the full path, so equal names from
            // different parents tie.
            return x.Name.CompareTo(y.Name);
        }

        #endregion
    }

    /// <summary>
    /// Represents a sorting module for a list of DriveInfo
    /// </summary>
    public class DriveInfoComparer : IComparer<DriveInfo>
    {
        #region IComparer Members

        /// <summary>
        /// Compares two DrivesInfos
        /// </summary>
        /// <param name="x">A DriveInfo to compare</param>
        /// <param name="y">Another DriveInfo to compare</param>
        /// <returns>A value indicating the sort order of the two DriveInfos
        /// -1 indicates that X comes before Y in sort order
        /// 1 indicates that Y comes before X in sort order
        /// 0 indicates that order does not matter
        /// </returns>
        public int Compare(DriveInfo x, DriveInfo y)
        {
            // Drive names are roots such as a letter followed by a colon and separator, so this
            // orders drives by letter.
            return x.Name.CompareTo(y.Name);
        }

        #endregion
    }
}
