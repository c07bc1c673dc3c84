// Stand-in for the 3D viewer program (S3DViewer.exe), which these machines lack: a console that
// prints the scene package it is given, links to the add-in's messenger over TCP, prints every
// message it receives and sends the messages typed on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using ZalroFen.Shared;

namespace S3DViewer
{
  public static class Program
  {
    const string Usage = "Commands: map <id> | layer <id> on|off | setting <name> <value> | cone x y z dx dy dz fov"
      + " | select <layerID> <oid> [<oid>...] | who | keepalive | quit";

    public static int Main(string[] args)
    {
      string port = "27601";
      string packagePath = null;
      for (int i = 0; i < args.Length; i++)
      {
        if (args[i] == "--port" && i + 1 < args.Length)
          port = int.Parse(args[++i]).ToString();
        else
          packagePath = args[i];
      }
      if (packagePath != null)
        PrintScene(packagePath);

      ZalroFenMessenger messenger = new ZalroFenMessenger();
      messenger.ClientConnected += delegate { Console.WriteLine("Connected to the add-in on port " + port); };
      messenger.ClientDisconnected += delegate { Console.WriteLine("Disconnected"); };
      bool closedByAddIn = false;
      messenger.MessageReceived += delegate(object sender, MessageEventArgs e)
      {
        Console.WriteLine("<< " + e.Message);
        closedByAddIn |= e.Message.Type == MessageType.Disconnect;
      };
      messenger.MessageSent += delegate(object sender, MessageEventArgs e) { Console.WriteLine(">> " + e.Message); };
      if (!Connect(messenger, port))
      {
        Console.WriteLine("No add-in answered on port " + port);
        messenger.Close();
        return 1;
      }
      Console.WriteLine(Usage);
      string line;
      while ((line = Console.ReadLine()) != null)
      {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        try
        {
          if (words.Length > 0 && !Execute(messenger, words))
            break;
          if (!messenger.Connected)
            Console.WriteLine("Not connected to the add-in");
        }
        catch (Exception ex)
        {
          Console.WriteLine("Bad command ({0}). {1}", ex.Message, Usage);
        }
      }
      // Without standard input (started by the add-in) it stays, as a viewer window would, until
      // the add-in says goodbye.
      if (line == null)
        while (!closedByAddIn)
          System.Threading.Thread.Sleep(100);
      messenger.Close();
      GC.SuppressFinalize(messenger);
      return 0;
    }

    /// <summary>
    /// Tries for about a minute, since the viewer may start before the add-in listens.
    /// </summary>
    static bool Connect(ZalroFenMessenger messenger, string port)
    {
      for (int i = 0; i < 60; i++)
      {
        if (messenger.Connect(port))
          return true;
        // A failed client stays in the messenger's list under its own local port, so a retry
        // would not reuse it; it is dropped here.
        lock (messenger.Clients)
        {
          messenger.Clients.Clear();
        }
        if (i == 0)
          Console.WriteLine("Waiting for the add-in on port " + port + "...");
        Thread.Sleep(1000);
      }
      return false;
    }

    static bool Execute(ZalroFenMessenger messenger, string[] words)
    {
      switch (words[0])
      {
        case "map":
          messenger.SendActiveMapChanged(uint.Parse(words[1]));
          break;
        case "layer":
          if (words[2] != "on" && words[2] != "off")
            throw new FormatException("on or off expected");
          messenger.SendLayerVisibilityChanged(uint.Parse(words[1]), words[2] == "on");
          break;
        case "setting":
          messenger.SendSettingChanged(words[1], string.Join(" ", words, 2, words.Length - 2));
          break;
        case "cone":
          double[] v = new double[7];
          for (int i = 0; i < v.Length; i++)
            v[i] = double.Parse(words[i + 1]);
          messenger.SendViewConeChanged(v[0], v[1], v[2], v[3], v[4], v[5], v[6]);
          break;
        case "select":
          SelectionChangedMessage selection = new SelectionChangedMessage();
          uint layerID = uint.Parse(words[1]);
          for (int i = 2; i < words.Length; i++)
            selection.AddSelectedFeature(layerID, uint.Parse(words[i]));
          messenger.SendMessage(selection);
          break;
        case "who":
          messenger.SendMessage(new Message(MessageType.QuerySceneID));
          break;
        case "keepalive":
          messenger.SendMessage(new Message(MessageType.KeepAlive));
          break;
        case "quit":
          return false;
        default:
          Console.WriteLine(Usage);
          break;
      }
      return true;
    }

    static void PrintScene(string path)
    {
      ScenePackage package = new ScenePackage(path);
      try
      {
        // Open would create a missing package, so a missing file is reported first.
        if (!File.Exists(path))
          throw new FileNotFoundException("file not found");
        List<string> entries = new List<string>();
        using (ZipFile zip = new ZipFile(path))
        {
          foreach (ZipEntry entry in zip)
            entries.Add(entry.Name);
        }
        package.Open();
        Stream stream = package.GetFile("scene.xml");
        if (stream == null)
          throw new InvalidDataException("no scene.xml in the package");
        SceneFile scene = new SceneFile(stream);
        Console.WriteLine("Scene {0} \"{1}\" ({2})", scene.ID.ToString("B"), scene.Name, path);
        foreach (SceneFileMap map in scene.Maps)
        {
          Console.WriteLine("Map \"{0}\" ID {1}, units {2}, terrain files: {3}", map.Name, map.ID, map.Units,
            Files(package, new string[] { map.Terrain.ModelFile, map.Terrain.HeightMapFile }));
          foreach (SceneFileLayer layer in map.Layers)
          {
            List<string> files = layer.GetFiles("");
            if (layer.ModelFilePrefix != "")
              files.AddRange(entries.FindAll(delegate(string name) { return name.StartsWith(layer.ModelFilePrefix); }));
            List<string> materials = new List<string>();
            foreach (SceneFileMaterial material in layer.Materials)
              materials.Add(material.Name + " (" + Files(package, new string[] { material.ScriptFile }) + ")");
            Console.WriteLine("  Layer \"{0}\" ID {1}, type {2}, files: {3}, materials: {4}", layer.Name, layer.ID,
              layer.LayerType, Files(package, files), materials.Count > 0 ? string.Join(", ", materials) : "none");
          }
        }
        Console.WriteLine("Package files: " + string.Join(", ", entries));
      }
      catch (Exception ex)
      {
        Console.WriteLine("Cannot open scene package {0}: {1}", path, ex.Message);
      }
      finally
      {
        package.Close();
      }
    }

    /// <summary>
    /// Joins the non-empty names, marking those the package does not hold.
    /// </summary>
    static string Files(ScenePackage package, IEnumerable<string> names)
    {
      List<string> res = new List<string>();
      foreach (string name in names)
      {
        if (!string.IsNullOrEmpty(name))
          res.Add(package.HasFile(name) ? name : name + " (missing)");
      }
      return res.Count > 0 ? string.Join(", ", res) : "none";
    }
  }
}
