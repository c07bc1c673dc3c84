/*
 * Enumerations shared by the extension's export, library and geometry code. ChunkType, backed by
 * ushort, gives the chunk identifiers ResourceCopier follows when it walks a 3DS model's material
 * tree for texture map names. ExportType picks the branch ResourceCopier.CopyResources takes for a
 * layer, and ExportImageType is rewritten there from Reference to Copy when a scene is packaged.
 * VertexOrder is stored on each Polygon that Geometry.AddPolygon builds. LibraryBrowseOptions and
 * LibraryBrowseType use distinct powers of two, so several values can be combined with bitwise OR.
 */
using System;

namespace ZalroFen.MxExtension
{
    public enum Axis
    {
        X = 0,
        Y = 1,
        Z = 2
    }

    /// <summary>
    /// The ushort base means each identifier is compared as a 16-bit value;
    /// ThreeDSChunk.SearchChildren takes a run of these as a path of nested chunks, such as MDATA
    /// to MAT_ENTRY to MAT_TEXMAP to MAT_MAPNAME.
    /// </summary>
    public enum ChunkType : ushort
    {
        UNKNOWN = 0,
        SHORT_PERCENT = 48,
        FLOAT_PERCENT = 49,
        FLOAT_ARRAY = 50,
        M3DMAGIC = 19789,
        MDATA = 15677,
        MAT_ENTRY = 45055,
        NAMED_OBJECT = 16384,
        N_TRI_OBJECT = 16640,
        POINT_ARRAY = 16656,
        POINT_FLAG_ARRAY = 16657,
        FACE_ARRAY = 16672,
        MSH_MAT_GROUP = 16688,
        TEX_VERTS = 16704,
        SMOOTH_GROUP = 16720,
        MESH_MATRIX = 16736,
        MESH_COLOR = 16741,
        COLOR_F = 16,
        COLOR_24 = 17,
        MAT_NAME = 40960,
        MAT_AMBIENT = 40976,
        MAT_DIFFUSE = 40992,
        MAT_SPECULAR = 41008,
        MAT_SHINY = 41024,
        MAT_SHIN2PCT = 41025,
        MAT_TRANSPARENCY = 41040,
        MAT_XPFALL = 41042,
        MAT_REFLECTBLUR = 41043,
        MAT_TYPE = 41216,
        MAT_SELF_ILLUM = 41092,
        MAT_WIRESIZE = 41095,
        MAT_WIREABS = 41102,
        MAT_USE_XPFALL = 41536,
        MAT_USE_REFBLUR = 41552,
        MAT_TWO_SIDE = 41089,
        MAT_ADDITIVE = 41091,
        MAT_WIRE = 41093,
        MAT_FACEMAP = 41096,
        MAT_TRANSFALLIN = 41098,
        MAT_SOFTEN = 41100,
        MAT_TEXMAP = 41472,
        MAT_MAPNAME = 41728,
        MAT_MAP_TILING = 41809,
        MAT_MAP_TEXBLUR = 41811
    }

    /// <summary>
    /// ResourceCopier turns Reference into Copy and sets UseRasterSize, so the packaged copy of an
    /// Image-type layer no longer uses Reference.
    /// </summary>
    public enum ExportImageType
    {
        Reference = 0,
        Copy = 1,
        Screenshot = 2,
        Generate = 3
    }

    public enum ExportMaterialType
    {
        Texture = 1,
        Color = 2
    }

    public enum ExportSurfaceType
    {
        Flat = 1,
        Conform = 2,
        JoinToTop = 3
    }

    public enum ExportTextureMode
    {
        Stretch = 1,
        Tile = 2,
        TileMirror = 3
    }

    public enum ExportTextureUnit
    {
        Feet = 1,
        Meters = 2
    }

    /// <summary>
    /// Template means the settings live in a library template named by ExportLayer.Template;
    /// ResourceCopier loads that template and copies its settings in place of the layer's own.
    /// </summary>
    public enum ExportType
    {
        Single = 0,
        FieldMap = 1,
        Random = 2,
        Image = 3,
        ModelAttribute = 4,
        Template = 5
    }

    public enum FileListColumn
    {
        Name = 0,
        Type = 1,
        Size = 2,
        Modified = 3
    }

    public enum FreeImage_Filter
    {
        FILTER_BOX = 0,
        FILTER_BICUBIC = 1,
        FILTER_BILINEAR = 2,
        FILTER_BSPLINE = 3,
        FILTER_CATMULLROM = 4,
        FILTER_LANCZOS3 = 5
    }

    public enum FreeImage_Format
    {
        FIF_UNKNOWN = -1,
        FIF_BMP = 0,
        FIF_ICO = 1,
        FIF_JPEG = 2,
        FIF_JNG = 3,
        FIF_KOALA = 4,
        FIF_LBM = 5,
        /// <summary>
        /// FIF_IFF shares the value 5 with FIF_LBM, so the two names are interchangeable and
        /// turning 5 back into a name can yield either.
        /// </summary>
        FIF_IFF = 5,
        FIF_MNG = 6,
        FIF_PBM = 7,
        FIF_PBMRAW = 8,
        FIF_PCD = 9,
        FIF_PCX = 10,
        FIF_PGM = 11,
        FIF_PGMRAW = 12,
        FIF_PNG = 13,
        FIF_PPM = 14,
        FIF_PPMRAW = 15,
        FIF_RAS = 16,
        FIF_TARGA = 17,
        FIF_TIFF = 18,
        FIF_WBMP = 19,
        FIF_PSD = 20,
        FIF_CUT = 21,
        FIF_XBM = 22,
        FIF_XPM = 23,
        FIF_DDS = 24,
        FIF_GIF = 25,
        FIF_HDR = 26,
        FIF_FAXG3 = 27,
        FIF_SGI = 28,
        FIF_EXR = 29,
        FIF_J2K = 30,
        FIF_JP2 = 31
    }

    /// <summary>
    /// Options are bits: Multiselect | Details gives 9, and a test such as (opts &amp;
    /// StartMaterials) != 0 picks out one option.
    /// </summary>
    public enum LibraryBrowseOptions
    {
        None = 0,
        Multiselect = 1,
        LargeIcon = 2,
        List = 4,
        Details = 8,
        StartEnvironments = 16,
        StartMaterials = 32,
        /// <summary>
        /// Default and EnvironmentsOnly are aliases of None and StartEnvironments and add no new
        /// bits.
        /// </summary>
        Default = None,
        EnvironmentsOnly = StartEnvironments,
        AllowBrowse = 256
    }

    public enum LibraryBrowseType
    {
        Models = 1,
        Materials = 2,
        Environments = 4,
        /// <summary>
        /// All is -1, which has every bit set, so a bitwise test against Models, Materials or
        /// Environments succeeds for it.
        /// </summary>
        All = -1
    }

    public enum VertexOrder
    {
        Clockwise = 0,
        CounterClockwise = 1
    }

    /// <summary>
    /// Neither also stands for a point on the line (collinear).
    /// </summary>
    public enum LineSide
    {
        Left = 0,
        Right = 1,
        Neither = 2
    }

    public enum NodeType
    {
        Library = 0,
        LocalSystem = 1,
        UNC = 2,
        Web = 3,
        Placeholder = 4,
        Recent = 5,
        Favorites = 6,
        Environments = 7
    }

    public enum LibraryItemType
    {
        Unknown = 0,
        Folder = 1,
        Environment = 2,
        Material = 3,
        Model = 4,
        Generic = 5
    }

    public enum LibraryMaterialType
    {
        Image = 0,
        Script = 1
    }

    public enum ParameterType
    {
        Unknown = 0,
        Image = 1,
        Real = 2,
        Integer = 3,
        Background = 4
    }

    /// <summary>
    /// Context IDs of the commands in the What's This help file.
    /// </summary>
    public enum HelpID
    {
        ExportNow = 1,
        ExportSelected = 2,
        LaunchViewer = 3,
        Settings = 4
    }

    /// <summary>
    /// Window message codes for Win32Window.SendMessage; no caller names one yet.
    /// </summary>
    public enum Win32Message : uint
    {
    }
}
