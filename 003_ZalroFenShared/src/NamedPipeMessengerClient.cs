/*
 * Implements MessengerClient's transport on a NamedPipe: reads, writes and byte counts pass
 * straight through to the pipe it holds. Built from a local pipe name, it creates that pipe, and
 * Connect announces it to a server. Built from an existing pipe, as NamedPipeListener.AcceptClient
 * does, it simply wraps that pipe.
 */
using System.IO;

namespace ZalroFen.Shared
{
  public class NamedPipeMessengerClient : MessengerClient
  {
    public NamedPipeMessengerClient (string localPipeName)
    {
      _pipe = NamedPipe.CreateNamedPipe (localPipeName);
    }

    public NamedPipeMessengerClient (NamedPipe pipe)
    {
      _pipe = pipe;
    }

    public NamedPipe Pipe
    {
      get { return _pipe; }
    }

    public override string Name
    {
      get { return _pipe.PipeName; }
    }

    /// <summary>
    /// Opens the server's pipe only to send one ConnectMessage, which carries this client's own
    /// pipe name. It frames the message by hand: BinaryWriter writes the uint length little-endian,
    /// then the data. Returns false when the server pipe did not connect.
    /// </summary>
    public override bool Connect (string serverPipeName)
    {
      NamedPipe pipe = NamedPipe.OpenNamedPipe (serverPipeName);
      if (pipe.Connected)
      {
        // Create the first message
        Message connectMessage = new ConnectMessage (_pipe.PipeName);
        byte[] data = connectMessage.Serialize ();
        BinaryWriter writer = new BinaryWriter (pipe.GetStream());
        writer.Write ((uint)data.Length);
        writer.Write (data);

        return true;
      }

      return false;
    }

    public override void Disconnect()
    {
      // Closes only this client's own pipe.
      _pipe.Close();
    }

    public override bool Connected
    {
      get { return _pipe.Connected; }
    }

    protected override uint Read (byte[] buffer, uint offset, uint count)
    {
      return _pipe.Read (buffer, offset, count);
    }

    protected override void Write (byte[] buffer)
    {
      _pipe.Write (buffer);
    }

    protected override uint BytesAvailable
    {
      get 
      {
        return _pipe.BytesAvailable; 
      }
    }

    private NamedPipe _pipe;
  }
}
