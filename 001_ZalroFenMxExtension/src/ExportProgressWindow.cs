/*
 * Shows a progress dialog for a scene export on a UI thread of its own, and defines the
 * event-argument types that carry progress into it. Show starts a thread whose ShowProc builds the
 * window, stores it in the static _instance and runs it modally, while Show's loop waits for
 * OnShown to set _instanceLoaded. The private constructor subscribes handlers to the exporter's
 * progress, sub-progress, query-continue and warning events. Those handlers write through
 * properties that marshal onto the window's thread with Invoke when needed. The Cancel button only
 * sets a flag, which the handlers copy into the event arguments for the exporter to read.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

namespace ZalroFen.MxExtension
{
    public class ExportProgressWindow : Form
    {
        /// <summary>
        /// Set true by the Cancel button or the Cancel property; the handlers only read it, so once
        /// set, each later update reports Cancel and each QueryContinue answers Continue = false.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// Read only by Export(), which passes it to a freshly made exporter.
        /// </summary>
        private ExportScene _scene;

        /// <summary>
        /// Matches ProgressBar.Increment(int) so that method can be handed to Control.Invoke.
        /// </summary>
        private delegate void IntMethodInvoker(int i);
        /// <summary>
        /// Signature of SetProperty, used to set a property by reflection on the control's own
        /// thread.
        /// </summary>
        private delegate void PropertyInvoker(PropertyInfo property, object host, object value);

        /// <summary>
        /// Written by OnShown on the dialog thread and polled by Show on the calling thread.
        /// </summary>
        private static bool _instanceLoaded = false;
        /// <summary>
        /// The one live window, shared across threads: set by ShowProc, cleared by Show,
        /// CloseInstance or Instance_FormClosed.
        /// </summary>
        private static ExportProgressWindow _instance = null;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar prgTotal;
        private System.Windows.Forms.ProgressBar prgLayer;
        private System.Windows.Forms.PictureBox pctAnimation;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Button btnCancel;

        #region Static Public Methods

        /// <summary>
        /// Opens the window on its own thread and blocks here, pumping this thread's messages,
        /// until the new window has been shown. Any earlier window is closed first. The wait
        /// has no timeout, so if the window is never shown this loop never ends.
        /// </summary>
        public static void Show(IWin32Window owner, SceneExporter exporter)
        {
            if (_instance != null)
            {
                // Closed on the thread that owns it.
                _instance.Invoke(new MethodInvoker(_instance.Close));
                _instance = null;
            }
            // Reset before the new thread starts, so the loop below waits for the new window
            // rather than an earlier one's OnShown.
            _instanceLoaded = false;
            
            System.Threading.ParameterizedThreadStart threadStart = ShowProc;
            System.Threading.Thread thread = new System.Threading.Thread(threadStart);
            // Owner and exporter travel as one object because ParameterizedThreadStart takes a
            // single argument.
            thread.Start(new WindowStartInfo(owner, exporter));
            // _instanceLoaded is only set by OnShown on the dialog thread. Sleep(1) keeps the
            // wait from spinning a core at full load, and DoEvents keeps the caller's own UI
            // responsive meanwhile.
            while (_instanceLoaded == false)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(1);
            }
        }

        private class WindowStartInfo
        {
            public IWin32Window Owner;
            public SceneExporter Exporter;
        
            public WindowStartInfo(IWin32Window owner, SceneExporter exporter)
            { 
                this.Owner = owner;
                this.Exporter = exporter;
            }
        }

        private static void ShowProc(object info)
        {
            WindowStartInfo startInfo = (WindowStartInfo)info;
            ExportProgressWindow window = new ExportProgressWindow(startInfo.Exporter);
            // Assigned on the dialog thread; Show's wait loop reads only _instanceLoaded, not this
            // field.
            _instance = window;
            // Clears _instance however the window closes, including closes not made through
            // CloseInstance.
            _instance.FormClosed += new FormClosedEventHandler(Instance_FormClosed);
            // Runs a modal message loop on this new thread and returns only when the form closes.
            _instance.ShowDialog(startInfo.Owner);
            // Disposed here, once closed, on the thread that created it.
            window.Dispose();
        }

        /// <summary>
        /// Callable from any thread: off the dialog thread it re-invokes itself there and waits, so
        /// Close always runs on the window's own thread.
        /// </summary>
        public static void CloseInstance()
        {
            if (_instance != null)
            {
                // Skips a window that ShowProc has already disposed after its dialog ended.
                if (!_instance.IsDisposed)
                {
                    if (_instance.InvokeRequired)
                        _instance.Invoke(new MethodInvoker(CloseInstance));
                    else
                        _instance.Close();
                }
                _instance = null;
            }
        }

        static private ExportProgressWindow Instance
        {
            // Makes the debugger step over this getter.
            [System.Diagnostics.DebuggerStepThrough]
            get { return _instance; }
        }

        static private void Instance_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Compared with sender so that an older window closing late cannot null out a newer
            // one that Show has since created.
            if (_instance == sender)
                _instance = null;
        }

        #endregion

        #region Construction

        /// <summary>
        /// Private, so windows are made only by ShowProc; the exporter passed to Show is the one
        /// whose events drive the bars.
        /// </summary>
        private ExportProgressWindow(SceneExporter exporter)
        {
            InitializeComponent();

            exporter.ProgressInit += new EventHandler<ProgressInitEventArgs>(Export_ProgressInit);
            exporter.ProgressUpdate += new EventHandler<ProgressUpdateEventArgs>(Export_ProgressUpdate);
            exporter.ProgressFinish += new EventHandler(Export_ProgressFinish);

            exporter.SubProgressFinish += new EventHandler(Export_SubProgressFinish);
            exporter.SubProgressInit += new EventHandler<ProgressInitEventArgs>(Export_SubProgressInit);
            exporter.SubProgressUpdate += new EventHandler<ProgressUpdateEventArgs>(Export_SubProgressUpdate);

            // Answered only from the cancel flag.
            exporter.QueryContinue += new EventHandler<ContinueEventArgs>(Export_QueryContinue);
            exporter.Warning += new EventHandler<ExportWarningEventArgs>(Export_Warning);
        }

        #endregion

        #region Component Properties

        public ExportScene Scene
        {
            get { return _scene; }
            set { _scene = value; }
        }

        public bool Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }

        #endregion

        #region Control Properties

        public string Message
        {
            get 
            {
                return lblMessage.Text; 
            }
            set 
            {
                // Control.Invoke blocks until the window's thread has set Text through
                // SetProperty; Status, Description and Caption below follow the same pattern.
                if (lblMessage.InvokeRequired)
                    lblMessage.Invoke(new PropertyInvoker(SetProperty), lblMessage.GetType().GetProperty("Text"), lblMessage, value);
                else
                    lblMessage.Text = value;
            }
        }

        public string Status
        {
            get
            {
                return lblStatus.Text;
            }
            set
            {
                if (lblStatus.InvokeRequired)
                    lblStatus.Invoke(new PropertyInvoker(SetProperty), lblStatus.GetType().GetProperty("Text"), lblStatus, value);
                else
                    lblStatus.Text = value;
            }
        }

        public string Description
        {
            get
            {
                return lblDescription.Text;
            }
            set
            {
                if (lblDescription.InvokeRequired)
                    lblDescription.Invoke(new PropertyInvoker(SetProperty), lblDescription.GetType().GetProperty("Text"), lblDescription, value);
                else
                    lblDescription.Text = value;
            }
        }

        /// <summary>
        /// The form's title-bar text.
        /// </summary>
        public string Caption
        {
            get 
            {
                return this.Text;
            }
            set
            {
                if (this.InvokeRequired)
                    this.Invoke(new PropertyInvoker(SetProperty), this.GetType().GetProperty("Text"), this, value);
                else
                    this.Text = value;
            }
        }

        public int TotalProgress
        {
            get
            {
                // Read directly, with no marshalling to the window's thread.
                return prgTotal.Value;
            }
            set
            {
                // Skips updates once the bar is disposed. ProgressBar.Value throws
                // ArgumentOutOfRangeException outside Minimum..Maximum, so callers must stay in
                // range.
                if (!prgTotal.IsDisposed)
                {
                    if (prgTotal.InvokeRequired)
                        prgTotal.Invoke(new PropertyInvoker(SetProperty), prgTotal.GetType().GetProperty ("Value"), prgTotal, value);
                    else
                        prgTotal.Value = value;
                }
            }
        }

        public int SubProgress
        {
            get
            {
                return prgLayer.Value;
            }
            set
            {
                if (!prgLayer.IsDisposed)
                {
                    if (prgLayer.InvokeRequired)
                        prgLayer.Invoke(new PropertyInvoker(SetProperty), prgLayer.GetType().GetProperty("Value"), prgLayer, value);
                    else
                        prgLayer.Value = value;
                }
            }
        }

        /// <summary>
        /// Minimum, then Maximum, then Value, so Value is checked against the new range. Example: a
        /// 0..100 bar at 80 reset with (0, 10, 0) sets Minimum 0, then Maximum 10 (which clamps
        /// Value to 10), then Value 0.
        /// </summary>
        public void ResetProgress(int min, int max, int value)
        {
            if (!prgTotal.IsDisposed)
            {
                if (prgTotal.InvokeRequired)
                {
                    Type type = prgTotal.GetType();
                    prgTotal.Invoke(new PropertyInvoker(SetProperty), type.GetProperty("Minimum"), prgTotal, min);
                    prgTotal.Invoke(new PropertyInvoker(SetProperty), type.GetProperty("Maximum"), prgTotal, max);
                    prgTotal.Invoke(new PropertyInvoker(SetProperty), type.GetProperty("Value"), prgTotal, value);
                }
                else
                {
                    prgTotal.Minimum = min;
                    prgTotal.Maximum = max;
                    prgTotal.Value = value;
                }
            }
        }

        /// <summary>
        /// Same three-step reset as ResetProgress, applied to the second bar.
        /// </summary>
        public void ResetSubProgress(int min, int max, int value)
        {
            if (!prgLayer.IsDisposed)
            {
                if (prgLayer.InvokeRequired)
                {
                    Type type = prgLayer.GetType();
                    prgLayer.Invoke(new PropertyInvoker(SetProperty), type.GetProperty("Minimum"), prgLayer, min);
                    prgLayer.Invoke(new PropertyInvoker(SetProperty), type.GetProperty("Maximum"), prgLayer, max);
                    prgLayer.Invoke(new PropertyInvoker(SetProperty), type.GetProperty("Value"), prgLayer, value);
                }
                else
                {
                    prgLayer.Minimum = min;
                    prgLayer.Maximum = max;
                    prgLayer.Value = value;
                }
            }
        }

        /// <summary>
        /// ProgressBar.Increment clamps to the bar's range instead of throwing, so an oversized
        /// delta just fills or empties the bar.
        /// </summary>
        public void StepProgress(int delta)
        {
            if (!prgTotal.IsDisposed)
            {
                if (prgTotal.InvokeRequired)
                    prgTotal.Invoke(new IntMethodInvoker(prgTotal.Increment), delta);
                else
                    prgTotal.Increment(delta);
            }
        }

        public void StepSubProgress(int delta)
        {
            if (!prgLayer.IsDisposed)
            {
                if (prgLayer.InvokeRequired)
                    prgLayer.Invoke(new IntMethodInvoker(prgLayer.Increment), delta);
                else
                    prgLayer.Increment(delta);
            }
        }

        #endregion

        #region Export

        /// <summary>
        /// Runs the export of _scene synchronously on the calling thread, with a new exporter wired
        /// to the progress, sub-progress and warning handlers.
        /// </summary>
        private void Export()
        {
            SceneExporter exporter = new SceneExporter();
            exporter.ProgressInit += new EventHandler<ProgressInitEventArgs>(Export_ProgressInit);
            exporter.ProgressUpdate += new EventHandler<ProgressUpdateEventArgs>(Export_ProgressUpdate);
            exporter.ProgressFinish += new EventHandler(Export_ProgressFinish);

            exporter.SubProgressInit += new EventHandler<ProgressInitEventArgs>(Export_SubProgressInit);
            exporter.SubProgressUpdate += new EventHandler<ProgressUpdateEventArgs>(Export_SubProgressUpdate);
            exporter.SubProgressFinish += new EventHandler(Export_SubProgressFinish);
            
            exporter.Warning += new EventHandler<ExportWarningEventArgs>(Export_Warning);
            exporter.Export(_scene);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Unblocks the wait loop in Show. Shown, not Activated: without a window manager (X11)
        /// a window is never activated.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            _instanceLoaded = true;
            base.OnShown(e);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The export only sees this at its next progress update or QueryContinue.
            _cancel = true;
        }

        private void Export_Warning(object sender, ExportWarningEventArgs e)
        {
            if (this.InvokeRequired)
            {
                // Re-raised on the window's thread and awaited, so the message box is owned by
                // this window and e.Continue is set before the exporter's raise returns.
                this.Invoke(new EventHandler<ExportWarningEventArgs>(Export_Warning), new object[] {sender, e});
                return;
            }

            // Answering No clears e.Continue; Yes leaves it as the exporter set it.
            if (System.Windows.Forms.MessageBox.Show((IWin32Window)this, e.Message, 
                "Export 3D Scene", 
                MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
            {
                e.Continue = false;
            }
        }

        private void Export_ProgressInit(object sender, ProgressInitEventArgs e)
        {
            // The total bar restarts at e.Minimum; the title fills the large label beside the
            // picture box.
            ResetProgress(e.Minimum, e.Maximum, e.Minimum);
            Message = e.Message;
            Description = e.Title;
        }

        private void Export_ProgressUpdate(object sender, ProgressUpdateEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Message))
                Message = e.Message;
            // A Value of 0 or more is an absolute position; a negative Value means step by Delta
            // instead, and only a positive Delta is applied. Example: (-1, 5, null) steps by 5 and
            // keeps the current message.
            if (e.Value >= 0)
                TotalProgress = e.Value;
            else if (e.Delta > 0)
                StepProgress(e.Delta);

            // Reports the cancel flag back through the argument. DoEvents then pumps the message
            // queue of the thread that raised the event.
            e.Cancel = _cancel;
            Application.DoEvents();
        }

        private void Export_ProgressFinish(object sender, EventArgs e)
        {
        }

        private void Export_SubProgressInit(object sender, ProgressInitEventArgs e)
        {
            // The sub-bar restarts at e.Minimum, and the message goes to the status label.
            ResetSubProgress(e.Minimum, e.Maximum, e.Minimum);
            Status = e.Message;
        }

        private void Export_SubProgressUpdate(object sender, ProgressUpdateEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Message))
                Status = e.Message;
            if (e.Value >= 0)
                SubProgress = e.Value;
            else if (e.Delta != 0)
                StepSubProgress(e.Delta);
            
            e.Cancel = _cancel;
            Application.DoEvents();
        }

        private void Export_SubProgressFinish(object sender, EventArgs e)
        {
            // Fills the sub-bar to its end. Example: Value 3 with Maximum 10 steps by 7.
            if (prgLayer.Value != prgLayer.Maximum)
                StepSubProgress(prgLayer.Maximum - prgLayer.Value);
        }

         private void Export_QueryContinue(object sender, ContinueEventArgs e)
        {
            // Only ever clears Continue; otherwise it keeps the value the exporter supplied.
            if (_cancel)
                e.Continue = false;
        }
        
        #endregion

        private void SetProperty(PropertyInfo property, object host, object value)
        {
            // The empty index array is used for non-indexed properties. This runs on whichever
            // thread calls it, so the callers route it through Invoke.
            property.SetValue(host, value, new object[] {});
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer's component container, if one was created, before the base
            // form's own disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Lays out two bars, each with a centred label above it, and a Cancel button. ControlBox
        /// is false, so the window has no close box and is closed from code.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportProgressWindow));
            this.prgTotal = new System.Windows.Forms.ProgressBar();
            this.prgLayer = new System.Windows.Forms.ProgressBar();
            this.lblMessage = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblDescription = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pctAnimation = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pctAnimation)).BeginInit();
            this.SuspendLayout();
            // 
            // prgTotal
            // 
            this.prgTotal.Location = new System.Drawing.Point(16, 84);
            this.prgTotal.Name = "prgTotal";
            this.prgTotal.Size = new System.Drawing.Size(428, 23);
            this.prgTotal.Step = 1;
            this.prgTotal.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.prgTotal.TabIndex = 0;
            // 
            // prgLayer
            // 
            this.prgLayer.Location = new System.Drawing.Point(16, 140);
            this.prgLayer.Name = "prgLayer";
            this.prgLayer.Size = new System.Drawing.Size(428, 23);
            this.prgLayer.Step = 1;
            this.prgLayer.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.prgLayer.TabIndex = 1;
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(16, 60);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(428, 23);
            this.lblMessage.TabIndex = 3;
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(16, 116);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(428, 23);
            this.lblStatus.TabIndex = 4;
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(72, 8);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(372, 48);
            this.lblDescription.TabIndex = 5;
            this.lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(192, 168);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pctAnimation
            // 
            this.pctAnimation.Location = new System.Drawing.Point(20, 8);
            this.pctAnimation.Name = "pctAnimation";
            this.pctAnimation.Size = new System.Drawing.Size(48, 48);
            this.pctAnimation.TabIndex = 2;
            this.pctAnimation.TabStop = false;
            // 
            // ExportProgressWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(461, 193);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.pctAnimation);
            this.Controls.Add(this.prgLayer);
            this.Controls.Add(this.prgTotal);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportProgressWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Exporting 3D Scene...";
            ((System.ComponentModel.ISupportInitialize)(this.pctAnimation)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }

    /// <summary>
    /// Immutable range, title and message passed to the Init handlers, which start each bar at
    /// Minimum.
    /// </summary>
    public class ProgressInitEventArgs : EventArgs
    {
        private int _Min;
        private int _Max;
        private string _Title;
        private string _Message;

        public ProgressInitEventArgs(int min, int max, string title, string message)
        {
            _Min = min;
            _Max = max;
            _Title = title;
            _Message = message;
        }

        public int Minimum
        {
            get { return _Min; }
        }

        public int Maximum
        {
            get { return _Max; }
        }

        public string Title
        {
            get { return _Title; }
        }

        public string Message
        {
            get { return _Message; }
        }
    }

    /// <summary>
    /// Value of 0 or more sets the position and a negative Value selects Delta; Cancel is writable
    /// so a handler can answer the raiser.
    /// </summary>
    public class ProgressUpdateEventArgs : EventArgs
    {
        private int _value;
        private int _delta;
        private string _message;
        private bool _cancel;

        public ProgressUpdateEventArgs(int value, int delta, string message)
        {
            _value = value;
            _delta = delta;
            _message = message;
            _cancel = false;
        }

        public int Delta
        {
            get { return _delta; }
        }

        public int Value
        {
            get { return _value; }
        }

        public string Message
        {
            get { return _message; }
        }

        public bool Cancel
        {
            get { return _cancel; }
            set { _cancel = value; }
        }
    }
}
