using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Net;

namespace ZalroFen.Shared
{
	#region ZalroFenMessenger

	/// <summary>
	/// A ZalroFenMessenger uses one or more MessengerClient instances to publish
	/// and dispatch messages between ZalroFen and HyperCam (and/or any other
	/// ZalroFen-aware application).
	/// </summary>
	[ComVisible(true)]
	public class ZalroFenMessenger : IDisposable
	{
		private TcpListener _listener;
		private List<MessengerClient> _clients;
		private string _serverPipeName;
		private Thread _serverThread;
		private bool _listening = false;

		/// <summary>
		/// Upon default construction, the ZalroFenMessenger will assign itself
		/// a "random" pipe name to use as the ServerPipeName. The other
		/// constructor can be used to specify a particular server pipe name.
		/// </summary>
		public ZalroFenMessenger() : this(GetRandomPipeName())
		{
		}

		/// <summary>
		/// A random port number in the dynamic range, leaving room for StartListen's scan of the
		/// next 9 ports.
		/// </summary>
		private static string GetRandomPipeName()
		{
			if (_rand == null)
			{
				_rand = new Random();
			}
			return _rand.Next(49152, 65527).ToString();
		}
		
		/// <summary>
		/// Typically, ZalroFenMessenger is initialized by ZalroFenControl and/or it's
		/// parent ZalroFen application, without the use of a listenPipeName parameter.
		/// However, the application is free to specify a particular listen PipeName via
		/// this constructor, if that is needed or desired.
		/// </summary>
		/// <param name="listenPipeName"></param>
		public ZalroFenMessenger(string listenPipeName) 
		{
			_clients = new List<MessengerClient>();
			_serverPipeName = listenPipeName;
			_listener = null;
		}

		~ZalroFenMessenger()
		{
			// Finalizer route: Close sends Disconnect messages and stops the listener even if
			// Dispose was never called.
			Close();
		}

		/// <summary>
		/// returns true if we have at least one MessengerClient instance, and it
		/// is connected to another pipe.
		/// </summary>
		public bool Connected
		{
			get
			{
				foreach (MessengerClient client in CopyClients())
				{
					if (client.Connected)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// returns true if our MessengerClient instance, if it exists, is connected
		/// to the pipe name specified.
		/// </summary>
		/// <param name="pipeName"></param>
		/// <returns></returns>
		public bool IsConnected(string pipeName)
		{
			MessengerClient client = GetClient(pipeName);
			return client != null && client.Connected;
		}

		/// <summary>
		/// return the name of the pipe we will listen on
		/// </summary>
		public string ServerPipeName
		{
			get 
			{
				// Once listening, the real bound port is reported, which may be up to 9 above the
				// requested one after the port scan.
				if (_listener != null)
					return ((IPEndPoint)_listener.LocalEndpoint).Port.ToString();
				else
					return _serverPipeName;
			}
		}

		/// <summary>
		/// returns the names of the pipes we have connected to as clients
		/// </summary>
		public List<string> ClientPipeNames
		{
			get 
			{
				List<string> clientNames = new List<string>();
				foreach (MessengerClient client in CopyClients())
				{
					clientNames.Add(client.Name);
				}
				return clientNames;
			}
		}

		/// <summary>
		/// Start the messenger server listening for connection requests. This 
		/// starts the messenger server process and listens on the ServerPipeName for
		/// connect requests from client messengers (e.g. from HyperCam). When the
		/// pipe is successfully opened to a client messenger, a MessengerClient
		/// instance is created to handle communications.
		/// </summary>
		/// <returns>true, if the server message loop can be started</returns>
		public bool StartListen()
		{
			// The listener is created but not started here; the server thread starts it, scanning
			// ahead if the port is taken.
			_listener = new TcpListener(IPAddress.Loopback, Int32.Parse(_serverPipeName));
			StartServerThread();
			return true;
		}

		/// <summary>
		/// Stop the server "listening" for pipe connection request.
		/// Disconnect all clients.
		/// </summary>
		public void StopListen()
		{
			if (_listener != null)
			{
				_listening = false;
				try
				{
					// Stopping the listener makes the server thread's loop fail and exit; the
					// short wait gives it up to about 100 ms to clear _listener itself.
					_listener.Stop();		// Stop might throw if thread already gone?
					for (int i=0; i<10 && _listener != null; i++)
						Thread.Sleep(10);
				}
				catch (SocketException)
				{}
				_listener = null;
			}
			else
				_listening = false;

			if (_serverThread != null)
			{
				// Abort is the fallback if the thread is still running after the wait.
				_serverThread.Abort();
				_serverThread = null;
			}
		}

		public ICollection<MessengerClient> Clients
		{
			get { return _clients; }
		}

		/// <summary>
		/// Establish a connection to a remote pipe
		/// </summary>
		/// <param name="pipeName"></param>
		/// <returns></returns>
		public bool Connect(string pipeName)
		{
			// The server thread also drives reading for outgoing connections, so it has to be
			// running before connecting; a running one (listening or not) is kept.
			if (_serverThread == null)
				StartServerThread();

			if (!IsConnected(pipeName))
				return ConnectClient(pipeName);
			else
				return true;
		}

		#region helper functions

		/// <summary>
		/// Initiate a connection to a messenger server already open,
		/// unless a connected client for that pipe already exists.
		/// </summary>
		/// <param name="remotePipeName"></param>
		/// <returns></returns>
		private bool ConnectClient(string remotePipeName)
		{
			if (!IsConnected(remotePipeName))
			{
				MessengerClient client = GetClient(remotePipeName);
				if (client == null)
				{
					client = new TcpMessengerClient();
					lock (_clients)
					{
						_clients.Add(client);
					}
				}
				// A client that failed to connect stays in the list and is reused by name on the
				// next attempt.
				client.Connect(remotePipeName);
				if (client.Connected)
				{
					OnClientConnected(EventArgs.Empty);
					return true;
				}
				else
					return false;
			}
			else
				return true;
		}

		/// <summary>
		/// iterate the list of MessengerClient instances to find the one
		/// (if any) connected to the specified pipe name
		/// </summary>
		/// <param name="pipeName"></param>
		/// <returns></returns>
		private MessengerClient GetClient(string pipeName)
		{
			foreach (MessengerClient client in CopyClients())
			{
				if (client.Name == pipeName) 
					return client;
			}
			return null;
		}

		#endregion


		/// <summary>
		/// Disconnect from all clients, Close the server pipe from listening
		/// </summary>
		public void Close() 
		{
			DisconnectAllClients();
			StopListen();
		}

		/// <summary>
		/// Disconnect all clients. Sending a Disconnect message first.
		/// </summary>
		public void DisconnectAllClients()
		{
			// Iterates a copy because DisconnectClient queues removals from _clients.
			foreach (MessengerClient client in CopyClients())
			{
				DisconnectClient(client, true);
			}
		}

		/// <summary>
		/// Disconnect a single client. Optionally send a Disconnect message first.
		/// </summary>
		/// <param name="client"></param>
		/// <param name="sendDisconnectMessage"></param>
		public void DisconnectClient(MessengerClient client, bool sendDisconnectMessage)
		{
			if (sendDisconnectMessage)
				SendMessage(client, new Message(MessageType.Disconnect));
			client.Disconnect();
			// Fires once per client, before the client has been removed from the list.
			OnClientDisconnected(EventArgs.Empty);
			// Have to asynchronously remove the client. Client.Dispose() is called
			// when a message line disconnects, but we don't know which one here.
			ThreadPool.QueueUserWorkItem(RemoveClient, client);
		}

		public void SendActiveMapChanged(UInt32 activeMapID)
		{
			SendMessageAll(new ActiveMapChangedMessage(activeMapID));
		}

		public void SendLayerVisibilityChanged(UInt32 layerID, bool visible)
		{
			SendMessageAll(new LayerChangedMessage(layerID, visible));
		}

		public void SendReloadFeatures(UInt32 layerID, ICollection<UInt32> oids)
		{
			SendMessageAll(new ReloadFeaturesMessage(layerID, oids));
		}

		public void SendSettingChanged(string settingName, string value)
		{
			SendMessageAll(new SettingChangedMessage(settingName, value));
		}

		public void SendViewConeChanged(double x, double y, double z,
																		double dx, double dy, double dz, 
																		double fovAngle)
		{
			SendMessageAll(new ViewConeChangedMessage(x, y, z, dx, dy, dz, fovAngle));
		}

		public void SendViewConeAcknowledged(MessengerClient client)
		{
			SendMessage(client, new Message(MessageType.ViewConeAck));
		}

		public void SendMessage(Message message)
		{
			SendMessageAll(message);
		}

		#region Message Received Events
		public event EventHandler ClientConnected;
		protected virtual void OnClientConnected(EventArgs e)
		{
			if (ClientConnected != null)		
				ClientConnected(this, e);
		}

		public event EventHandler ClientDisconnected;
		protected virtual void OnClientDisconnected(EventArgs e)
		{if (ClientDisconnected != null)		
				ClientDisconnected(this, e);
		}

		public event EventHandler<MapEventArgs> ActiveMapChanged;
		protected virtual void OnActiveMapChanged(MapEventArgs e)
		{
			if (ActiveMapChanged != null)
				ActiveMapChanged(this, e);
		}

		public event EventHandler<LayerEventArgs> LayerVisibilityChanged;
		protected virtual void OnLayerVisibilityChanged(LayerEventArgs e)
		{
			if (LayerVisibilityChanged != null)
				LayerVisibilityChanged(this, e);
		}

		public event EventHandler<SettingEventArgs> SettingChanged;
		protected virtual void OnSettingChanged(SettingEventArgs e) 
		{
			if (SettingChanged != null)
				SettingChanged(this, e);
		}

		public event EventHandler<ViewConeEventArgs> ViewConeChanged;
		protected virtual void OnViewConeChanged(ViewConeEventArgs e)
		{
			if (ViewConeChanged != null)
				ViewConeChanged(this, e);
		}

		public event EventHandler ViewConeAcknowledged;
		protected virtual void OnViewConeAcknowledged(EventArgs e)
		{
			if (ViewConeAcknowledged != null)
				ViewConeAcknowledged(this, e);
		}

		public event EventHandler<ReloadFeaturesEventArgs> ReloadFeatures;
		protected virtual void OnReloadFeatures(ReloadFeaturesEventArgs e)
		{
			if (ReloadFeatures != null)
				ReloadFeatures(this, e);
		}

		public event EventHandler<MessageEventArgs> MessageReceived;
		protected virtual void OnMessageReceived(MessageEventArgs e)
		{
			if (MessageReceived != null)
				MessageReceived(this, e);
		}

		public event EventHandler<MessageEventArgs> MessageSent;
		protected virtual void OnMessageSent(MessageEventArgs e)
		{
			if (MessageSent != null)
				MessageSent(this, e);
		}

		#endregion

		#region helpers for clients list (safely)

		private void RemoveClient(object client)
		{
			lock (_clients)
			{
				// Removing a client that is no longer in the list does nothing.
				_clients.Remove((MessengerClient)client);
			}
		}

		/// <summary>
		/// A copy taken under the lock, so other threads may add or remove clients while it is
		/// iterated.
		/// </summary>
		private List<MessengerClient> CopyClients()
		{
			lock (_clients)
			{
				return new List<MessengerClient>(_clients);
			}
		}

		#endregion
		#region "send message" helpers

		private void SendMessageAll(Message message)
		{
			// keep a list of clients to remove if we get into a write exception
			List<MessengerClient> removeclients = new List<MessengerClient>();
			
			// send the message to all connected clients
			foreach (MessengerClient client in CopyClients())
			{
				try
				{
					Send(client, message);
				}
				catch (MessengerClientWriteException)
				{
					removeclients.Add(client);
				}
			}

			// remove any clients we got write exceptions for
			foreach (MessengerClient client in removeclients)
			{
				DisconnectClient(client, false);
			}
		}

		/// <summary>
		/// Send a message to a single client
		/// </summary>
		/// <param name="client"></param>
		/// <param name="message"></param>
		private void SendMessage(MessengerClient client, Message message)
		{
			try
			{
				Send(client, message);
			}
			catch (MessengerClientWriteException)
			{
				// A failed Disconnect send is not followed by another disconnect, since the caller
				// is already disconnecting this client.
				if (message.Type != MessageType.Disconnect)
					DisconnectClient(client, false);
			}
		}

		/// <summary>
		/// Low level helper to send a message and fire proper events
		/// If there is a MessengerClientWriteException, it is rethrown
		/// </summary>
		/// <param name="client"></param>
		/// <param name="message"></param>
		private void Send(MessengerClient client, Message message)
		{
			try
			{
				client.SendMessage(message);
			}
			finally
			{
				// MessageSent fires even when the write failed, before the exception reaches the
				// caller.
				OnMessageSent(new MessageEventArgs(client, message));
			}
		}

		#endregion

		
		#region Listening server implementation

		// Launch asynchronous pipe listener

		private void StartServerThread()
		{
			// Only one server thread may run; a running one is aborted before starting a new one.
			if (_serverThread != null)
			{
				_serverThread.Abort();
				_serverThread = null;
			}

			ThreadStart threadStart = new ThreadStart(ServerThreadProc);
			_serverThread = new Thread(threadStart);
			_serverThread.Name = "MessengerServerThread";
			_serverThread.Priority = ThreadPriority.AboveNormal;
			_serverThread.Start();
		}

		/// <summary>
		/// we don't want to wait for connections... 
		/// since clients may connect after the server is up
		/// </summary>
		private void ServerThreadProc()
		{
			// Set on the new thread, so a StopListen that runs before this line is undone and the
			// loop keeps running.
			_listening = true;
			// See if we can get a TcpListener open. We'll start on the requested port
			// and scan ahead up to 10 ports, if address already in use.
			if (_listener != null)
			{
				int startPort = ((IPEndPoint)_listener.LocalEndpoint).Port;

				// Tries ports startPort to startPort+9; if all fail _listener stays null and the
				// loop still polls existing clients without accepting connections.
				for (int port=startPort; port < startPort+10; port++)
				{
					_serverPipeName = port.ToString();
					try
					{
						_listener = new TcpListener(IPAddress.Loopback, port);
						_listener.Start();
						break;
					}
					catch (ThreadAbortException)
					{
						// Rethrown so Abort ends the thread instead of being treated as a bind
						// failure and moving to the next port.
						throw;
					}
					catch
					{
						_listener = null;
					}
				}
			}

			try
			{
				while (_listening)
				{
					try
					{
						// See if we have a pending request: open new client connections in response
						if (_listener != null && _listener.Pending())
						{
							MessengerClient connectedClient = new TcpMessengerClient(_listener.AcceptTcpClient());
							lock (_clients)
							{
								_clients.Add(connectedClient);
							}
							OnClientConnected(EventArgs.Empty);
						}

						// Loop through all clients, reading messages and invoking any events
						// A copy is iterated, and the lock is not held while the events run, so
						// their handlers (and the threads they wait for) can add, remove or send to
						// clients during dispatch.
						foreach (MessengerClient client in CopyClients())
						{
							if (client.HasMessage())
							{
								Message message = client.GetMessage();
								ProcessMessage(client, message);
							}
						}
					}
					catch (ThreadAbortException)
					{
						throw;
					}
					catch (Exception)
					{
						// A failed write, a message that does not parse or a throwing event
						// handler drops that message only; the loop goes on.
					}
					// The 1 ms sleep keeps the polling loop from spinning a core at full speed.
					Thread.Sleep(1);
				}
			}
			catch (Exception)
			{
			}

			// the thread is ending, so clean up the shared resources
			OnClientDisconnected(EventArgs.Empty);
			// Reached once the loop ends.
			if (_listener != null)
			{
				try
				{
					_listener.Stop();
				}
				catch (SocketException) {}
				_listener = null;
			}
			_serverThread = null;
		}

		#endregion

		#region message processing

		private void ProcessMessage(MessengerClient client, Message message)
		{
			// First fire the event with an abstracted message as the EventArgs
			OnMessageReceived(new MessageEventArgs(client, message));
			switch (message.Type)
			{
				case MessageType.KeepAlive:
					// KeepAlive is answered only with KeepAliveAck and raises no typed event.
					SendMessage(client, new Message(MessageType.KeepAliveAck));
					break;

				case MessageType.Connect:
					ConnectMessage connectMsg = new ConnectMessage(message);
					// The Connect payload names a pipe to connect back to; an existing connected
					// client for it is reused.
					ConnectClient(connectMsg.RemoteHost);
					break;

				case MessageType.Disconnect:
					// No action here; the socket is cleaned up when it fails a read or write.
					break;

				case MessageType.ActiveMapChanged:
					ActiveMapChangedMessage activeMapMessage = new ActiveMapChangedMessage(message);
					OnActiveMapChanged(new MapEventArgs(client, activeMapMessage.ActiveMapID));
					break;

				case MessageType.LayerChanged:
					LayerChangedMessage layerMsg = new LayerChangedMessage(message);
					OnLayerVisibilityChanged(new LayerEventArgs(client, layerMsg.LayerID, layerMsg.Visible));
					break;

				case MessageType.SettingChanged:
					SettingChangedMessage settingMsg = new SettingChangedMessage(message);
					OnSettingChanged(new SettingEventArgs(client, settingMsg.SettingName, settingMsg.Value));
					break;

				case MessageType.ViewConeChanged:
					ViewConeChangedMessage viewConeMsg = new ViewConeChangedMessage(message);
					OnViewConeChanged(new ViewConeEventArgs(client, viewConeMsg.X, viewConeMsg.Y, viewConeMsg.Z,
						viewConeMsg.dX, viewConeMsg.dY, viewConeMsg.dZ, viewConeMsg.FOVAngle));
					break;
				
				case MessageType.ViewConeAck:
					OnViewConeAcknowledged(EventArgs.Empty);
					break;

				case MessageType.ReloadFeatures:
					ReloadFeaturesMessage reloadMsg = new ReloadFeaturesMessage(message);
					OnReloadFeatures(new ReloadFeaturesEventArgs(client, reloadMsg.LayerID, reloadMsg.OIDs));
					break;
			}
		}


		#endregion





		#region IDisposable implementation
		/// <summary>
		/// Implement IDisposable interface
		/// </summary>
		public void Dispose()
		{
			Close();
		}
		#endregion

		private static Random _rand = null;
	}
	#endregion

}
