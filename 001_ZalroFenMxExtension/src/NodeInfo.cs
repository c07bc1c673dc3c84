using System;

namespace ZalroFen.MxExtension
{
    /// <summary>
    /// Represents a single file node in the ZipUtility file tree view
    /// </summary>
    public class NodeInfo
    {
        public NodeType Type;
        public string Path;
        public bool AllowPlaceholders;
        public bool AllowCull;

        /// <summary>
        /// Creates a default file node structure for the file, knowing only its type
        /// </summary>
        /// <param name="type">The type of the file node to create</param>
        public NodeInfo(NodeType type)
            : this(type, "")
        {
        }

        /// <summary>
        /// Creates a default file node structure for the file, knowing only its type and path
        /// </summary>
        /// <param name="type">The type of the file node to create</param>
        /// <param name="path">The path to this file</param>
        public NodeInfo(NodeType type, string path)
            : this(type, path, type == NodeType.LocalSystem || type == NodeType.Web || type == NodeType.UNC)
        {
        }

        /// <summary>
        /// Creates a new node structure for the file
        /// </summary>
        /// <param name="type">The type of the file node</param>
        /// <param name="path">The path to the file</param>
        /// <param name="allowPlaceholders">A value indicating whether the file information should include placeholders</param>
        public NodeInfo(NodeType type, string path, bool allowPlaceholders)
        {
            AllowPlaceholders = allowPlaceholders;
            Type = type;
            Path = path;
            // Culling stays enabled by default whatever constructor is used; only Clone or a
            // direct assignment turns it off.
            AllowCull = true;
        }
        /// <summary>
        /// Copies all four fields, so AllowCull survives even though the three-argument constructor
        /// resets it to true.
        /// </summary>
        public NodeInfo Clone()
        {
            // The constructor sets AllowCull to true, so the next line must restore the copied
            // value.
            NodeInfo info = new NodeInfo(Type, Path, AllowPlaceholders);
            info.AllowCull = AllowCull;
            return info;
        }
    }
}
