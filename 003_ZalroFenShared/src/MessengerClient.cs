/*
 * Sends and receives whole messages over a byte transport that subclasses supply through Read,
 * Write, BytesAvailable and the connection members. Each message goes out as a 4-byte length from
 * BitConverter, in the machine's byte order, followed by the serialized bytes. Receiving is driven
 * by polling: HasMessage and GetMessage both call ReadData, which first reads the header and then
 * gathers the body over as many calls as it takes. At most one finished message is held, and no
 * further bytes are read until GetMessage takes it.
 */
using System;
using System.Text;

namespace ZalroFen.Shared
{
  public abstract class MessengerClient 
  {
    public MessengerClient()
    {
      _inMessage = false;
    }

    public DateTime LastSentTime
    {
      get { return _lastSentTime; }
    }

    public DateTime LastReceivedTime
    {
      get { return _lastReceivedTime; }
    }

    public abstract string Name
    {
      get;
    }

    public abstract bool Connect (string serverPipeName);

    public abstract void Disconnect();

    /// <summary>
    /// The length prefix must go before the data, because ReadData on the other end reads exactly 4
    /// bytes as a uint before it reads any body.
    /// </summary>
    public void SendMessage (Message message)
    {
      byte[] data = message.Serialize();
      byte[] length = BitConverter.GetBytes ((uint)data.Length);

      Write (length);

      Write (data);

      _lastSentTime = DateTime.Now;
    }

    /// <summary>
    /// Polls the transport. Once this returns true, the next GetMessage returns that message,
    /// because the slot stays filled until it is taken.
    /// </summary>
    public bool HasMessage()
    {
      ReadData();
      return _pendingMessage != null;
    }

    /// <summary>
    /// Returns null until a body is complete. Clearing the slot lets ReadData start consuming
    /// transport bytes again.
    /// </summary>
    public Message GetMessage()
    {
      Message res = null;
      ReadData();
      if (_pendingMessage != null)
      {
        res = _pendingMessage;
        _pendingMessage = null;
      }

      return res;
    }

    public abstract bool Connected { get; }

    /// <summary>
    /// Example: the header says 10 and 6 body bytes are waiting, so 6 are read and _messageLeft
    /// becomes 4; a later call reads the other 4 and builds the Message. A zero-length body
    /// completes only on a later call that finds more bytes waiting, because the outer check needs
    /// BytesAvailable &gt; 0.
    /// </summary>
    private void ReadData()
    {
      // Always read data to look for more incomming messages
      if (_pendingMessage == null && BytesAvailable > 0)
      {
        if (_inMessage)
        {
          uint chunk = Math.Min (_messageLeft, BytesAvailable);
          // The buffer grows to exactly the bytes gathered so far. The checked cast throws
          // OverflowException instead of wrapping once the total passes int.MaxValue.
          Array.Resize (ref _messageData, checked ((int)(_messageRead + chunk)));
          // The counters advance by the count actually read, not by chunk, so a short read leaves
          // the rest for the next poll.
          uint bytesRead = Read (_messageData, _messageRead, chunk);
          _messageLeft -= bytesRead;
          _messageRead += bytesRead;

          if (_messageLeft == 0)
          {
            _pendingMessage = new Message (_messageData);
            _inMessage = false;

            _lastReceivedTime = DateTime.Now;
          }
        }
        else
        {
          // Waits until all 4 header bytes have arrived, so a length prefix is never split across
          // polls.
          if (BytesAvailable >= 4)
          {
            byte[] length = Read (4);
            if (length.Length == 4)
            {
              _messageSize = BitConverter.ToUInt32 (length, 0);
              _messageRead = 0;
              _messageLeft = _messageSize;
              _messageData = new byte [0];
              _inMessage = true;

              // Recursing lets a body that has already arrived be read in the same call as its
              // header.
              ReadData();
            }
          }
        }
      }
    }

    protected abstract uint Read (byte[] buffer, uint offset, uint count);

    private byte[] Read (uint length)
    {
      byte[] res = new byte[length];
      Read (res, 0, length);
      return res;
    }

    protected abstract void Write (byte[] buffer);

    protected abstract uint BytesAvailable
    {
      get;
    }

    /// <summary>
    /// While _inMessage is true, _messageRead plus _messageLeft equals _messageSize.
    /// </summary>
    private bool _inMessage;
    private byte[] _messageData;
    private uint _messageSize;
    private uint _messageLeft;
    private uint _messageRead;
    private DateTime _lastSentTime;
    private DateTime _lastReceivedTime;
    /// <summary>
    /// A single slot: it is filled by ReadData and emptied only by GetMessage.
    /// </summary>
    private Message _pendingMessage;
  }
}
