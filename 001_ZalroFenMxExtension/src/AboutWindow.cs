/*
 * Builds a fixed-size About dialog in its constructor. It has a label that shows the extension's
 * Description and a single OK button. The controls are set up between SuspendLayout and
 * ResumeLayout, so no layout pass runs while they are being configured.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace ZalroFen.MxExtension
{
  /// <summary>
  /// Shows the extension's description (product, copyright) with an OK button.
  /// </summary>
  public class AboutWindow : Form
  {
    private Label lblDescription;
    private Button btnOK;

    public AboutWindow()
    {
      lblDescription = new Label();
      btnOK = new Button();
      SuspendLayout();
      lblDescription.Location = new Point(12, 12);
      lblDescription.Size = new Size(300, 90);
      // The extension's own description; reading it needs no started (nor finalized) extension.
      ZalroFenExtension extension = (ZalroFenExtension)FormatterServices.GetUninitializedObject(typeof(ZalroFenExtension));
      // GetUninitializedObject runs no constructor, so suppressing finalization keeps any
      // finalizer from running on fields left at their defaults.
      GC.SuppressFinalize(extension);
      lblDescription.Text = extension.Description;
      btnOK.DialogResult = DialogResult.OK;
      btnOK.Location = new Point(237, 110);
      btnOK.Size = new Size(75, 23);
      btnOK.Text = "OK";
      // Enter and Escape press the same button, so the dialog always closes with DialogResult.OK.
      AcceptButton = btnOK;
      CancelButton = btnOK;
      ClientSize = new Size(324, 145);
      Controls.Add(lblDescription);
      Controls.Add(btnOK);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterScreen;
      Text = "About " + FixedSettings.ProductName;
      ResumeLayout(false);
    }
  }
}
