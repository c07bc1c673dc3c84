using System;
using System.Net.Sockets;
using System.Net;
	
namespace ZalroFen.Shared
{
	#region TcpMessengerClient

	/// <summary>
	/// TcpMessengerClient extends the MessengerClient class to implement
	/// a TCP-based communication client.
	/// </summary>
	public class TcpMessengerClient : MessengerClient
	{
		private TcpClient _client;
		private string _name;
		
		public TcpMessengerClient(int localPort)
		{
			// Binds the local end to loopback on the given port, so the connection can only reach
			// peers on the same machine; a port already in use throws here.
			_client = new TcpClient(new IPEndPoint(IPAddress.Loopback, localPort));
			_name = localPort.ToString();
		}

		public TcpMessengerClient()
		{
			// let the OS find us a local port...
			_client = new TcpClient(new IPEndPoint(IPAddress.Loopback, 0));
			// Port 0 lets the OS choose a free port; the chosen port becomes the Name, so
			// GetClient can later find this client by the value passed to Connect only if the two
			// match.
			_name = ((IPEndPoint)_client.Client.LocalEndPoint).Port.ToString();
		}

		public TcpMessengerClient(TcpClient client) 
		{
			_client = client;
			// For an accepted connection the Name is the peer's port, not ours, so it matches the
			// port the remote side bound locally.
			_name = ((IPEndPoint)client.Client.RemoteEndPoint).Port.ToString();
		}

		public TcpClient Client
		{
			get { return _client; }
		}

		#region MessengerClient overrides

		/// <summary>
		/// The Name property is the local port number, converted to a string.
		/// </summary>
		public override string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Connect to the serverPipeName (the remote port #) specified
		/// </summary>
		/// <param name="serverPipeName"></param>
		public override bool Connect(string serverPipeName)
		{
			try
			{
				// serverPipeName must be a decimal port number; a non-numeric or out-of-range
				// value throws from Int32.Parse or Connect rather than returning false.
				_client.Connect(IPAddress.Loopback, Int32.Parse(serverPipeName));
			}
			catch (SocketException) 
			{
			}
			catch (ObjectDisposedException)
			{
			}

			// Socket and disposal errors are swallowed, so the result of the attempt is reported
			// only through Connected.
			return _client.Connected;
		}

		/// <summary>
		/// Disconnect.
		/// </summary>
		public override void Disconnect()
		{
			if (_client != null && _client.Client != null)
			{
				try
				{
					// Passing false means the socket cannot be reused for another Connect after
					// this call.
					_client.Client.Disconnect(false);
				}
				catch (PlatformNotSupportedException) {}
				catch (ObjectDisposedException) {}
				catch (SocketException) {}
			}
		}

		public override bool Connected
		{
			get { return _client.Connected; }
		}

		/// <summary>
		/// Reads up to 'count' bytes into the buffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="count"></param>
		/// <returns>the number of bytes actually read</returns>
		protected override UInt32 Read(byte[] buffer, UInt32 offset, UInt32 count)
		{
			System.IO.Stream readStream = _client.GetStream();
			// Read may return fewer bytes than count, and 0 once the peer has closed the stream.
			return (UInt32)readStream.Read(buffer, (int)offset, (int)count);
		}

		/// <summary>
		/// Writes the buffer to the pipe
		/// </summary>
		/// <param name="buffer"></param>
		protected override void Write(byte[] buffer)
		{
			try
			{
				System.IO.Stream writeStream = _client.GetStream();
				// Stream and socket failures are rewrapped so callers only have to catch
				// MessengerClientWriteException to drop a dead client.
				writeStream.Write(buffer, 0, buffer.Length);
			}
			catch (ObjectDisposedException e)
			{
				throw new MessengerClientWriteException(e);
			}
			catch (InvalidOperationException e)
			{
				throw new MessengerClientWriteException(e);
			}
			catch (System.IO.IOException e)
			{
				throw new MessengerClientWriteException(e);
			}
		}

		protected override UInt32 BytesAvailable
		{
			// Bytes already received and waiting to be read; never blocks.
			get { return (UInt32)_client.Available; }
		}

		#endregion
	}
	#endregion TcpMessengerClient

}
