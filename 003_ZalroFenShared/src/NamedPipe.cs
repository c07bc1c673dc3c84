/*
 * Emulates a duplex named pipe over two FIFOs using libc calls through P/Invoke. The creator makes
 * both FIFOs and opens its read end at once. An opener opens its read end first, then the write
 * end of the creator's FIFO, which only succeeds while the creator is reading it. The creator's
 * own write end is opened on its first Write. Reads never block, while writes block until every
 * byte is out; failures are kept in LastError, and only Write throws.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ZalroFen.Shared
{
  /// <summary>
  /// A duplex named pipe between the side that creates it and the sides that open it, made of two
  /// FIFOs in the temporary folder: the creator reads "name.0" and writes "name.1", an opener
  /// writes "name.0" and reads "name.1".
  /// </summary>
  public class NamedPipe
  {
    private NamedPipe(string pipeName, bool creator)
    {
      _pipeName = pipeName;
      _creator = creator;
      // -1 means no descriptor; Write, Close and the connection checks test for values below zero.
      _readFd = _writeFd = -1;
    }

    /// <summary>
    /// Makes this side's incoming pipe; it stays connected until it is closed.
    /// </summary>
    public static NamedPipe CreateNamedPipe(string pipeName)
    {
      NamedPipe pipe = new NamedPipe(pipeName, true);
      foreach (string file in new string[] { pipe.FifoPath(0), pipe.FifoPath(1) })
      {
        // Removing leftover files first keeps mkfifo from failing on an existing path; a mkfifo
        // failure is only recorded, and the open below decides Connected.
        File.Delete(file);
        if (mkfifo(file, 0x180) != 0)
          pipe._lastError = (uint)Marshal.GetLastWin32Error();
      }
      // A non-blocking open for reading returns at once even with no writer, so creating the pipe
      // never waits for a client.
      pipe._readFd = open(pipe.FifoPath(0), O_RDONLY | O_NONBLOCK);
      pipe._connected = pipe._readFd >= 0;
      return pipe;
    }

    /// <summary>
    /// Opens the pipe that another side created; Connected is false when nobody reads it.
    /// </summary>
    public static NamedPipe OpenNamedPipe(string pipeName)
    {
      NamedPipe pipe = new NamedPipe(pipeName, false);
      // Opening this read end first lets the creator's later non-blocking open of the same FIFO
      // for writing find a reader.
      pipe._readFd = open(pipe.FifoPath(1), O_RDONLY | O_NONBLOCK);
      pipe._writeFd = pipe.OpenWrite(pipe.FifoPath(0));
      pipe._connected = pipe._readFd >= 0 && pipe._writeFd >= 0;
      return pipe;
    }

    public string PipeName
    {
      get { return _pipeName; }
    }

    public bool Connected
    {
      get { return _connected; }
    }

    public uint LastError
    {
      get { return _lastError; }
    }

    /// <summary>
    /// The bytes waiting to be read, counted without blocking.
    /// </summary>
    public uint BytesAvailable
    {
      get
      {
        int count = 0;
        // Returns 0 both when disconnected and when ioctl fails, so an error looks the same as an
        // empty pipe.
        if (!_connected || ioctl(_readFd, FIONREAD, ref count) != 0)
          return 0;
        return (uint)count;
      }
    }

    public uint Read(byte[] buffer, uint offset, uint count)
    {
      if (!_connected || count == 0)
        return 0;
      GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
      try
      {
        // offset is added to the pinned array's address, so bytes are stored from buffer[offset]
        // onward.
        long res = read(_readFd, new IntPtr(handle.AddrOfPinnedObject().ToInt64() + offset), new UIntPtr(count)).ToInt64();
        if (res < 0)
        {
          int error = Marshal.GetLastWin32Error();
          // EAGAIN only means nothing is waiting, so LastError keeps its value; a result of 0 can
          // thus mean no data, end of input or an error.
          if (error != EAGAIN)
            _lastError = (uint)error;
          return 0;
        }
        return (uint)res;
      }
      finally
      {
        handle.Free();
      }
    }

    public byte[] Read(uint count)
    {
      byte[] buffer = new byte[count];
      uint read = Read(buffer, 0, count);
      // Shrinks the array to the bytes actually read, so it is empty when nothing was waiting.
      Array.Resize(ref buffer, (int)read);
      return buffer;
    }

    public void Write(byte[] data)
    {
      // Only the creator reaches this branch, opening its write FIFO on first use.
      if (_writeFd < 0 && _connected)
        _writeFd = OpenWrite(FifoPath(1));
      if (_writeFd < 0)
        throw new MessengerClientWriteException(new NamedPipeSocketException(_lastError));
      int written = 0;
      GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
      try
      {
        // write may accept fewer bytes than asked, so the loop sends the rest; the descriptor
        // blocks, so each call waits for room.
        while (written < data.Length)
        {
          long res = write(_writeFd, new IntPtr(handle.AddrOfPinnedObject().ToInt64() + written), new UIntPtr((uint)(data.Length - written))).ToInt64();
          if (res < 0)
          {
            _lastError = (uint)Marshal.GetLastWin32Error();
            throw new MessengerClientWriteException(new NamedPipeSocketException(_lastError));
          }
          written += (int)res;
        }
      }
      finally
      {
        handle.Free();
      }
    }

    public void Flush()
    {
    }

    public Stream GetStream()
    {
      return new NamedPipeStream(this);
    }

    public void Close()
    {
      if (_readFd >= 0)
        close(_readFd);
      if (_writeFd >= 0)
        close(_writeFd);
      _readFd = _writeFd = -1;
      // Only a connected creator removes the FIFO files.
      if (_creator && _connected)
      {
        File.Delete(FifoPath(0));
        File.Delete(FifoPath(1));
      }
      _connected = false;
    }

    private string FifoPath(int direction)
    {
      // Slashes become underscores so the name stays a single file in the temp folder; for
      // example, "a/b" with direction 0 maps to "pipe-a_b.0".
      return Path.Combine(Path.GetTempPath(), "pipe-" + _pipeName.Replace('\\', '_').Replace('/', '_') + "." + direction);
    }

    /// <summary>
    /// Opens a FIFO for writing without waiting for a reader (none gives an error), then makes
    /// the writes blocking.
    /// </summary>
    private int OpenWrite(string file)
    {
      // O_NONBLOCK makes the open fail at once when no reader has the FIFO open; fcntl then clears
      // the flags so that writes block.
      int fd = open(file, O_WRONLY | O_NONBLOCK);
      if (fd < 0)
        _lastError = (uint)Marshal.GetLastWin32Error();
      else
        fcntl(fd, F_SETFL, 0);
      return fd;
    }

    private const int O_RDONLY = 0, O_WRONLY = 1, O_NONBLOCK = 0x800, F_SETFL = 4, EAGAIN = 11;
    private const ulong FIONREAD = 0x541B;

    [DllImport("libc", SetLastError = true)]
    private static extern int mkfifo(string path, uint mode);
    [DllImport("libc", SetLastError = true)]
    private static extern int open(string path, int flags);
    [DllImport("libc", SetLastError = true)]
    private static extern int close(int fd);
    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr read(int fd, IntPtr buffer, UIntPtr count);
    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr write(int fd, IntPtr buffer, UIntPtr count);
    [DllImport("libc", SetLastError = true)]
    private static extern int ioctl(int fd, ulong request, ref int count);
    [DllImport("libc", SetLastError = true)]
    private static extern int fcntl(int fd, int command, int arg);

    private string _pipeName;
    private bool _creator;
    private bool _connected;
    private uint _lastError;
    private int _readFd;
    private int _writeFd;
  }
}
