/*
 * Finds the product's install, scene and library folders in the local-machine registry, and a
 * per-user library folder from the environment. Each value is cached in a static field and loaded
 * on first use: a getter calls LoadSettings while its own field is empty, and that call rewrites
 * all three registry-backed fields. A missing registry value is retried under the same name with a
 * 1 suffix, then replaced by a fixed path.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace ZalroFen.MxExtension
{
    public static class FixedSettings
    {
        public const string RegKey = @"SOFTWARE\Scenario 3D";
        public const string RegKey64 = @"SOFTWARE\Wow6432Node\Scenario 3D";

        private static string _InstallDir = "";
        private static string _SceneDir = "";
        private static string _LibraryRoot = "";
        private static string _UserLibraryRoot = "";

        public const string ProductName = "Scenario 3D";

        private static void LoadSettings()
        {
            
            // The Wow6432Node path covers keys written by a 32-bit installer when read from a
            // 64-bit process.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(RegKey);

            if (key == null)
                key = Registry.LocalMachine.OpenSubKey(RegKey64);
            
            // With no key, only the library root is set, and it gets no trailing separator.
            // InstallDir and SceneDir stay empty, so every read of them repeats this lookup.
            if (key == null)
            {
                if (Directory.Exists(@"C:\Program Files (x86)\Scenario 3D\Library"))
                {
                    _LibraryRoot=@"C:\Program Files (x86)\Scenario 3D\Library";
                }
                else
                {
                    _LibraryRoot = @"C:\Program Files\Scenario 3D\Library";
                }
            
                return;
            }
            
            try
            {
                // GetValue returns the empty default when the name is absent, and that empty
                // result triggers the InstallDir1 retry.
                _InstallDir = Convert.ToString(key.GetValue("InstallDir",""));
                if (string.IsNullOrEmpty(_InstallDir))
                {
                    _InstallDir = Convert.ToString(key.GetValue("InstallDir1", ""));
                }
            }
            catch
            {
            }

            try
            {
                _SceneDir = Convert.ToString(key.GetValue("SceneDir",""));
                if (string.IsNullOrEmpty(_SceneDir))
                {
                    _SceneDir = Convert.ToString(key.GetValue("SceneDir1", ""));
                }

                // For example, with no SceneDir values and InstallDir C:\App, the result is
                // C:\App\Scenes; if InstallDir is empty as well, c:\temp is used.
                if (string.IsNullOrEmpty(_SceneDir))
                {
                    if (string.IsNullOrEmpty(_InstallDir))
                    {
                        _SceneDir = @"c:\temp";
                    }
                    else
                    {
                        _SceneDir = Path.Combine(_InstallDir, "Scenes");
                    }
                }
            }
            catch
            {
            }

            try
            {
                _LibraryRoot = Convert.ToString(key.GetValue("LibraryRoot",""));
                if (string.IsNullOrEmpty(_LibraryRoot))
                {
                    _LibraryRoot = Convert.ToString(key.GetValue("LibraryRoot1", ""));
                }

                // Makes the root end in a separator, so D:\Lib becomes D:\Lib\ and a name can be
                // appended by plain concatenation.
                if (_LibraryRoot.EndsWith(Path.DirectorySeparatorChar.ToString())==false)
                {
                    _LibraryRoot += Path.DirectorySeparatorChar;
                }
            }
            catch
            {
                // If reading fails, the Program Files (x86) folder is used when it exists,
                // otherwise Program Files.
                if (Directory.Exists(@"C:\Program Files (x86)\Scenario 3D\Library"))
                {
                    _LibraryRoot = @"C:\Program Files (x86)\Scenario 3D\Library";
                }
                else
                {
                    _LibraryRoot = @"C:\Program Files\Scenario 3D\Library";
                }
            }
        }

        public static string InstallDir
        {
            get
            {
                // An empty field means the value is not loaded yet, so the first read runs the
                // registry lookup.
                if (string.IsNullOrEmpty(_InstallDir)) LoadSettings();
                return _InstallDir;
            }

        }

        public static string SceneDir
        {
            get
            {
                if (string.IsNullOrEmpty(_SceneDir)) LoadSettings();
                return _SceneDir;
            }
        }

        public static string LibraryRoot
        {
            get
            {
                if (string.IsNullOrEmpty(_LibraryRoot)) LoadSettings();
                return _LibraryRoot;
            }
        }

        public static string UserLibraryRoot
        {
            get
            {
                // Computed once and then cached; the directory is created on first access if it
                // does not exist.
                if (string.IsNullOrEmpty(_UserLibraryRoot))
                {
                    // With PUBLIC set, the path is <public>\ZalroFen\Library; when it is unset,
                    // AppDataDir gives %APPDATA%\Scenario 3D\Library.
                    string commonDocs = System.Environment.GetEnvironmentVariable("public");
                    if (commonDocs == "" || commonDocs == null)
                    {
                        commonDocs = AppDataDir;
                    }
                    else
                    {
                        commonDocs = Path.Combine(commonDocs, "ZalroFen");
                    }
                    _UserLibraryRoot = Path.Combine(commonDocs, "Library");
                    
                    if (Directory.Exists(_UserLibraryRoot) == false)
                    {
                        Directory.CreateDirectory(_UserLibraryRoot);
                    }
                }
                return _UserLibraryRoot;
            }
        }

        public static string AppDataDir
        {
            get
            {
                // Not cached: each read recomputes it from the current user's roaming application
                // data folder.
                return Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),ProductName);
            }
            
        }
    }
}
