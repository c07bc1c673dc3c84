/*
 * Server side of named-pipe connections. It reads messages from its own pipe using the same 4-byte
 * length framing as MessengerClient. For each complete Connect message it opens a second pipe to
 * the name the message carries and queues that pipe if it connected. Messages of any other type
 * are read and dropped. Pending and AcceptClient both poll through ReadData, and AcceptClient
 * wraps the next queued pipe in a NamedPipeMessengerClient.
 */
using System;
using System.Collections.Generic;

namespace ZalroFen.Shared
{
  public class NamedPipeListener
  {
    public NamedPipeListener(string pipeName)
    {
      _pending = new Queue<NamedPipe>();
      _pipe = NamedPipe.CreateNamedPipe (pipeName);
      _inMessage = false;
    }

    /// <summary>
    /// True when at least one connected return pipe is waiting to be accepted.
    /// </summary>
    public bool Pending()
    {
      // Always read data to look for more incomming messages

      ReadData();
      return _pending.Count > 0;
    }

    public NamedPipe Pipe
    {
      get { return _pipe; }
    }

    /// <summary>
    /// Closes the pipe, then waits up to 100 sleeps of 10 ms (about one second) for ListenThread to
    /// clear _listenThread once the pipe reports it is disconnected. If that has not happened, the
    /// thread is aborted.
    /// </summary>
    public void Stop()
    {
      _pipe.Close();
      if (_listenThread != null)
      {
        int count = 0;

        while (count < 100 && _listenThread != null)
        {
          System.Threading.Thread.Sleep (10);
          count ++;
        }            

        if (_listenThread != null)
        {
          _listenThread.Abort();
        }
        
        _listenThread = null;
      }
    }

    /// <summary>
    /// Returns null when nothing is queued. Each queued pipe is handed out once.
    /// </summary>
    public NamedPipeMessengerClient AcceptClient()
    {
      // Always read data to look for more incomming messages
      ReadData ();

      if (_pending.Count > 0)
      {
        return new NamedPipeMessengerClient (_pending.Dequeue ());
      }

      return null;
    }

    public void StartListen()
    {
    }

    /// <summary>
    /// Uses the same header-then-body state machine as MessengerClient, without a slot for a
    /// finished message. When no bytes are waiting, a nonzero LastError is raised as a
    /// NamedPipeReadException carrying that code.
    /// </summary>
    private void ReadData()
    {
      if (_pipe.BytesAvailable > 0)
      {
        if (_inMessage)
        {
          uint chunk = Math.Min (_messageLeft, _pipe.BytesAvailable);
          Array.Resize (ref _messageData, checked ((int)(_messageRead + chunk)));
          uint bytesRead = _pipe.Read (_messageData, _messageRead, chunk);
          _messageLeft -= bytesRead;
          _messageRead += bytesRead;

          if (_messageLeft == 0)
          {
            Message message = new Message (_messageData);

            // Only Connect messages have any effect; a finished message of any other type is
            // discarded here.
            if (message.Type == MessageType.Connect)
            {
              // As a client connects, it sends the ConnectMessage, this builds the second
              // pipe back to the client and saves it in the _pending list

              ConnectMessage connectMessage = new ConnectMessage (message);
              NamedPipe pipe = NamedPipe.OpenNamedPipe (connectMessage.RemoteHost);
              // If the return pipe fails to connect, the request is dropped without an error.
              if (pipe.Connected)
              {
                _pending.Enqueue (pipe);
              }
            }

            _inMessage = false;
          }
        }
        else
        {
          // The header is read only once all 4 of its bytes are available.
          if (_pipe.BytesAvailable >= 4)
          {
            byte[] length = _pipe.Read (4);
            if (length.Length != 4)
            {
              _pipe.Close ();
            }

            _messageSize = BitConverter.ToUInt32 (length, 0);
            _messageData = new byte[0];
            _messageRead = 0;
            _messageLeft = _messageSize;
            _inMessage = true;

            // Recursing reads a body that has already arrived in the same call.
            ReadData ();
          }
        }
      }
      else
      {
        if (_pipe.LastError != 0)
        {
          throw new NamedPipeReadException (_pipe.LastError);
        }
      }
    }

    /// <summary>
    /// Spins with Sleep(0), which yields the processor, until the pipe is no longer connected. It
    /// then clears _listenThread, which is what Stop waits for.
    /// </summary>
    public void ListenThread()
    {
      while (_pipe.Connected)
      {
        System.Threading.Thread.Sleep (0);
      }
      _listenThread = null;
    }

    private uint _messageSize;
    private uint _messageRead;
    private uint _messageLeft;
    private byte[] _messageData;
    private bool _inMessage;
    private NamedPipe _pipe;
    private Queue<NamedPipe> _pending;
    private System.Threading.Thread _listenThread;
  }
}
