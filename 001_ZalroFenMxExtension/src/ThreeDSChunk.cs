/*
 * Models a binary chunk format as a tree: each ThreeDSChunk has a type, a payload that subclasses
 * supply through DataSize, WriteChunkData and LoadChunkData, and a list of child chunks. Write
 * emits a 2-byte type and a 4-byte size covering the header, the payload and all descendants, then
 * the payload, then each child in list order, depth first. GetChildren and SearchChildren find
 * descendants by type. Each subclass holds one kind of payload, and its DataSize must equal the
 * bytes its WriteChunkData writes, or the sizes in the output stop matching the bytes that follow.
 * LoadChunkData reads only the payload and returns how many bytes it took.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZalroFen.MxExtension
{
    public class ThreeDSChunk
    {
        ChunkType _type;
        List<ThreeDSChunk> _chunks;
        /// <summary>
        /// Set only through the two-argument constructor; Write does not consult it and writes
        /// whatever Chunks holds.
        /// </summary>
        bool _hasChildren;

        public ThreeDSChunk(ChunkType type)
        {
            _chunks = new List<ThreeDSChunk>();
            _type = type;
        }

        public ThreeDSChunk(ChunkType type, bool hasChildren)
            : this(type)
        {
            _hasChildren = hasChildren;
        }

        public ChunkType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Payload bytes only; the base returns 0, so a plain ThreeDSChunk is a header-only
        /// container.
        /// </summary>
        public virtual uint DataSize
        {
            get { return 0; }
        }

        public uint Size
        {
            get
            {
                // 6 is the header, 2 bytes of type plus 4 bytes of size, matching what Write emits
                // first.
                return DataSize + 6;
            }
        }

        public uint GetTotalSize()
        {
            // Adds each child's full subtree size recursively: a container with two FLOAT_ARRAY
            // children of 3 floats each totals 6 + (6 + 14) + (6 + 14) = 46.
            uint total = Size;
            foreach(ThreeDSChunk child in Chunks)
            {
                total += child.GetTotalSize();
            }
            return total;
        }

        public bool HasChildren
        {
            get
            {
                return _hasChildren;
            }
        }

        public List<ThreeDSChunk> Chunks
        {
            get { return _chunks; }
        }

        public List<ThreeDSChunk> GetChildren(ChunkType type)
        {
            List<ThreeDSChunk> res = new List<ThreeDSChunk>();
            foreach (ThreeDSChunk chunk in _chunks)
            {
                // Only direct children are checked, in list order; no match gives an empty list.
                if (chunk.Type == type)
                {
                    res.Add(chunk);
                }
            }
            return res;
        }

        public List<ThreeDSChunk> SearchChildren(params ChunkType[] path)
        {
            // An empty path throws ArgumentException.
            if (path.Length == 0)
            {
                throw new ArgumentException();
            }

            if (path.Length == 1)
            {
                return GetChildren(path[0]);
            }
            else
            {
                // Each path step descends one level: for the path (A, B) the result is every B
                // child of every A child, in order, with the copied tail handed to the recursive
                // call.
                ChunkType[] newpath = new ChunkType[path.Length - 1];
                Array.Copy(path, 1, newpath, 0, path.Length - 1);
                List<ThreeDSChunk> res = new List<ThreeDSChunk>();
                foreach (ThreeDSChunk child in GetChildren(path[0]))
                {
                    res.AddRange(child.SearchChildren(newpath));
                }
                return res;
            }
        }

        public void Write(BinaryWriter writer)
        {
            // The type goes out as 2 bytes and the total as 4, which is the 6-byte header that
            // Size counts.
            writer.Write((ushort)Type);
            writer.Write(GetTotalSize());
            WriteChunkData(writer);
            foreach (ThreeDSChunk chunk in Chunks)
            {
                chunk.Write(writer);
            }
        }

        /// <summary>
        /// handles the chunk data logic
        /// </summary>
        /// <param name="writer">the writer to write to</param>
        public virtual void WriteChunkData(BinaryWriter writer)
        {}
        /// <summary>
        /// The base reads nothing and reports 0 bytes.
        /// </summary>
        public virtual uint LoadChunkData(BinaryReader reader)
        {
            return 0;
        }
    }

    public class UnknownChunk : ThreeDSChunk
    {
        byte[] _data;

        public UnknownChunk(ChunkType type, int dataSize, bool hasChildren)
            : base(type, hasChildren)
        {
            // dataSize fixes the payload length; DataSize and WriteChunkData use the whole array
            // whether or not loading filled it.
            _data = new byte[dataSize];
        }

        public override uint DataSize
        {
            get
            {
                return (uint)(_data.Length);
            }
        }

        public override void WriteChunkData(BinaryWriter writer)
        {
            writer.Write(_data);
        }

        public override uint LoadChunkData(BinaryReader reader)
        {
            // Read can return fewer bytes than requested at the end of the stream, and the
            // returned count reports what was actually read.
            int read = reader.Read(_data, 0, _data.Length);
            if (read < 0)
            {
                return 0;
            }
            return (uint)(read);
        }
    }

    public class NAMED_OBJECTChunk : ThreeDSChunk
    {
        public string Name;

        public NAMED_OBJECTChunk()
            : base(ChunkType.NAMED_OBJECT, true)
        {}

        public override uint DataSize
        {
            // One byte per character plus one, which holds only while Util.WriteString writes that
            // many bytes: "Box" gives 4 and a Size of 10. Name must be set before sizing or
            // writing.
            get { return (uint)(Name.Length + 1); }
        }

        public override void WriteChunkData(BinaryWriter writer)
        {
            Util.WriteString(writer, Name);
        }

        public override uint LoadChunkData(BinaryReader reader)
        {
            Name = Util.ReadString(reader);
            // The same count as DataSize, taken from the name just read.
            return (uint)(Name.Length + 1);
        }
    }

    public class FLOAT_ARRAYChunk : ThreeDSChunk
    {
        public List<float> Items;

        public FLOAT_ARRAYChunk()
            : base(ChunkType.FLOAT_ARRAY)
        {
            Items = new List<float>();
        }

        public override uint DataSize
        {
            // A 2-byte count plus 4 bytes per float: 3 items give 14.
            get { return (uint)(2 + Items.Count * 4); }
        }

        public override void WriteChunkData(BinaryWriter writer)
        {
            // The count is cast to ushort, so more than 65535 items wrap the stored count.
            writer.Write((ushort)Items.Count);
            float f;
            foreach (float item in Items)
            {
                f = (float)item;
                writer.Write(f);
            }
        }

        public override uint LoadChunkData(BinaryReader reader)
        {
            // Read values are appended to Items rather than replacing it.
            ushort count = reader.ReadUInt16();
            ushort i;
            float f;
            for (i = 0; i < count; i++)
            {
                f = reader.ReadSingle();
                Items.Add(f);
            }

            return (uint)(4 * count + 2);
        }
    }

    public class POINT_ARRAYChunk : ThreeDSChunk
    {
        public List<Vector3> Vertices;

        public POINT_ARRAYChunk()
            : base(ChunkType.POINT_ARRAY)
        {
            Vertices = new List<Vector3>();
        }

        public override uint DataSize
        {
            // A 2-byte count plus three 4-byte floats per vertex: 8 vertices give 98. This holds
            // only while WriteAsFloat writes 12 bytes.
            get { return (uint)(2 + Vertices.Count * 3 * 4); }
        }

        public override void WriteChunkData(BinaryWriter writer)
        {
            writer.Write((ushort)Vertices.Count);
            foreach (Vector3 V in Vertices)
            {
                V.WriteAsFloat(writer);
            }
        }

        public override uint LoadChunkData(BinaryReader reader)
        {
            // Reads x, y and z for each vertex and appends to Vertices.
            ushort count = reader.ReadUInt16();
            ushort i;
            float x, y, z;
            for (i = 0; i < count; i++)
            {
                x = reader.ReadSingle();
                y = reader.ReadSingle();
                z = reader.ReadSingle();
                Vertices.Add(new Vector3(x, y, z));
            }

            return (uint)(12 * count + 2);
        }
    }

    public class MESH_MATRIXChunk : ThreeDSChunk
    {
        public Vector3 x;
        public Vector3 y;
        public Vector3 z;
        public Vector3 center;

        public MESH_MATRIXChunk()
            : base(ChunkType.MESH_MATRIX)
        {
            // Defaults to identity axes with the centre at the origin.
            x = new Vector3(1, 0, 0);
            y = new Vector3(0, 1, 0);
            z = new Vector3(0, 0, 1);
            center = new Vector3(0, 0, 0);
        }

        public override uint DataSize
        {
            // Four vectors of three 4-byte floats: 4 × 3 × 4 = 48.
            get { return 48; }
        }

        public override void WriteChunkData(BinaryWriter writer)
        {
            x.WriteAsFloat(writer);
            y.WriteAsFloat(writer);
            z.WriteAsFloat(writer);
            center.WriteAsFloat(writer);
        }

        public override uint LoadChunkData(BinaryReader reader)
        {
            // Reads in the order WriteChunkData writes: the x, y and z axes, then the centre.
            x = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            y = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            z = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            center = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

            return 48;
        }
    }

    public class TEX_VERTSChunk : ThreeDSChunk
    {
        public List<Vector2> Vertices;

        public TEX_VERTSChunk()
            : base(ChunkType.TEX_VERTS)
        {
            Vertices = new List<Vector2>();
        }

        public override uint DataSize
        {
            // A 2-byte count plus two 4-byte floats per vertex: 10 vertices give 82.
            get { return (uint)(2 + Vertices.Count * 2 * 4); }
        }

        public override void WriteChunkData(BinaryWriter writer)
        {
            writer.Write((ushort)Vertices.Count);
            foreach (Vector2 V in Vertices)
            {
                V.WriteAsFloat(writer);
            }
        }

        public override uint LoadChunkData(BinaryReader reader)
        {
            ushort count = reader.ReadUInt16();
            ushort i;
            float x, y;
            for (i = 0; i < count; i++)
            {
                x = reader.ReadSingle();
                y = reader.ReadSingle();
                Vertices.Add(new Vector2(x, y));
            }

            return (uint)(8 * count + 2);
        }
    }

    public class MAT_NAMEChunk : ThreeDSChunk
    {
        public string Name;

        public MAT_NAMEChunk()
            : base(ChunkType.MAT_NAME)
        { }

        public override uint DataSize
        {
            // Same layout and sizing as the name in NAMED_OBJECTChunk.
            get { return (uint)(Name.Length + 1); }
        }

        public override void WriteChunkData(BinaryWriter writer)
        {
            Util.WriteString(writer, Name);
        }

        public override uint LoadChunkData(BinaryReader reader)
        {
            Name = Util.ReadString(reader);
            return (uint)(Name.Length + 1);
        }
    }

    public class MAT_MAPNAMEChunk : ThreeDSChunk
    {
        public string FileName;

        public MAT_MAPNAMEChunk()
            : base(ChunkType.MAT_MAPNAME)
        { }

        public override uint DataSize
        {
            // Same layout and sizing as the name in NAMED_OBJECTChunk.
            get { return (uint)(FileName.Length + 1); }
        }

        public override void WriteChunkData(BinaryWriter writer)
        {
            Util.WriteString(writer, FileName);
        }

        public override uint LoadChunkData(BinaryReader reader)
        {
            FileName = Util.ReadString(reader);
            return (uint)(FileName.Length + 1);
        }
    }

    public class MSH_MAT_GROUPChunk : ThreeDSChunk
    {
        public string MaterialName;
        public List<ushort> Faces;

        public MSH_MAT_GROUPChunk()
            : base(ChunkType.MSH_MAT_GROUP)
        {
            Faces = new List<ushort>();
        }

        public override uint DataSize
        {
            // The name string, a 2-byte count, then 2 bytes per face index: "Wood" with 10 faces
            // gives 5 + 2 + 20 = 27.
            get { return (uint)(MaterialName.Length + 1 + 2 + Faces.Count * 2); }
        }

        public override void WriteChunkData(BinaryWriter writer)
        {
            Util.WriteString(writer, MaterialName);
            writer.Write((ushort)Faces.Count);
            foreach (ushort face in Faces)
            {
                writer.Write(face);
            }
        }

        public override uint LoadChunkData(BinaryReader reader)
        {
            MaterialName = Util.ReadString(reader);
            // Face indexes are appended to Faces rather than replacing it.
            ushort count = reader.ReadUInt16();
            for (ushort i = 0; i < count; i++)
            {
                Faces.Add(reader.ReadUInt16());
            }
            return (uint)(MaterialName.Length + 1 + 2 + count * 2);
        }
    }
}
