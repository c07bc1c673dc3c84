/*
 * Toggle command for a messenger window bound to the extension's Messenger. The first click
 * creates the window and shows it owned by the application window, the next click closes it, and
 * Checked reports whether a window is open. Its COM registration functions also add the class to,
 * or remove it from, the ArcMap command category through MxCommands.
 */
#region // Using statements for ESRI DLLs
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
#endregion
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZalroFen.MxExtension
{
  [ComVisible(true)]
  [Guid("2D721A17-F880-42b6-841F-6AD57C1AFEF0")]
  [ProgId("ZalroFen.MessageWindowCmd")]
  public class MessageWindowCommand : BaseCommand
  {
    public const string ClassId = "2D721A17-F880-42b6-841F-6AD57C1AFEF0";

    public const string ProgId = "ZalroFen.MessageWindowCmd";
    private ZalroFen.Shared.MessengerWindow _window;

    [ComRegisterFunction()]
    static void ComRegister(string regKey)
    {
      MxCommands.Register(regKey);
    }

    [ComUnregisterFunction()]
    static void ComUnregister(string regKey)
    {
      MxCommands.Unregister(regKey);
    }

    #region Constructor

    public MessageWindowCommand()
    {
      _window = null;
      m_caption = "Message Window";
      m_name = "ZalroFen_MessageWindowCmd";
    }

    public override bool Checked { get { return (_window != null); } }
    #endregion

    public override void OnClick()
    {
      if (_window == null)
      {
        // Relies on GetS3DExtension returning an extension, since its Messenger is read directly.
        _window = new ZalroFen.Shared.MessengerWindow(GetS3DExtension().Messenger);
        _window.Show(AppWindow);
        // The handler is attached after Show, so a window the user closes later still clears the
        // reference.
        _window.FormClosed += new FormClosedEventHandler(Window_FormClosed);
      }
      else
      {
        // Close also raises FormClosed, whose handler sets the same null, so the state ends the
        // same either way.
        _window.Close();
        _window = null;
      }
    }

    /// <summary>
    /// Clears the reference when the user closes the window directly, so Checked turns off and the
    /// next click creates a new window.
    /// </summary>
    private void Window_FormClosed(object sender, FormClosedEventArgs e)
    {
      _window = null;
    }
  }
}
