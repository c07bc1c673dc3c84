namespace ZalroFen.MxExtension
{
    using ESRI.ArcGIS.ADF.CATIDs;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Framework;
    using ZalroFen.MxExtension.Properties;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Timers;

    [Guid("f3f582ef-8dc1-4c42-9299-90e022f97a71")]
    [ComVisible(true)]
    [ProgId("ZalroFen.LaunchViewerCmd")]
    public class LaunchViewerCommand : BaseCommand
    {
        public const string ClassId = "f3f582ef-8dc1-4c42-9299-90e022f97a71";
        public const string ProgId = "ZalroFen.LaunchViewerCmd";

        [ComRegisterFunction()]
        private static void ComRegister(string regKey)
        {
            MxCommands.Register(regKey);
        }

        [ComUnregisterFunction()]
        private static void ComUnregister(string regKey)
        {
            MxCommands.Unregister(regKey);
        }

        public LaunchViewerCommand()
        {
            try
            {
                m_caption = "Launch 3D Viewer";
                m_name = "ZalroFen_LaunchViewerCmd";
                m_bitmap = Resources.s3d_cube_launch;
                m_toolTip = "Launch Scenario 3D Viewer";
                m_message = "Open the Scenario 3D viewer.";
                m_helpID = (int)HelpID.LaunchViewer;
                m_helpFile = _helpFile;
            }
            catch (Exception ex)
            {
                Util.ShowError(null, ex);
            }
        }

        public override void OnClick()
        {
            string installDir = FixedSettings.InstallDir;
            // With no install directory the click does nothing, since the viewer path is built
            // from it.
            if (!string.IsNullOrEmpty(installDir))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WorkingDirectory = installDir;

                // Are we trying to open an export file?
                string exportFileName = "";
                ExportScene settings = GetSceneSettings(true);
                if (settings != null)
                {
                    exportFileName = settings.ExportFileName;
                }
                // An empty file name means the scene was never exported; the viewer can still be
                // started with no scene argument.
                if (exportFileName == "")
                {
                    if (MessageBox.Show(AppWindow, "Your scene has not yet been exported.  Do you still want to launch the Scenario 3D Viewer?",
                        "Start Scenario 3D Viewer", MessageBoxButtons.YesNo)
                        != System.Windows.Forms.DialogResult.Yes)
                    {
                        return;
                    }
                    startInfo.Arguments = "";
                    // The viewer runs from the install directory, which is also its working
                    // directory.
                    startInfo.FileName = Path.Combine(installDir, "S3DViewer.exe");
                    Process.Start(startInfo);

                    // Change the cursor to Wait because Viewer will take a while to comer
                    // up for the first time (while Direct3D initializes) and we don't want
                    // to allow the user to get confused and start exporting more stuff
                    Cursor.Current = Cursors.WaitCursor;

                    // reset the cursor after 2 seconds (as far as 
                    // I can tell there isn't an easier way to do this)

                    System.Timers.Timer cursorTimer = new System.Timers.Timer();
                    // One-shot 2000 ms timer; AutoReset false so the cursor reset fires only once.
                    cursorTimer.Interval = 2000;
                    cursorTimer.Elapsed += new ElapsedEventHandler(CursorTimer_Elapsed);
                    cursorTimer.AutoReset = false;
                    cursorTimer.Start();
                }
                else if (File.Exists(exportFileName))
                {
                    // The path is quoted so spaces in it stay one argument.
                    startInfo.Arguments = "\"" + exportFileName + "\"";
                    startInfo.FileName = Path.Combine(installDir, "S3DViewer.exe");
                    Process.Start(startInfo);

                    // Change the cursor to Wait because Viewer will take a while to comer
                    // up for the first time (while DirectX intitializes) and we don't want
                    // to allow the user to get confused and start exporting more stuff
                    Cursor.Current = Cursors.WaitCursor;

                    // reset the cursor after 2 seconds (as far as 
                    // I can tell there isn't an easier way to do this)

                    System.Timers.Timer cursorTimer = new System.Timers.Timer();
                    cursorTimer.Interval = 2000;
                    cursorTimer.Elapsed += new ElapsedEventHandler(CursorTimer_Elapsed);
                    cursorTimer.AutoReset = false;
                    cursorTimer.Start();
                }
                else
                {
                    DialogResult res = MessageBox.Show(AppWindow,
                        "Could not locate the Scenario 3D scene '" + exportFileName + "'.  Do you want to export your scene and then start the Scenario 3D Viewer?",
                        "Scenario 3D", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (res == DialogResult.Yes)
                    {
                        UID uid = new UIDClass();
                        // The export command is found by its ProgId through the command bars, so
                        // it runs like a toolbar click.
                        uid.Value = "ZalroFen.ExportCmd";
                        ICommandItem cmd = Application.Document.CommandBars.Find(uid, false, false);
                        if (cmd != null)
                        {
                            cmd.Execute();
                            // After exporting, the click is re-run to launch with the new file; if
                            // the file is still missing this asks again, so each refusal or failed
                            // export repeats the loop.
                            OnClick();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, not the UI thread.
        /// </summary>
        private void CursorTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Cursor.Current = Cursors.Default;
        }

    }
}
