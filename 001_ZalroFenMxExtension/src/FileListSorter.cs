using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.IO;

namespace ZalroFen.MxExtension
{
    /// <summary>
    /// Represents a sorting module for a list of FileInfo structures
    /// </summary>
    public class FileListSorter : IComparer
    {
        /// <summary>
        /// The current column being sorted
        /// </summary>
        public FileListColumn SortColumn;

        /// <summary>
        /// The direction in which to sort. Only use Ascending and Descending; not None
        /// </summary>
        public SortOrder SortDirection = SortOrder.Ascending;

        #region IComparer Members

        /// <summary>
        /// Compares two list view items
        /// </summary>
        /// <param name="x">A ListViewItem to compare</param>
        /// <param name="y">Another ListViewItem to compare</param>
        /// <returns>A value indicating the sort order of the two items
        /// -1 indicates that X comes before Y in sort order
        /// 1 indicates that Y comes before X in sort order
        /// 0 indicates that order does not matter
        /// </returns>
        public int Compare(object x, object y)
        {
            int result;

            ListViewItem item1 = (ListViewItem)x;
            ListViewItem item2 = (ListViewItem)y;
            // Modified and Size read the FileInfo in each item's Tag, so items sorted on those
            // columns must carry a FileInfo Tag or the cast throws.
            switch (SortColumn)
            {
                case FileListColumn.Modified:
                    result = ((FileInfo)item1.Tag).LastWriteTime.CompareTo(((FileInfo)item2.Tag).LastWriteTime);
                    break;
                case FileListColumn.Size:
                    result = ((FileInfo)item1.Tag).Length.CompareTo(((FileInfo)item2.Tag).Length);
                    break;
                case FileListColumn.Name:
                    // Name and Type compare the first and second subitem text with the
                    // culture-sensitive string CompareTo, which is case-insensitive in ordering.
                    result = item1.SubItems[0].Text.CompareTo(item2.SubItems[0].Text);
                    break;
                case FileListColumn.Type:
                    result = item1.SubItems[1].Text.CompareTo(item2.SubItems[1].Text);
                    break;
                default:
                    // Any other column falls back to the item's own text.
                    result = item1.Text.CompareTo(item2.Text);
                    break;
            }

            // Any direction other than Descending, including None, sorts ascending.
            if (SortDirection == SortOrder.Descending)
            {
                // Flipping the sign reverses the order; ties stay zero.
                result *= -1;
            }

            return result;
        }


        #endregion
    }
}
