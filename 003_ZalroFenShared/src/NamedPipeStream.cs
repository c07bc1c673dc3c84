/*
 * Adapts a NamedPipe to a Stream that cannot seek, so stream-based APIs such as BinaryWriter can
 * use it. Reads and writes pass through to the pipe, with a copy made when only part of a buffer
 * is involved. Length reports the bytes currently waiting in the pipe, not a total, and Position,
 * Seek and SetLength are not supported.
 */
using System;
using System.IO;

namespace ZalroFen.Shared
{
  public class NamedPipeStream : Stream
  {
    public NamedPipeStream (NamedPipe pipe)
    {
      _pipe = pipe;
    }

    public override bool CanRead
    {
      get { return (_pipe != null && _pipe.Connected); }
    }

    public override bool CanSeek
    {
      get { return false; }
    }

    public override bool CanWrite
    {
      get { return (_pipe != null && _pipe.Connected); }
    }

    public override void Flush()
    {
      _pipe.Flush();
    }

    public override long Length
    {
      get { return _pipe.BytesAvailable; }
    }

    public override long Position
    {
      get { throw new NotSupportedException(); }
      set { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Asks the pipe for count bytes and copies whatever array comes back into buffer at offset. A
    /// null result maps to 0, which Stream callers treat as the end of the stream.
    /// </summary>
    public override int Read (byte[] buffer, int offset, int count)
    {
      byte[] newData = _pipe.Read ((uint)count);

      if (newData != null)
      {
        Array.Copy (newData, 0, buffer, offset, newData.Length);

        return newData.Length;
      }

      return 0;
    }

    public override void Write (byte[] buffer, int offset, int count)
    {
      byte[] newData;

      // Copies only when a sub-range is asked for. Example: offset 2 and count 3 on a 10-byte
      // buffer send a new 3-byte array; offset 0 with count equal to the buffer length sends the
      // buffer itself.
      if (offset > 0 || count < buffer.Length)
      {
        newData = new byte[count];

        Array.Copy (buffer, offset, newData, 0, count);
      }
      else
      {
        newData = buffer;
      }

      _pipe.Write (newData);
    }

    public override long Seek (long offset, SeekOrigin origin)
    {
      throw new System.NotSupportedException();
    }

    public override void SetLength (long value)
    {
      throw new System.NotSupportedException();
    }

    private NamedPipe _pipe;
  }
}
