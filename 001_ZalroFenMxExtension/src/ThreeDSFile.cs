using System;
using System.Reflection;
using System.IO;
using System.Collections.Generic;

namespace ZalroFen.MxExtension
{
	/// <summary>
	/// Loads a 3DS file
	/// </summary>
	public class ThreeDSFile
	{
		private string _fileName;
		private List<ThreeDSChunk> _chunks;
		
		// These are the chunk types we know about.  The chunks
		// which contain their own types instead of signaling
		// UNKNOWN are in here (all chunks which we can only 
		// output are not)
		private List<ThreeDSChunk> _chunkTypes;

		/// <summary>
		/// Prototype chunks whose types are matched when loading; each is rebuilt through its
		/// parameterless constructor.
		/// </summary>
		public ThreeDSFile ()
		{
			_chunkTypes = new List<ThreeDSChunk> ();
			_chunkTypes.Add (new NAMED_OBJECTChunk ());
			_chunkTypes.Add (new POINT_ARRAYChunk ());
			_chunkTypes.Add (new MESH_MATRIXChunk ());
			_chunkTypes.Add (new MSH_MAT_GROUPChunk ());
			_chunkTypes.Add (new MAT_NAMEChunk ());
			_chunkTypes.Add (new COLOR_24Chunk ());
			_chunkTypes.Add (new MAT_MAPNAMEChunk ());
			_chunkTypes.Add (new TEX_VERTSChunk ());
			_chunkTypes.Add (new FLOAT_ARRAYChunk ());
			_chunkTypes.Add (new SHORT_PERCENTChunk ());
			_chunkTypes.Add (new FLOAT_PERCENTChunk ());
		}

		public void Load (string filename)
		{
			_fileName = filename;
			FileStream fs = new FileStream (filename, FileMode.Open);
			try
			{
				_chunks = LoadChunks (new BinaryReader (fs), 0);
			}
			finally
			{
				fs.Close ();
			}
		}

		public void Save (Stream stream)
		{
			BinaryWriter writer = new BinaryWriter (stream);

			foreach (ThreeDSChunk c in _chunks)
			{
				c.Write (writer);
			}

			writer.Flush ();
		}

		public List<ThreeDSChunk> Chunks { get { return _chunks; } }

		/// <summary>
		/// A maxLength of zero reads until the stream ends; otherwise reading stops at the parent
		/// chunk's end.
		/// </summary>
		private List<ThreeDSChunk> LoadChunks (BinaryReader reader, uint maxLength)
		{
			List<ThreeDSChunk> chunks = new List<ThreeDSChunk> ();
			long start = reader.BaseStream.Position;
			long end = start + (long)maxLength;

			ThreeDSChunk chunk;
			while ((maxLength == 0 || reader.BaseStream.Position < end) && (chunk = LoadNextChunk (reader)) != null)
			{
				chunks.Add (chunk);
			}

			return chunks;
		}

		private ThreeDSChunk LoadNextChunk (BinaryReader reader)
		{
			long start = reader.BaseStream.Position;
			ChunkType type;

			ushort t;
			uint size;
			try
			{
				t = reader.ReadUInt16 ();
				size = reader.ReadUInt32 ();
			}
			catch (EndOfStreamException)
			{
				return null;
			}

			try
			{
				// Casting to an enum never throws, so unlisted type values keep their raw number
				// rather than becoming UNKNOWN.
				type = (ChunkType)t;
			}
			catch
			{
				type = ChunkType.UNKNOWN;
			}

			// size is how big the chunk is overall
			// dataSize = size - the 6 byte header data
			// A size below the header's own is corrupt: it would wrap dataSize and seek back.
			if (size < 6u)
			{
				throw new InvalidDataException ("A 3DS chunk declares a size smaller than its header.");
			}
			uint dataSize = size - 6u;

			// These types are read only as containers whose data is a sequence of child chunks.
			ThreeDSChunk chunk;
			switch (type)
			{
			case ChunkType.MDATA:
			case ChunkType.N_TRI_OBJECT:
			case ChunkType.M3DMAGIC:
			case ChunkType.MAT_AMBIENT:
			case ChunkType.MAT_DIFFUSE:
			case ChunkType.MAT_SPECULAR:
			case ChunkType.MAT_SHINY:
			case ChunkType.MAT_TEXMAP:
			case ChunkType.MAT_ENTRY:
				chunk = LoadContainerChunk (reader, type, dataSize);
				break;

			default:
				chunk = LoadChunk (reader, type, dataSize);
				break;
			}

			// Seeking to the declared end keeps the reader aligned even when a chunk was read only
			// in part.
			if (reader.BaseStream.Position != (start + size))
			{
				reader.BaseStream.Seek (start + size, SeekOrigin.Begin);
			}

			return chunk;
		}

		private ThreeDSChunk LoadChunk (BinaryReader reader, ChunkType type, uint dataSize)
		{
			ThreeDSChunk chunk = null;

			// See if we know the chunk type - this is constructed generically below
			// and given a default unknown type otherwise
			foreach (ThreeDSChunk c in _chunkTypes)
			{
				if (c.Type == type)
				{
					// A fresh instance is made for each chunk so prototypes are never shared
					// between loaded chunks.
					chunk = (ThreeDSChunk)c.GetType().GetConstructor (new Type[]{}).Invoke (new object[]{});
				}
			}

			if (chunk == null)
			{
				// Skip this unknown chunk for now
				chunk = new UnknownChunk (type, (int)dataSize, false);
			}

			LoadChunk (reader, chunk, dataSize);

			return chunk;
		}

		private ThreeDSChunk LoadContainerChunk (BinaryReader reader, ChunkType type, uint size)
		{
			ThreeDSChunk chunk = new ThreeDSChunk (type, true); 
			LoadChunk (reader, chunk, size);
			return chunk;
		}

		private void LoadChunk (BinaryReader reader, ThreeDSChunk chunk, uint size)
		{
			// The bytes taken by the chunk's own data are subtracted; whatever remains is read as
			// children.
			size -= chunk.LoadChunkData (reader);
			if (chunk.HasChildren && size > 0)
			{
				chunk.Chunks.AddRange (LoadChunks (reader, size));
			}
		}
	}
}
