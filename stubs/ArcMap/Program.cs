// A stand-in for the GIS desktop host: the program's start. It also stands in for the add-in's
// installer, writing the folder settings the add-in reads from the registry.
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using ZalroFen.MxExtension;

namespace HostStandIn
{
  public static class Program
  {
    public const string DocumentExtension = ".hmxd";

    // ArcMap.exe [document.hmxd | data paths...]: a document is opened; other paths (a "tin:"
    // prefix makes a TIN of a point shapefile) are added to the first map, as Add Data would.
    [STAThread]
    public static void Main(string[] args)
    {
      // Mono's X input method support is not safe while the export's progress window runs on its
      // own thread; it is turned off before the first window is made.
      Environment.SetEnvironmentVariable("MONO_WINFORMS_XIM_STYLE", "disabled");
      Install(AppDomain.CurrentDomain.BaseDirectory);
      Application.EnableVisualStyles();
      string document = Array.Find(args, a => a.EndsWith(DocumentExtension, StringComparison.OrdinalIgnoreCase));
      HostApplication app = new HostApplication();
      app.Start(document);
      MainWindow window = new MainWindow(app);
      app.Window = window;
      foreach (string arg in args)
      {
        if (arg != document)
        {
          try
          {
            app.Doc.AddData(app.Doc.Maps.get_Item(0), arg);
          }
          catch (Exception ex)
          {
            Console.Error.WriteLine("Cannot add " + arg + ": " + ex.Message);
          }
        }
      }
      Application.Run(window);
    }

    // The installer's part: InstallDir is the viewer stand-in's folder, SceneDir a Scenes folder
    // here, LibraryRoot the library copied beside the add-in. Mono keeps HKLM in the folder that
    // MONO_REGISTRY_PATH names; it is read when the registry is first used, so it is set first.
    public static void Install(string outputDir)
    {
      DirectoryInfo output = new DirectoryInfo(outputDir);
      if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")))
      {
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(output.FullName, "registry"));
      }
      string viewerDir = Path.Combine(output.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "S3DViewer", "bin", output.Parent.Name, output.Name);
      string sceneDir = Directory.CreateDirectory(Path.Combine(output.FullName, "Scenes")).FullName;
      using (RegistryKey key = Registry.LocalMachine.CreateSubKey(FixedSettings.RegKey))
      {
        key.SetValue("InstallDir", viewerDir);
        key.SetValue("SceneDir", sceneDir);
        key.SetValue("LibraryRoot", Path.Combine(output.FullName, "Library"));
      }
    }
  }
}
