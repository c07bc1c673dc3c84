/*
 * Three fixed-size payload chunks for the ThreeDSChunk tree: a 2-byte unsigned percentage, a
 * 4-byte float percentage and a 3-byte colour. Each one reads back exactly the bytes it writes.
 */
using System.IO;

namespace ZalroFen.MxExtension
{
    public class SHORT_PERCENTChunk : ThreeDSChunk
    {
        public ushort Percent;

        public SHORT_PERCENTChunk()
            : base(ChunkType.SHORT_PERCENT)
        { }

        public override uint DataSize
        {
            // With the 6-byte header this chunk's Size is 8.
            get { return 2; }
        }

        public override void WriteChunkData(BinaryWriter writer)
        {
            writer.Write(Percent);
        }

        public override uint LoadChunkData(BinaryReader reader)
        {
            Percent = reader.ReadUInt16();
            return 2;
        }
    }

    public class FLOAT_PERCENTChunk : ThreeDSChunk
    {
        public float Percent;

        public FLOAT_PERCENTChunk()
            : base(ChunkType.FLOAT_PERCENT)
        { }

        public override uint DataSize
        {
            // With the 6-byte header this chunk's Size is 10.
            get { return 4; }
        }

        public override void WriteChunkData(BinaryWriter writer)
        {
            writer.Write(Percent);
        }

        public override uint LoadChunkData(BinaryReader reader)
        {
            Percent = reader.ReadSingle();
            return 4;
        }
    }

    public class COLOR_24Chunk : ThreeDSChunk
    {
        public byte r;
        public byte g;
        public byte b;

        public COLOR_24Chunk()
            : base(ChunkType.COLOR_24)
        { }

        public override uint DataSize
        {
            get { return 3; }
        }

        public override void WriteChunkData(BinaryWriter writer)
        {
            // Bytes go out in r, g, b order, and LoadChunkData reads them back in that order; the
            // 3 data bytes give a Size of 9.
            writer.Write(r);
            writer.Write(g);
            writer.Write(b);
        }

        public override uint LoadChunkData(BinaryReader reader)
        {
            r = reader.ReadByte();
            g = reader.ReadByte();
            b = reader.ReadByte();
            return 3;
        }
    }
}
