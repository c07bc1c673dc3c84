/*
 * Exercises messaging in two ways. One test connects two ZalroFenMessenger instances over
 * loopback, sends each message kind from the viewer side, and waits on the server's events and the
 * viewer's replies. It then checks that connecting out while listening leaves the listener on its
 * port. The other test drives a NamedPipeListener and a NamedPipeMessengerClient by hand, passing
 * one message each way. Messages arrive asynchronously, so every check polls through WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZalroFen.Shared;
using Xunit;

namespace ZalroFen.Tests
{
  public class MessengerTests
  {
    /// <summary>
    /// Binding to port 0 makes the OS assign a free port, which is read and then released. The port
    /// is free only until something else takes it.
    /// </summary>
    public static string FreePort()
    {
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port.ToString();
    }

    public static void WaitFor(Func<bool> condition)
    {
      bool done = false;
      // Polls up to 500 times at 10 ms, about five seconds, and stops as soon as the condition
      // holds. The assignment inside the loop test keeps the last result for the assert.
      for (int i = 0; i < 500 && !(done = condition()); i++)
        Thread.Sleep(10);
      Assert.True(done);
    }

    [Fact]
    public void TwoMessengersOverLoopbackExchangeEveryMessageKind()
    {
      ZalroFenMessenger server = new ZalroFenMessenger();
      // The viewer is given a port string. The server is given none and reports its listening
      // endpoint through ServerPipeName.
      ZalroFenMessenger viewer = new ZalroFenMessenger(FreePort());
      try
      {
        server.StartListen();
        // Connect is retried until the server is listening.
        WaitFor(() => viewer.Connect(server.ServerPipeName));
        WaitFor(() => server.Clients.Count == 1);

        MapEventArgs map = null;
        LayerEventArgs layer = null;
        SettingEventArgs setting = null;
        ViewConeEventArgs cone = null;
        ReloadFeaturesEventArgs reload = null;
        bool acknowledged = false;
        List<MessageType> viewerReceived = new List<MessageType>();
        server.ActiveMapChanged += (s, e) => map = e;
        server.LayerVisibilityChanged += (s, e) => layer = e;
        server.SettingChanged += (s, e) => setting = e;
        server.ViewConeChanged += (s, e) => cone = e;
        server.ReloadFeatures += (s, e) => reload = e;
        viewer.ViewConeAcknowledged += (s, e) => acknowledged = true;
        // This handler can run off the test thread, so the list is locked here and in every read
        // below.
        viewer.MessageReceived += (s, e) => { lock (viewerReceived) viewerReceived.Add(e.Message.Type); };

        // A message without its value is dropped; the ones after it still arrive.
        viewer.SendMessage(new Message(MessageType.ActiveMapChanged));
        viewer.SendActiveMapChanged(4);
        viewer.SendLayerVisibilityChanged(9, true);
        viewer.SendSettingChanged("LinkViewer", "true");
        // Arguments are positional, and only the last one, 45, is checked, as FOVAngle.
        viewer.SendViewConeChanged(1, 2, 3, 0, 1, 0, 45);
        // The OIDs must arrive in the same order.
        viewer.SendReloadFeatures(9, new uint[] { 3, 17, 42 });
        viewer.SendMessage(new Message(MessageType.KeepAlive));

        WaitFor(() => map != null && layer != null && setting != null && cone != null && reload != null);
        Assert.Equal((uint)4, map.MapID);
        Assert.True(layer.Visible);
        Assert.Equal("true", setting.Value);
        Assert.Equal(45, cone.FOVAngle);
        Assert.Equal(new uint[] { 3, 17, 42 }, reload.OIDs);
        // A KeepAlive is answered with a KeepAliveAck back to the viewer.
        WaitFor(() => { lock (viewerReceived) return viewerReceived.Contains(MessageType.KeepAliveAck); });

        // The server acknowledges through each connected client, and there is exactly one.
        foreach (MessengerClient client in server.Clients)
          server.SendViewConeAcknowledged(client);
        WaitFor(() => acknowledged);

        // Connecting out (here to nobody) while listening keeps the listener on its port.
        string port = server.ServerPipeName;
        // FreePort returns a port nobody listens on, so this outgoing connect finds no one.
        server.Connect(FreePort());
        viewer.SendMessage(new Message(MessageType.KeepAlive));
        // A second KeepAliveAck shows the listener still serves the existing viewer.
        WaitFor(() => { lock (viewerReceived) return viewerReceived.FindAll(t => t == MessageType.KeepAliveAck).Count == 2; });
        Assert.Equal(port, server.ServerPipeName);
      }
      finally
      {
        viewer.Close();
        server.Close();
      }
    }

    [Fact]
    public void NamedPipeClientConnectsToListenerAndMessagesPassBothWays()
    {
      // A GUID in the name keeps concurrent runs from sharing a pipe.
      string name = "zftest" + Guid.NewGuid().ToString("N");
      NamedPipeListener listener = new NamedPipeListener(name);
      NamedPipeMessengerClient client = new NamedPipeMessengerClient(name + "c");
      NamedPipeMessengerClient accepted = null;
      try
      {
        Assert.True(client.Connect(name));
        // AcceptClient is polled, and the ?? keeps the first non-null result.
        WaitFor(() => (accepted = accepted ?? listener.AcceptClient()) != null);

        accepted.SendMessage(new ActiveMapChangedMessage(5));
        WaitFor(() => client.HasMessage());
        // A received message is turned back into its typed form by passing it to the typed
        // message's constructor.
        Assert.Equal((uint)5, new ActiveMapChangedMessage(client.GetMessage()).ActiveMapID);

        client.SendMessage(new LayerChangedMessage(8, false));
        WaitFor(() => accepted.HasMessage());
        Assert.Equal((uint)8, new LayerChangedMessage(accepted.GetMessage()).LayerID);

        // Connecting to a pipe nobody listens on returns false.
        Assert.False(new NamedPipeMessengerClient(name + "x").Connect(name + "nobody"));
        listener.Stop();
        // Stop leaves the pipe disconnected, and the pipe is still closed in finally.
        Assert.False(listener.Pipe.Connected);
      }
      finally
      {
        client.Disconnect();
        listener.Pipe.Close();
      }
    }
  }
}
