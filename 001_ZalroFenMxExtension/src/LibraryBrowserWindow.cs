/*
 * Shows a modal picker for model, material and background items drawn from a library folder,
 * favorites, a recent list and local drives. The static Show reuses one cached window, applies
 * title, options and browse type, then returns the accepted items on OK or an empty list
 * otherwise. The left tree is built once, on first load, with Recent, Favorites, Library and My
 * Computer roots. Deeper folders load lazily: a lone placeholder child is swapped for real folders
 * when its node is about to expand. Each node's Tag holds a NodeInfo whose Type and Path decide
 * how ListContents fills the right-hand list, filtered by what BrowseType allows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using ZalroFen.Shared;

namespace ZalroFen.MxExtension
{
    /// <summary>
    /// Show reuses the same instance, so the tree, expanded folders and selection persist between
    /// calls; OnLoad builds the roots only while the tree is still empty.
    /// </summary>
    public class LibraryBrowserWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Drawing resources shared by all instances and created together in lstFolder_DrawItem the
        /// first time a thumbnail is drawn in large-icon view; a null format means none of the four
        /// exist yet.
        /// </summary>
        static private StringFormat _listViewItemFormat = null;
        static private Brush _listViewSelBackBrush = null;
        static private Brush _listViewTextBrush = null;
        static private Brush _listViewSelTextBrush = null;

        /// <summary>
        /// Becomes the list view's ListViewItemSorter in OnLoad; column clicks change its column or
        /// direction and then re-sort the list.
        /// </summary>
        private FileListSorter _sorter;

        /// <summary>
        /// Root folder that Library nodes store their paths relative to; it is read once in the
        /// constructor, so a reused window keeps the same root.
        /// </summary>
        private string _libraryRoot;
        /// <summary>
        /// Filled by AcceptAndClose and handed out by Items and Show; each accept clears and
        /// refills this same list object.
        /// </summary>
        private List<LibraryItem> _items;
        private List<LibraryItem> _recentFiles;

        private LibraryBrowseType _browseType;
        /// <summary>
        /// The tree nodes kept in these fields are created while the tree is built: _envNode and
        /// _matNode by ListFolders, the Favorites nodes by ListFavorites, _recentNode by
        /// ListRecent.
        /// </summary>
        private TreeNode _recentNode;
        private TreeNode _envNode;
        private TreeNode _matNode;
        private TreeNode _favNode;
        private TreeNode _favModelNode;
        private TreeNode _favMatNode;
        private TreeNode _favEnvNode;
        /// <summary>
        /// Lower-case extensions with leading dot, rebuilt by the BrowseType setter; ListContents
        /// lists a file only if its extension is here.
        /// </summary>
        private List<string> _allowedExtensions;
        /// <summary>
        /// Item types allowed into the list; every candidate item from any node type is checked
        /// against it before being shown.
        /// </summary>
        private List<LibraryItemType> _allowedTypes;
        private LibraryBrowseOptions _options;

        /// <summary>
        /// The single window Show hands out; it is replaced when null or disposed, and OnClosed
        /// clears it when Shift is held while closing.
        /// </summary>
        private static LibraryBrowserWindow _instance;

        private IContainer components;
        private SplitContainer Splitter;
        private TreeView Tree;
        private ListView lstFolder;
        private ToolStrip Toolbar;
        private ToolStripDropDownButton btnViews;
        private ToolStripMenuItem mnuThumbnails;
        private ToolStripMenuItem mnuList;
        private ToolStripMenuItem mnuDetails;
        private ToolStripContainer toolStrips;
        private ImageList TreeImages;
        private ColumnHeader colName;
        private ColumnHeader colType;
        private ContextMenuStrip FolderContextMenu;
        private ToolStripMenuItem mnuFolderAddToFavorites;
        private Button btnCancel;
        private Button btnOpen;
        private ImageList FolderLargeImages;
        private ContextMenuStrip ItemContextMenu;
        private ToolStripMenuItem mnuAddToFavorites;

        /// <summary>
        /// Options are applied before the browse type, and SelectStartNode runs last so the start
        /// node follows the new options. On the very first call the tree is still empty, so OnLoad
        /// repeats the start selection once the nodes exist. The returned list is the window's own
        /// _items, not a copy.
        /// </summary>
        public static List<LibraryItem> Show(IWin32Window owner, string title,
            LibraryBrowseType browseType, LibraryBrowseOptions options)
        {
            if (_instance == null || _instance.IsDisposed)
            {
                _instance = new LibraryBrowserWindow();
            }

            _instance.Text = title;
            _instance.BrowseOptions = options;
            _instance.BrowseType = browseType;
            _instance.SelectStartNode();
            // Only AcceptAndClose sets DialogResult to OK; Cancel, Escape or closing the window
            // lead to the empty list below.
            if (_instance.ShowDialog(owner) == DialogResult.OK)
            {
                return _instance.Items;
            }

            return new List<LibraryItem>();
        }

        private static void Instance_FormClosed(object sender, FormClosedEventArgs e)
        {
            LibraryBrowserWindow window = _instance;
        }

        /// <summary>
        /// BrowseType only rebuilds lists, so it can run before InitializeComponent; ListViewMode
        /// touches lstFolder and must come after it. The large-icon view set last replaces the
        /// Details view that InitializeComponent sets.
        /// </summary>
        public LibraryBrowserWindow()
        {
            BrowseType = LibraryBrowseType.All;
            _items = new List<LibraryItem>();
            _recentFiles = new List<LibraryItem>();
            _libraryRoot = FixedSettings.LibraryRoot;
            _sorter = new FileListSorter();
            _sorter.SortColumn = FileListColumn.Name;
            _envNode = null;
            _matNode = null;
            _favNode = null;
            _favModelNode = null;
            _favMatNode = null;
            _favEnvNode = null;
            InitializeComponent();

            ListViewMode = View.LargeIcon;
        }

        public bool MultiSelect
        {
            get { return this.lstFolder.MultiSelect; }
            set { this.lstFolder.MultiSelect = value; }
        }

        /// <summary>
        /// View flags are checked in the order Details, LargeIcon, List, so Details|List gives
        /// Details; with none of the three the current view is left alone. Multiselect is always
        /// reset from the flags.
        /// </summary>
        public LibraryBrowseOptions BrowseOptions
        {
            get { return _options; }
            set
            {
                _options = value;
                this.MultiSelect = ((_options & LibraryBrowseOptions.Multiselect) == LibraryBrowseOptions.Multiselect);
                if ((_options & LibraryBrowseOptions.Details) == LibraryBrowseOptions.Details)
                {
                    this.ListViewMode = View.Details;
                }
                else if ((_options & LibraryBrowseOptions.LargeIcon) == LibraryBrowseOptions.LargeIcon)
                {
                    this.ListViewMode = View.LargeIcon;
                }
                else if ((_options & LibraryBrowseOptions.List) == LibraryBrowseOptions.List)
                {
                    this.ListViewMode = View.List;
                }
            }
        }

        /// <summary>
        /// Each flag appends its own entries, so Models|Materials allows both extension sets and
        /// both item types; an empty flag set leaves both lists empty and nothing can be listed.
        /// </summary>
        public LibraryBrowseType BrowseType
        {
            get { return _browseType; }
            set
            {
                _browseType = value;

                _allowedExtensions = new List<string>();
                _allowedTypes = new List<LibraryItemType>();
                if ((_browseType & LibraryBrowseType.Models) == LibraryBrowseType.Models)
                {
                    _allowedExtensions.Add(".3ds");
                    _allowedExtensions.Add(".kmz");
                    _allowedExtensions.Add(".dae");
                    _allowedTypes.Add(LibraryItemType.Model);
                }
                if ((_browseType & LibraryBrowseType.Materials) == LibraryBrowseType.Materials)
                {
                    _allowedExtensions.Add(".bmp");
                    _allowedExtensions.Add(".gif");
                    _allowedExtensions.Add(".jpe");
                    _allowedExtensions.Add(".jpeg");
                    _allowedExtensions.Add(".jpg");
                    _allowedExtensions.Add(".png");
                    _allowedExtensions.Add(".tif");
                    _allowedExtensions.Add(".tiff");
                    _allowedExtensions.Add(".template");
                    _allowedTypes.Add(LibraryItemType.Material);
                }
                // Backgrounds are listed as folders by ListContents, so they need an item type but
                // no file extensions.
                if ((_browseType & LibraryBrowseType.Environments) == LibraryBrowseType.Environments)
                {
                    _allowedTypes.Add(LibraryItemType.Environment);
                }
            }
        }

        public string Title
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        public View ListViewMode
        {
            get { return this.lstFolder.View; }
            set { this.lstFolder.View = value; }
        }

        public List<LibraryItem> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// The first accepted item, or null when nothing was accepted.
        /// </summary>
        public LibraryItem Item
        {
            get
            {
                if (_items.Count > 0) return _items[0];
                return null;
            }
        }

        /// <summary>
        /// Builds a new list from the LibraryItem stored in each selected list item's Tag by
        /// ListContents.
        /// </summary>
        private List<LibraryItem> SelectedItems
        {
            get
            {
                List<LibraryItem> list = new List<LibraryItem>();
                foreach (ListViewItem item in lstFolder.SelectedItems)
                {
                    list.Add((LibraryItem)item.Tag);
                }
                return list;
            }
        }

        private NodeInfo SelectedNodeInfo
        {
            get
            {
                TreeNode node = this.Tree.SelectedNode;
                if (node != null && node.Tag is NodeInfo)
                {
                    return (NodeInfo)node.Tag;
                }
                return null;
            }
        }

        /// <summary>
        /// Does nothing unless a tree node is selected, leaving the dialog open. Every selected
        /// item goes into the result and into the recent list, and settings are saved once after
        /// the loop. Setting DialogResult is what ends ShowDialog.
        /// </summary>
        private void AcceptAndClose()
        {
            if (this.Tree.SelectedNode != null)
            {
                _items.Clear();
                foreach (LibraryItem item in this.SelectedItems)
                {
                    _items.Add(item);
                    Library.AddToRecent(item);
                }

                Library.SaveSettings();
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Walks up the ancestors only, so a node is not its own parent and the Favorites root
        /// itself returns false; a null parent never matches because the loop only compares
        /// non-null ancestors.
        /// </summary>
        private bool HasParent(TreeNode node, TreeNode parent)
        {
            while (node.Parent != null)
            {
                if (node.Parent == parent) return true;
                node = node.Parent;
            }
            return false;
        }

        /// <summary>
        /// Resyncs the tree with the disk for nodes that map to a folder. A collapsed node that
        /// allows placeholders has its children replaced by one placeholder, so the next expand
        /// reloads it from disk. Any other folder node is relisted one level deep, adding new
        /// folders and culling vanished ones. Nodes with a null Tag are skipped along with their
        /// subtrees.
        /// </summary>
        private void RefreshNodes(TreeNodeCollection container)
        {
            foreach (TreeNode child in container)
            {
                NodeInfo nodeinfo = (NodeInfo)child.Tag;
                bool library = false;
                string path = null;

                if (nodeinfo != null)
                {
                    if (nodeinfo.Type == NodeType.Library)
                    {
                        library = true;
                        // Library paths are relative; with root "D:\Lib", the stored "Wood"
                        // becomes "D:\Lib\Wood", and the root node's empty path gives the root
                        // itself.
                        path = Path.Combine(_libraryRoot, nodeinfo.Path);
                    }
                    else if (nodeinfo.Type == NodeType.LocalSystem ||
                        nodeinfo.Type == NodeType.UNC)
                    {
                        path = nodeinfo.Path;
                    }

                    if (!string.IsNullOrEmpty(path))
                    {
                        if (!child.IsExpanded && nodeinfo.AllowPlaceholders)
                        {
                            // A collapsed node with no children stays empty; one with children is
                            // reset to a single placeholder.
                            if (child.Nodes.Count > 0)
                            {
                                child.Nodes.Clear();
                                TreeNode ph = child.Nodes.Add("");
                                ph.Tag = new NodeInfo(NodeType.Placeholder, "");
                            }
                        }
                        else if (!string.IsNullOrEmpty(path))
                        {
                            DirectoryInfo folder = new DirectoryInfo(path);

                            ListFolders(folder, child.Nodes, library, false);
                        }
                    }

                    // A node holding only a placeholder has no loaded children to refresh, so
                    // descent stops there.
                    if (IsShown(child))
                    {
                        RefreshNodes(child.Nodes);
                    }
                }
            }
        }

        /// <summary>
        /// The Recent root has no children; selecting it lists Library.Recent through ListContents.
        /// </summary>
        private void ListRecent(TreeNodeCollection containter)
        {
            _recentNode = containter.Add("Recent");
            _recentNode.Tag = new NodeInfo(NodeType.Recent);
            _recentNode.ImageIndex = 0;
            _recentNode.SelectedImageIndex = _recentNode.ImageIndex;
        }

        /// <summary>
        /// Adds a Favorites root with three category nodes whose NodeInfo path names the item type
        /// ListContents filters Library.Favorites by. Each favorite folder then becomes a
        /// LocalSystem node holding its full path, so listing it later needs no root.
        /// </summary>
        private void ListFavorites(TreeNodeCollection container, bool subFolders)
        {
            _favNode = this.Tree.Nodes.Add("Favorites");
            _favNode.Tag = new NodeInfo(NodeType.Favorites, "");
            _favNode.ImageIndex = 0;
            _favNode.SelectedImageIndex = _favNode.ImageIndex;

            _favEnvNode = _favNode.Nodes.Add("Backgrounds");
            _favEnvNode.Tag = new NodeInfo(NodeType.Favorites, "Backgrounds");
            _favEnvNode.ImageIndex = 5;
            _favEnvNode.SelectedImageIndex = 6;

            _favMatNode = _favNode.Nodes.Add("Materials");
            _favMatNode.Tag = new NodeInfo(NodeType.Favorites, "Materials");
            _favMatNode.ImageIndex = 5;
            _favMatNode.SelectedImageIndex = 6;

            _favModelNode = _favNode.Nodes.Add("Models");
            _favModelNode.Tag = new NodeInfo(NodeType.Favorites, "Models");
            _favModelNode.ImageIndex = 5;
            _favModelNode.SelectedImageIndex = 6;

            TreeNode child;
            DirectoryInfo folder;
            string path;

            foreach (LibraryItem favorite in Library.Favorites)
            {
                if (favorite.ItemType == LibraryItemType.Folder)
                {
                    path = Library.GetFullPath(favorite.Location);

                    child = _favNode.Nodes.Add(favorite.Name);
                    child.Tag = new NodeInfo(NodeType.LocalSystem, path);
                    child.ImageIndex = 5;
                    child.SelectedImageIndex = 6;

                    // A favorite folder gets a placeholder only if it has subfolders; a missing or
                    // unreadable folder throws here and is simply left without one.
                    try
                    {
                        folder = new DirectoryInfo(path);
                        if (folder.GetDirectories().Length > 0)
                        {
                            child = child.Nodes.Add("");
                            child.Tag = new NodeInfo(NodeType.Placeholder);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// The library root is added only when the root path is set and exists. Unlike drives, the
        /// whole library folder tree is loaded at once, except background folders, whose subfolders
        /// are items rather than tree nodes.
        /// </summary>
        private void ListLibrary(TreeNodeCollection container)
        {
            if (!string.IsNullOrEmpty(_libraryRoot) && Directory.Exists(_libraryRoot))
            {
                DirectoryInfo folder = new DirectoryInfo(_libraryRoot);

                TreeNode node = container.Add("Library");
                node.ImageIndex = 0;
                node.SelectedImageIndex = node.ImageIndex;
                node.Tag = new NodeInfo(NodeType.Library, "", false);
                ListFolders(folder, node.Nodes, true, true);
                node.Expand();
            }
        }

        /// <summary>
        /// My Computer gets an empty path, so RefreshNodes and ListContents treat it as having no
        /// folder of its own; its drive children carry the paths.
        /// </summary>
        private void ListMyComputer(TreeNodeCollection container, bool subFolders)
        {
            TreeNode mycomputer = this.Tree.Nodes.Add("My Computer");
            mycomputer.Tag = new NodeInfo(NodeType.LocalSystem, "", false);
            ListAllDrives(mycomputer.Nodes, false);
            mycomputer.Expand();
        }

        /// <summary>
        /// Drives are sorted by DriveInfoComparer. The display name drops the trailing backslash
        /// ("C:\" shows as "C:"), while the Tag keeps drive.Name with it. IsReady is tested before
        /// VolumeLabel, so the label is never read from a drive that is not ready. Every drive gets
        /// a placeholder, even an empty one; expanding an empty drive then just removes it.
        /// </summary>
        private void ListAllDrives(TreeNodeCollection container, bool recursive)
        {
            TreeNode node;
            string name;

            List<DriveInfo> drives = new List<DriveInfo>(DriveInfo.GetDrives());
            drives.Sort(new DriveInfoComparer());

            foreach (DriveInfo drive in drives)
            {
                name = drive.Name;
                if (name.EndsWith(@"\"))
                {
                    name = name.Substring(0, name.Length - 1);
                }

                if ((drive.DriveType & DriveType.Fixed) == DriveType.Fixed && drive.IsReady && !string.IsNullOrEmpty(drive.VolumeLabel))
                {
                    node = container.Add(string.Format("{0} ({1})", drive.VolumeLabel, name));
                }
                else
                {
                    node = container.Add(name);
                }

                node.ContextMenuStrip = this.FolderContextMenu;
                node.Tag = new NodeInfo(NodeType.LocalSystem, drive.Name);
                TreeNode child = node.Nodes.Add("");
                child.Tag = new NodeInfo(NodeType.Placeholder);

                // Image indexes match the TreeImages keys: 1 floppy, 2 hard drive, 3 CD, 4
                // network; any other drive type uses the hard drive image.
                switch (drive.DriveType)
                {
                    case DriveType.Removable: node.ImageIndex = 1; break;
                    case DriveType.Fixed: node.ImageIndex = 2; break;
                    case DriveType.CDRom: node.ImageIndex = 3; break;
                    case DriveType.Network: node.ImageIndex = 4; break;
                    default: node.ImageIndex = 2; break;
                }

                node.SelectedImageIndex = node.ImageIndex;
            }
        }
        /// <summary>
        /// Scratch list filled by SearchForValidDirectories; ListFolders clears it and copies it
        /// first, because a recursive call clears it again.
        /// </summary>
        List<DirectoryInfo> _listofDirs = new List<DirectoryInfo>();
        /// <summary>
        /// Merges the subfolders of folder into container. Nodes whose text matches a folder name
        /// are kept with their children and expanded state, new folders are inserted in name order,
        /// and leftover folder nodes that allow culling are removed. Returns false if anything
        /// throws, which can leave the collection partly updated.
        /// </summary>
        private bool ListFolders(DirectoryInfo folder, TreeNodeCollection container, bool library, bool recursive)
        {
            TreeNode child;
            NodeInfo nodeinfo;
            string path;
            List<DirectoryInfo> list;
            bool isEnvFolder = false, isTemplateFolder = false;
            List<TreeNode> nodesToCull = new List<TreeNode>();

            try
            {
                // Snapshot of the existing children; each one still found on disk is struck off,
                // so whatever remains is stale.
                foreach (TreeNode child1 in container)
                {
                    nodesToCull.Add(child1);
                }

                _listofDirs.Clear();
                list = new List<DirectoryInfo>(SearchForValidDirectories(folder));


                list.Sort(new DirectoryInfoComparer());
                foreach (DirectoryInfo direc in list)
                {
                    // Hidden and system folders are skipped; SearchForValidDirectories already
                    // applies the same test.
                    if ((direc.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden &&
                    (direc.Attributes & FileAttributes.System) != FileAttributes.System)
                    {
                        isEnvFolder = false;
                        isTemplateFolder = false;
                        child = FindNode(container, direc.Name);
                        if (child != null)
                        {
                            nodesToCull.Remove(child);
                        }
                        else
                        {
                            if (library)
                            {
                                // Library nodes store a path relative to the root. With root
                                // "D:\Lib" or "D:\Lib\", the folder "D:\Lib\Wood" stores "Wood".
                                path = direc.FullName.Substring(_libraryRoot.Length).TrimStart(Path.DirectorySeparatorChar);
                            }
                            else
                            {
                                path = direc.FullName;
                            }

                            child = new TreeNode(direc.Name);

                            // Only the first Backgrounds folder seen in the library becomes the
                            // environments node. It stays set for the window's life, so a refresh
                            // finds that node by name and keeps it.
                            if (library && direc.Name == "Backgrounds" && _envNode == null)
                            {
                                child.Text = "Backgrounds";
                                child.Tag = new NodeInfo(NodeType.Environments, path);
                                _envNode = child;
                                isEnvFolder = true;
                            }
                            else if (library && direc.Name == "LayerTemplates")
                            {
                                isEnvFolder = true;
                                isTemplateFolder = true;
                            }
                            else
                            {

                                // The first library Materials folder is remembered as the
                                // StartMaterials target but otherwise stays an ordinary library
                                // node.
                                if (library && direc.Name == "Materials" && _matNode == null)
                                {
                                    _matNode = child;
                                }

                                if (library)
                                {
                                    child.Tag = new NodeInfo(NodeType.Library, path);
                                }
                                else
                                {
                                    child.Tag = new NodeInfo(NodeType.LocalSystem, path);
                                }
                            }

                            if (!isTemplateFolder)
                            {
                                InsertNode(container, child);
                            }
                        }

                        // Background folders keep no tree children because ListContents shows
                        // their subfolders as items. Recursive mode loads the whole subtree now;
                        // otherwise a placeholder is added if the folder has subfolders and the
                        // node has none yet, so BeforeExpand loads them later.
                        if (!isEnvFolder)
                        {
                            if (recursive)
                            {
                                ListFolders(direc, child.Nodes, library, recursive);
                            }
                            else if (HasSubfolders(direc))
                            {
                                // On a refresh the existing environments node is found by name
                                // with isEnvFolder left false, and this check keeps a placeholder
                                // from being added to it.
                                if (child != _envNode && child.Nodes.Count == 0)
                                {
                                    TreeNode childs = child.Nodes.Add("");
                                    childs.Tag = new NodeInfo(NodeType.Placeholder);
                                }
                            }

                        }

                        child.ContextMenuStrip = this.FolderContextMenu;
                        // Index 6 is the open-folder image and 5 the closed one in TreeImages.
                        child.ImageIndex = child.IsExpanded ? 6 : 5;
                        child.SelectedImageIndex = 6;
                    }
                }

                // Only folder-type nodes whose NodeInfo allows culling are removed; placeholders
                // and other node types survive.
                foreach (TreeNode child1 in nodesToCull)
                {
                    nodeinfo = (NodeInfo)child1.Tag;
                    if (nodeinfo.AllowCull)
                    {
                        if (nodeinfo.Type == NodeType.Library ||
                            nodeinfo.Type == NodeType.LocalSystem ||
                            nodeinfo.Type == NodeType.UNC)
                        {
                            container.Remove(child1);
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// A folder that cannot be read counts as having no subfolders, so ListFolders goes on
        /// with its siblings.
        /// </summary>
        private static bool HasSubfolders(DirectoryInfo folder)
        {
            try
            {
                return folder.GetDirectories().Length > 0;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Appends the subfolders of dir that are not hidden, not system and not one of the named
        /// operating system folders to the shared _listofDirs, and returns that list. On failure it
        /// shows the exception text and returns whatever was added before it.
        /// </summary>
        private List<DirectoryInfo> SearchForValidDirectories(DirectoryInfo dir)
        {
            try
            {

                foreach (DirectoryInfo folder in dir.GetDirectories())
                {
                    if ((folder.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden &&
                    (folder.Attributes & FileAttributes.System) != FileAttributes.System && folder.Name != "PerfLogs" && folder.Name != "WINDOWS" && folder.Name!="Windows")
                    {
                        _listofDirs.Add(folder);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("invalid direcotry found" + e.ToString());
            }
            return _listofDirs;

        }
        /// <summary>
        /// Relists the selected node, or clears the list when no node with a NodeInfo is selected;
        /// used after the tree is refreshed on show.
        /// </summary>
        private void ListCurrentNodeContents()
        {
            TreeNode node = this.Tree.SelectedNode;
            if (node != null && node.Tag is NodeInfo)
            {
                ListContents((NodeInfo)node.Tag);
            }
            else
            {
                this.lstFolder.Items.Clear();
            }
        }

        /// <summary>
        /// Collects candidate items according to the node type, then shows only those whose type is
        /// allowed. Errors are reported in a message box and swallowed, so EndUpdate and the button
        /// update always run. Clearing the list drops any selection, which is why Open and Add to
        /// Favorites are re-evaluated at the end.
        /// </summary>
        private void ListContents(NodeInfo node)
        {
            string path;
            DirectoryInfo folder;

            this.lstFolder.BeginUpdate();
            this.lstFolder.Items.Clear();

            try
            {
                List<LibraryItem> items = new List<LibraryItem>();

                if (node.Type == NodeType.Library ||
                    node.Type == NodeType.LocalSystem ||
                    node.Type == NodeType.UNC)
                {
                    path = null;
                    switch (node.Type)
                    {
                        case NodeType.Library:
                            path = Library.GetFullPath(node.Path);
                            break;
                        case NodeType.LocalSystem:
                        case NodeType.UNC:
                            path = node.Path;
                            break;
                    }

                    if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                    {
                        folder = new DirectoryInfo(path);

                        foreach (FileInfo file in folder.GetFiles())
                        {
                            // The extension is lower-cased, so "Oak.JPG" matches ".jpg"; model
                            // preview images are left out.
                            if (_allowedExtensions.Contains(file.Extension.ToLower()) &&
                                !this.IsModelPreviewImage(file.FullName))
                            {
                                items.Add(Library.MakeLibraryItem(file.FullName));
                            }
                        }
                    }
                }
                else if (node.Type == NodeType.Environments)
                {
                    // Each subfolder of a backgrounds folder becomes one item built from its full
                    // path.
                    folder = new DirectoryInfo(Library.GetFullPath(node.Path));
                    foreach (DirectoryInfo direc in folder.GetDirectories())
                    {
                        if (direc.Name != "." && direc.Name != "..")
                        {
                            items.Add(Library.MakeLibraryItem(direc.FullName));
                        }
                    }
                }
                else if (node.Type == NodeType.Favorites)
                {
                    if (node.Path == "Backgrounds")
                    {
                        foreach (LibraryItem item in Library.Favorites)
                        {
                            if (item.ItemType == LibraryItemType.Environment)
                            {
                                items.Add(item);
                            }
                        }
                    }
                    else if (node.Path == "Materials")
                    {
                        foreach (LibraryItem item in Library.Favorites)
                        {
                            if (item.ItemType == LibraryItemType.Material)
                            {
                                items.Add(item);
                            }
                        }
                    }
                    else if (node.Path == "Models")
                    {
                        foreach (LibraryItem item in Library.Favorites)
                        {
                            if (item.ItemType == LibraryItemType.Model)
                            {
                                items.Add(item);
                            }
                        }
                    }
                }
                else if (node.Type == NodeType.Recent)
                {
                    items.AddRange(Library.Recent);
                }

                ListViewItem li;
                foreach (LibraryItem item in items)
                {
                    // Recent and favorite items of types the current BrowseType does not allow are
                    // dropped here too; for example, in a Materials-only browse, recent models are
                    // hidden.
                    if (_allowedTypes.Contains(item.ItemType))
                    {
                        // Templates show without their extension and are typed "Material", so
                        // "Oak.template" appears as "Oak".
                        if (item.Name.ToLower().EndsWith(".template"))
                        {
                            li = new ListViewItem(Path.GetFileNameWithoutExtension(item.Name));
                            li.SubItems.Add("Material");
                        }
                        else
                        {
                            li = new ListViewItem(item.Name);
                            if (item.ItemType == LibraryItemType.Environment)
                            {
                                li.SubItems.Add("Background");
                            }
                            else
                            {
                                li.SubItems.Add(GetFileType(Path.GetExtension(item.Name)));
                            }
                        }

                        // The Tag is how SelectedItems and lstFolder_DrawItem get back to the
                        // LibraryItem.
                        li.Tag = item;
                        this.lstFolder.Items.Add(li);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Error displaying folder contents: " + ex.Message, "Library Browser");
            }

            this.lstFolder.EndUpdate();

            btnOpen.Enabled = lstFolder.SelectedItems.Count > 0;
            mnuAddToFavorites.Enabled = lstFolder.SelectedItems.Count > 0;
        }

        /// <summary>
        /// StartEnvironments wins over StartMaterials; with neither flag the current selection is
        /// kept. Setting SelectedNode raises AfterSelect, which lists the node's contents.
        /// </summary>
        private void SelectStartNode()
        {
            if ((_options & LibraryBrowseOptions.StartEnvironments) == LibraryBrowseOptions.StartEnvironments)
            {
                Tree.SelectedNode = _envNode;
            }
            else if ((_options & LibraryBrowseOptions.StartMaterials) == LibraryBrowseOptions.StartMaterials)
            {
                this.Tree.SelectedNode = _matNode;
                if (this.Tree.SelectedNode != null)
                {
                    this.Tree.SelectedNode.Expand();
                }
            }
        }

        /// <summary>
        /// Integer division truncates at every step. Anything under 1024 bytes, zero included,
        /// reports "1 KB"; 5000 bytes gives 4 KB; 2,000,000,000 bytes is 1,953,125 KB, which is
        /// past the KB limit, and gives "1907 MB".
        /// </summary>
        private string GetFileSizeString(long size)
        {
            if (size < 1024)
            {
                return "1 KB";
            }

            size = size / 1024;
            if (size < 1000000)
            {
                return string.Format("{0} KB", size);
            }

            size = size / 1024;
            if (size < 1000000)
            {
                return string.Format("{0} MB", size);
            }

            size = size / 1024;
            return string.Format("{0} GB", size);
        }

        /// <summary>
        /// The checks run in the order image, model, material, so the first helper that matches
        /// names the type; an unknown extension such as ".xyz" is shown as it is.
        /// </summary>
        private string GetFileType(string extension)
        {
            if (Library.IsImageFile(extension))
            {
                return "Texture";
            }

            if (Library.IsModelFile(extension))
            {
                return "3D Model";
            }

            if (Library.IsMaterialFile(extension))
            {
                return "Material";
            }

            return extension;
        }

        /// <summary>
        /// Strips the image extension and tests what remains: "chair.3ds.png" has the image
        /// extension ".png", leaving "chair.3ds" whose ".3ds" is a model extension, so it counts as
        /// a preview and is kept out of the list.
        /// </summary>
        private bool IsModelPreviewImage(string imageFile)
        {
            string extension = Path.GetExtension(imageFile);
            if (Library.IsImageFile(extension))
            {
                string file = imageFile.Substring(0, imageFile.Length - extension.Length);
                extension = Path.GetExtension(file);
                if (Library.IsModelFile(extension))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Case-insensitive ordered insert before the first node whose text sorts after the new
        /// one; equal names go after existing ones. Inserting "beta" into [Alpha, Gamma] puts it at
        /// index 1.
        /// </summary>
        private void InsertNode(TreeNodeCollection nodes, TreeNode node)
        {
            string text = node.Text.ToLower();
            for (int i = 0; i < nodes.Count; i++)
            {
                if (text.CompareTo(nodes[i].Text.ToLower()) < 0)
                {
                    nodes.Insert(i, node);
                    return;
                }
            }

            nodes.Add(node);
        }

        /// <summary>
        /// False only when the node's single child is a placeholder, meaning its folders are not
        /// loaded yet; a node with no children counts as shown.
        /// </summary>
        private bool IsShown(TreeNode node)
        {
            if (node.Nodes.Count == 1)
            {
                NodeInfo child = (NodeInfo)node.Nodes[0].Tag;
                if (child.Type == NodeType.Placeholder)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Exact, case-sensitive match on display text; the first match wins.
        /// </summary>
        private TreeNode FindNode(TreeNodeCollection nodes, string text)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Text == text) return node;
            }
            return null;
        }

        /// <summary>
        /// A node whose only child is a placeholder has it removed and its folder listed one level
        /// deep; Library paths are resolved from the root first. If the folder cannot be read,
        /// ListFolders returns false and the node is left empty. The folder icon switches to open
        /// only if the node ends up with children.
        /// </summary>
        private void Tree_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TreeNode node = e.Node;

            if ((e.Action & TreeViewAction.Expand) == TreeViewAction.Expand)
            {
                NodeInfo nodeinfo = (NodeInfo)node.Tag;
                if (node.Nodes.Count == 1)
                {
                    TreeNode child = node.Nodes[0];
                    NodeInfo childinfo = (NodeInfo)child.Tag;
                    if (childinfo.Type == NodeType.Placeholder)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        try
                        {
                            node.Nodes.Clear();
                            string path = nodeinfo.Path;
                            if (nodeinfo.Type == NodeType.Library)
                            {
                                path = Library.GetFullPath(path);
                            }

                            ListFolders(new DirectoryInfo(path), node.Nodes, nodeinfo.Type == NodeType.Library, false);
                        }
                        finally
                        {
                            Cursor.Current = Cursors.Default;
                        }
                    }
                }
            }

            if ((e.Action & TreeViewAction.Expand) == TreeViewAction.Expand &&
                node.ImageIndex == 5 && node.Nodes.Count > 0)
            {
                node.ImageIndex = 6;
            }
            else if ((e.Action & TreeViewAction.Collapse) == TreeViewAction.Collapse &&
                node.ImageIndex == 6)
            {
                node.ImageIndex = 5;
            }
        }

        /// <summary>
        /// Puts the closed-folder image back when an open folder collapses; drive and root images
        /// are never 6, so they are untouched.
        /// </summary>
        private void Tree_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            TreeNode node = e.Node;
            if ((e.Action & TreeViewAction.Collapse) == TreeViewAction.Collapse &&
                node.ImageIndex == 6)
            {
                node.ImageIndex = 5;
            }
        }

        /// <summary>
        /// The item menu is enabled, then disabled beneath the Favorites root. ListContents then
        /// resets it from the new, empty selection, and Favorites category nodes disable it again
        /// afterwards.
        /// </summary>
        private void Tree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            TreeNode node = e.Node;
            if (node == null)
            {
                this.mnuAddToFavorites.Enabled = false;
                return;
            }

            this.mnuAddToFavorites.Enabled = true;
            if (HasParent(node, _favNode))
            {
                this.mnuAddToFavorites.Enabled = false;
            }

            NodeInfo nodeinfo = node.Tag as NodeInfo;
            if (nodeinfo != null)
            {
                ListContents(nodeinfo);
                if (nodeinfo.Type == NodeType.Favorites)
                {
                    mnuAddToFavorites.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Adds the selected folder using the path its node stores, which for Library nodes is
        /// relative to the root, and saves settings at once.
        /// </summary>
        private void mnuFolderAddToFavorites_Click(object sender, EventArgs e)
        {
            TreeNode node = this.Tree.SelectedNode;
            if (node != null)
            {
                NodeInfo nodeinfo = node.Tag as NodeInfo;
                if (nodeinfo != null)
                {
                    Library.AddToFavorites(new LibraryItem(nodeinfo.Path));
                    Library.SaveSettings();
                }
            }
        }

        /// <summary>
        /// The three view handlers keep exactly one view menu item checked, in step with the list
        /// view's mode.
        /// </summary>
        private void mnuThumbnails_Click(object sender, EventArgs e)
        {
            this.mnuThumbnails.Checked = true;
            this.mnuList.Checked = false;
            this.mnuDetails.Checked = false;
            this.lstFolder.View = View.LargeIcon;
        }

        private void mnuList_Click(object sender, EventArgs e)
        {
            this.mnuThumbnails.Checked = false;
            this.mnuList.Checked = true;
            this.mnuDetails.Checked = false;
            this.lstFolder.View = View.List;
        }

        private void mnuDetails_Click(object sender, EventArgs e)
        {
            this.mnuThumbnails.Checked = false;
            this.mnuList.Checked = false;
            this.mnuDetails.Checked = true;
            this.lstFolder.View = View.Details;
        }

        /// <summary>
        /// Unknown column indexes fall back to Name. Clicking the current sort column toggles the
        /// direction, with anything other than Ascending or Descending becoming Ascending; clicking
        /// another column switches column and keeps the direction.
        /// </summary>
        private void lstFolder_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            FileListColumn column = FileListColumn.Name;
            switch (e.Column)
            {
                case 0: column = FileListColumn.Name; break;
                case 1: column = FileListColumn.Type; break;
                case 2: column = FileListColumn.Size; break;
                case 3: column = FileListColumn.Modified; break;
            }

            if (column == _sorter.SortColumn)
            {
                switch (_sorter.SortDirection)
                {
                    case SortOrder.Ascending: _sorter.SortDirection = SortOrder.Descending; break;
                    case SortOrder.Descending: _sorter.SortDirection = SortOrder.Ascending; break;
                    default: _sorter.SortDirection = SortOrder.Ascending; break;
                }

                lstFolder.Sort();
            }
            else
            {
                _sorter.SortColumn = column;
                lstFolder.Sort();
            }
        }

        /// <summary>
        /// The tree is built only on the first load, since the reused window keeps its nodes.
        /// Settings are loaded first so Favorites and Recent reflect the saved state, and the roots
        /// appear in the order they are added. SelectStartNode runs again because on the first show
        /// the start nodes did not exist when Show called it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (this.Tree.Nodes.Count == 0)
            {
                Cursor.Current = Cursors.WaitCursor;
                Library.LoadSettings();
                try
                {
                    this.lstFolder.ListViewItemSorter = _sorter;
                    ListRecent(this.Tree.Nodes);
                    ListFavorites(this.Tree.Nodes, false);
                    ListLibrary(this.Tree.Nodes);
                    ListMyComputer(this.Tree.Nodes, false);
                    foreach (TreeNode node in this.Tree.Nodes)
                    {
                        node.Expand();
                    }

                    // The view set before loading decides which view menu item starts checked.
                    switch (this.lstFolder.View)
                    {
                        case View.Details: mnuDetails.Checked = true; break;
                        case View.LargeIcon: mnuThumbnails.Checked = true; break;
                        case View.List: mnuList.Checked = true; break;
                    }
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }

            this.SelectStartNode();

            base.OnLoad(e);
        }

        /// <summary>
        /// Holding Shift, and only Shift, while the dialog closes drops the cached window, so the
        /// next Show builds a new window and a new tree.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (Form.ModifierKeys == Keys.Shift)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Each time the window is shown, the tree is resynced with the disk and the current node
        /// relisted, picking up files and folders changed while it was hidden.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (this.Visible && this.Tree != null && this.lstFolder != null)
            {
                this.RefreshNodes(this.Tree.Nodes);
                this.ListCurrentNodeContents();
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Open and Add to Favorites are usable only while at least one item is selected.
        /// </summary>
        private void lstFolder_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.btnOpen.Enabled = lstFolder.SelectedItems.Count > 0;
            mnuAddToFavorites.Enabled = lstFolder.SelectedItems.Count > 0;
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            AcceptAndClose();
        }

        /// <summary>
        /// Only in large-icon view and only for items with a thumbnail is drawing done here;
        /// everything else uses default drawing. The thumbnail is centred 2 pixels below the top:
        /// bounds X 10 and width 100 with a 64-pixel image give x = 10 + 50 - 32 = 28. The text
        /// goes in the space 4 pixels below the image, centred and ellipsis-trimmed, using system
        /// highlight colours when selected.
        /// </summary>
        private void lstFolder_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;

            if (lstFolder.View == View.LargeIcon)
            {
                if (_listViewItemFormat == null)
                {
                    _listViewItemFormat = StringFormat.GenericDefault;
                    _listViewItemFormat.Trimming = StringTrimming.EllipsisCharacter;
                    _listViewItemFormat.Alignment = StringAlignment.Center;
                    _listViewSelBackBrush = new SolidBrush(Color.FromKnownColor(KnownColor.Highlight));
                    _listViewSelTextBrush = new SolidBrush(Color.FromKnownColor(KnownColor.HighlightText));
                    _listViewTextBrush = new SolidBrush(Color.FromKnownColor(KnownColor.WindowText));
                }

                LibraryItem item = e.Item.Tag as LibraryItem;
                if (item != null)
                {
                    Image img = null;
                    string text = "";

                    img = item.Thumbnail;
                    text = e.Item.Text;

                    if (img != null)
                    {
                        e.DrawDefault = false;

                        Graphics g = e.Graphics;
                        Rectangle bounds = e.Bounds;
                        e.DrawBackground();

                        Brush brush;
                        if (e.Item.Selected)
                        {
                            g.FillRectangle(_listViewSelBackBrush, bounds);
                            brush = _listViewSelTextBrush;
                        }
                        else
                        {
                            brush = _listViewTextBrush;
                        }

                        if (img != null)
                        {
                            int xOffset = bounds.X + bounds.Width / 2 - img.Width / 2;
                            g.DrawImageUnscaled(img, xOffset, bounds.Y + 2);
                        }

                        RectangleF bounds1 = new RectangleF();
                        bounds1.X = bounds.X;
                        bounds1.Y = bounds.Y + img.Height + 4;
                        bounds1.Height = bounds.Height - img.Height - 4;
                        bounds1.Width = bounds.Width;
                        g.DrawString(text, lstFolder.Font, brush, bounds1, _listViewItemFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Owner drawing is on for the whole list view, so the column headers have to ask for
        /// default drawing.
        /// </summary>
        private void lstFolder_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        /// <summary>
        /// Double-click accepts only when exactly one item is selected, even in multiselect mode.
        /// </summary>
        private void lstFolder_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (this.lstFolder.SelectedItems.Count == 1)
            {
                AcceptAndClose();
            }
        }

        /// <summary>
        /// Adds every selected item to the favorites and saves settings once after the loop.
        /// </summary>
        private void mnuAddToFavorites_Click(object sender, EventArgs e)
        {
            foreach (LibraryItem item in this.SelectedItems)
            {
                Library.AddToFavorites(item);
            }

            Library.SaveSettings();
        }

        /// <summary>
        /// The components container owns the image lists and context menus made in
        /// InitializeComponent; the controls are disposed through the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: tree on the left and the owner-drawn list view on the right of a
        /// splitter, a view menu in the top strip, and Open and Cancel buttons below. TreeImages
        /// indexes 0 to 6 are the image numbers used as ImageIndex elsewhere in the class. Open
        /// starts disabled and is the accept button, while Cancel carries DialogResult.Cancel and
        /// closes the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LibraryBrowserWindow));
            this.Splitter = new SplitContainer();
            this.Tree = new TreeView();
            this.TreeImages = new ImageList(this.components);
            this.lstFolder = new ListView();
            this.colName = new ColumnHeader();
            this.colType = new ColumnHeader();
            this.ItemContextMenu = new ContextMenuStrip(this.components);
            this.mnuAddToFavorites = new ToolStripMenuItem();
            this.FolderLargeImages = new ImageList(this.components);
            this.Toolbar = new ToolStrip();
            this.btnViews = new ToolStripDropDownButton();
            this.mnuThumbnails = new ToolStripMenuItem();
            this.mnuList = new ToolStripMenuItem();
            this.mnuDetails = new ToolStripMenuItem();
            this.toolStrips = new ToolStripContainer();
            this.btnCancel = new Button();
            this.btnOpen = new Button();
            this.FolderContextMenu = new ContextMenuStrip(this.components);
            this.mnuFolderAddToFavorites = new ToolStripMenuItem();
            this.Splitter.Panel1.SuspendLayout();
            this.Splitter.Panel2.SuspendLayout();
            this.Splitter.SuspendLayout();
            this.ItemContextMenu.SuspendLayout();
            this.Toolbar.SuspendLayout();
            this.toolStrips.ContentPanel.SuspendLayout();
            this.toolStrips.TopToolStripPanel.SuspendLayout();
            this.toolStrips.SuspendLayout();
            this.FolderContextMenu.SuspendLayout();
            this.SuspendLayout();

            // Splitter
            this.Splitter.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.Splitter.FixedPanel = FixedPanel.Panel1;
            this.Splitter.Location = new Point(0, 0);
            this.Splitter.Name = "Splitter";
            this.Splitter.Panel1.Controls.Add(this.Tree);
            this.Splitter.Panel2.Controls.Add(this.lstFolder);
            this.Splitter.Size = new Size(688, 408);
            this.Splitter.SplitterDistance = 200;
            this.Splitter.TabIndex = 0;

            // Tree
            this.Tree.Dock = DockStyle.Fill;
            this.Tree.HideSelection = false;
            this.Tree.ImageIndex = 0;
            this.Tree.ImageList = this.TreeImages;
            this.Tree.Location = new Point(0, 0);
            this.Tree.Name = "Tree";
            this.Tree.SelectedImageIndex = 0;
            this.Tree.ShowLines = false;
            this.Tree.Size = new Size(200, 408);
            this.Tree.TabIndex = 0;
            this.Tree.BeforeExpand += new TreeViewCancelEventHandler(this.Tree_BeforeExpand);
            this.Tree.BeforeCollapse += new TreeViewCancelEventHandler(this.Tree_BeforeCollapse);
            this.Tree.AfterSelect += new TreeViewEventHandler(this.Tree_AfterSelect);

            // TreeImages
            this.TreeImages.ImageStream = (ImageListStreamer)resources.GetObject("TreeImages.ImageStream");
            this.TreeImages.TransparentColor = Color.Transparent;
            this.TreeImages.Images.SetKeyName(0, "MyComputer-16.png");
            this.TreeImages.Images.SetKeyName(1, "FloppyDrive-16.png");
            this.TreeImages.Images.SetKeyName(2, "Drive-16.png");
            this.TreeImages.Images.SetKeyName(3, "CDDrive-16.png");
            this.TreeImages.Images.SetKeyName(4, "NetworkDrive-16.png");
            this.TreeImages.Images.SetKeyName(5, "ClosedFolder-16.png");
            this.TreeImages.Images.SetKeyName(6, "OpenFolder-16.png");

            // lstFolder
            this.lstFolder.Columns.AddRange(new ColumnHeader[] { this.colName, this.colType });
            this.lstFolder.ContextMenuStrip = this.ItemContextMenu;
            this.lstFolder.Dock = DockStyle.Fill;
            this.lstFolder.HideSelection = false;
            this.lstFolder.LargeImageList = this.FolderLargeImages;
            this.lstFolder.Location = new Point(0, 0);
            this.lstFolder.Name = "lstFolder";
            this.lstFolder.OwnerDraw = true;
            this.lstFolder.Size = new Size(484, 408);
            this.lstFolder.TabIndex = 0;
            this.lstFolder.TileSize = new Size(128, 128);
            this.lstFolder.UseCompatibleStateImageBehavior = false;
            this.lstFolder.View = View.Details;
            this.lstFolder.MouseDoubleClick += new MouseEventHandler(this.lstFolder_MouseDoubleClick);
            this.lstFolder.DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(this.lstFolder_DrawColumnHeader);
            this.lstFolder.DrawItem += new DrawListViewItemEventHandler(this.lstFolder_DrawItem);
            this.lstFolder.SelectedIndexChanged += new EventHandler(this.lstFolder_SelectedIndexChanged);
            this.lstFolder.ColumnClick += new ColumnClickEventHandler(this.lstFolder_ColumnClick);

            // colName
            this.colName.Text = "Name";
            this.colName.Width = 163;

            // colType
            this.colType.Text = "Type";
            this.colType.Width = 96;

            // ItemContextMenu
            this.ItemContextMenu.Items.AddRange(new ToolStripItem[] { this.mnuAddToFavorites });
            this.ItemContextMenu.Name = "ItemContextMenu";
            this.ItemContextMenu.Size = new Size(166, 26);

            // mnuAddToFavorites
            this.mnuAddToFavorites.Name = "mnuAddToFavorites";
            this.mnuAddToFavorites.Size = new Size(165, 22);
            this.mnuAddToFavorites.Text = "Add to Favorites";
            this.mnuAddToFavorites.Click += new EventHandler(this.mnuAddToFavorites_Click);

            // FolderLargeImages
            this.FolderLargeImages.ColorDepth = ColorDepth.Depth8Bit;
            this.FolderLargeImages.ImageSize = new Size(64, 80);
            this.FolderLargeImages.TransparentColor = Color.Transparent;

            // Toolbar
            this.Toolbar.Dock = DockStyle.None;
            this.Toolbar.Items.AddRange(new ToolStripItem[] { this.btnViews });
            this.Toolbar.Location = new Point(0, 0);
            this.Toolbar.Name = "Toolbar";
            this.Toolbar.Size = new Size(688, 25);
            this.Toolbar.Stretch = true;
            this.Toolbar.TabIndex = 1;

            // btnViews
            this.btnViews.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnViews.DropDownItems.AddRange(new ToolStripItem[] { this.mnuThumbnails, this.mnuList, this.mnuDetails });
            this.btnViews.Image = ZalroFen.MxExtension.Properties.Resources.View_16;
            this.btnViews.ImageTransparentColor = Color.Magenta;
            this.btnViews.Name = "btnViews";
            this.btnViews.Size = new Size(29, 22);
            this.btnViews.Text = "toolStripDropDownButton1";
            this.btnViews.ToolTipText = "Views";

            // mnuThumbnails
            this.mnuThumbnails.Name = "mnuThumbnails";
            this.mnuThumbnails.Size = new Size(138, 22);
            this.mnuThumbnails.Text = "Thumbnails";
            this.mnuThumbnails.Click += new EventHandler(this.mnuThumbnails_Click);

            // mnuList
            this.mnuList.Name = "mnuList";
            this.mnuList.Size = new Size(138, 22);
            this.mnuList.Text = "List";
            this.mnuList.Click += new EventHandler(this.mnuList_Click);

            // mnuDetails
            this.mnuDetails.Name = "mnuDetails";
            this.mnuDetails.Size = new Size(138, 22);
            this.mnuDetails.Text = "Details";
            this.mnuDetails.Click += new EventHandler(this.mnuDetails_Click);

            // toolStrips
            this.toolStrips.BottomToolStripPanelVisible = false;
            this.toolStrips.ContentPanel.AutoScroll = true;
            this.toolStrips.ContentPanel.Controls.Add(this.btnCancel);
            this.toolStrips.ContentPanel.Controls.Add(this.btnOpen);
            this.toolStrips.ContentPanel.Controls.Add(this.Splitter);
            this.toolStrips.ContentPanel.Size = new Size(688, 439);
            this.toolStrips.Dock = DockStyle.Fill;
            this.toolStrips.LeftToolStripPanelVisible = false;
            this.toolStrips.Location = new Point(0, 0);
            this.toolStrips.Name = "toolStrips";
            this.toolStrips.RightToolStripPanelVisible = false;
            this.toolStrips.Size = new Size(688, 464);
            this.toolStrips.TabIndex = 2;
            this.toolStrips.Text = "toolStripContainer1";
            this.toolStrips.TopToolStripPanel.Controls.Add(this.Toolbar);

            // btnCancel
            this.btnCancel.Anchor = AnchorStyles.Bottom;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(344, 412);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(88, 24);
            this.btnCancel.TabIndex = 101;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;

            // btnOpen
            this.btnOpen.Anchor = AnchorStyles.Bottom;
            this.btnOpen.Enabled = false;
            this.btnOpen.Location = new Point(256, 412);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new Size(87, 24);
            this.btnOpen.TabIndex = 100;
            this.btnOpen.Text = "Open";
            this.btnOpen.UseVisualStyleBackColor = true;
            this.btnOpen.Click += new EventHandler(this.btnOpen_Click);

            // FolderContextMenu
            this.FolderContextMenu.Items.AddRange(new ToolStripItem[] { this.mnuFolderAddToFavorites });
            this.FolderContextMenu.Name = "FolderContextMenu";
            this.FolderContextMenu.Size = new Size(166, 26);

            // mnuFolderAddToFavorites
            this.mnuFolderAddToFavorites.Name = "mnuFolderAddToFavorites";
            this.mnuFolderAddToFavorites.Size = new Size(165, 22);
            this.mnuFolderAddToFavorites.Text = "Add to Favorites";
            this.mnuFolderAddToFavorites.Click += new EventHandler(this.mnuFolderAddToFavorites_Click);

            // LibraryBrowserWindow
            this.AcceptButton = this.btnOpen;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(688, 464);
            this.Controls.Add(this.toolStrips);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "LibraryBrowserWindow";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Library Browser";
            this.Splitter.Panel1.ResumeLayout(false);
            this.Splitter.Panel2.ResumeLayout(false);
            this.Splitter.ResumeLayout(false);
            this.ItemContextMenu.ResumeLayout(false);
            this.Toolbar.ResumeLayout(false);
            this.Toolbar.PerformLayout();
            this.toolStrips.ContentPanel.ResumeLayout(false);
            this.toolStrips.TopToolStripPanel.ResumeLayout(false);
            this.toolStrips.TopToolStripPanel.PerformLayout();
            this.toolStrips.ResumeLayout(false);
            this.toolStrips.PerformLayout();
            this.FolderContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
