/*
 * A diagnostic window that logs the messenger's sent and received messages and its connection
 * events, and lists its clients. The constructor subscribes to the messenger's four events.
 * OnClosing removes those handlers, stops the timer and drops the reference, after which the list
 * refresh and the Test button do nothing. Handlers may run on another thread, so every log write
 * goes through Log, which marshals to the UI thread. A one-second timer rebuilds the client list
 * while holding a lock on the messenger's client collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalroFen.Shared
{
    public class MessengerWindow : Form
    {
        private RichTextBox txtLog;
        private Button btnTest;
        private ListView lstClients;
        private ColumnHeader colName;
        private ColumnHeader colLastMessageReceived;
        private ColumnHeader colLastMessageSent;
        private Timer RefreshTimer;
        private IContainer components=null;

        private ZalroFenMessenger _messenger;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The timer is created already enabled, so list refreshes start as soon as the form's
        /// message loop runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.txtLog = new System.Windows.Forms.RichTextBox();
            this.btnTest = new System.Windows.Forms.Button();
            this.lstClients = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colLastMessageReceived = new System.Windows.Forms.ColumnHeader();
            this.colLastMessageSent = new System.Windows.Forms.ColumnHeader();
            this.RefreshTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // txtLog
            // 
            this.txtLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLog.Location = new System.Drawing.Point(4, 128);
            this.txtLog.Name = "txtLog";
            this.txtLog.Size = new System.Drawing.Size(468, 256);
            this.txtLog.TabIndex = 0;
            this.txtLog.Text = "";
            // 
            // btnTest
            // 
            this.btnTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnTest.Location = new System.Drawing.Point(4, 388);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(75, 23);
            this.btnTest.TabIndex = 1;
            this.btnTest.Text = "Test";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // lstClients
            // 
            this.lstClients.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colLastMessageReceived,
            this.colLastMessageSent});
            this.lstClients.Location = new System.Drawing.Point(4, 4);
            this.lstClients.Name = "lstClients";
            this.lstClients.Size = new System.Drawing.Size(468, 120);
            this.lstClients.TabIndex = 2;
            this.lstClients.UseCompatibleStateImageBehavior = false;
            this.lstClients.View = System.Windows.Forms.View.Details;
            // 
            // colName
            // 
            this.colName.Text = "Name";
            this.colName.Width = 176;
            // 
            // colLastMessageReceived
            // 
            this.colLastMessageReceived.Text = "Last Recieved";
            this.colLastMessageReceived.Width = 119;
            // 
            // colLastMessageSent
            // 
            this.colLastMessageSent.Text = "Last Sent";
            this.colLastMessageSent.Width = 115;
            // 
            // RefreshTimer
            // 
            this.RefreshTimer.Enabled = true;
            this.RefreshTimer.Interval = 1000;
            this.RefreshTimer.Tick += new System.EventHandler(this.RefreshTimer_Tick);
            // 
            // MessengerWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(475, 417);
            this.Controls.Add(this.lstClients);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.txtLog);
            this.Name = "MessengerWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MessengerWindow";
            this.ResumeLayout(false);

        }

        public MessengerWindow(ZalroFenMessenger messenger)
        {
            _messenger = messenger;
            InitializeComponent();
            // A null messenger is accepted; the form then shows empty controls and keeps its
            // default title.
            if (_messenger != null)
            {
                _messenger.MessageReceived += Messenger_MessageReceived;
                _messenger.MessageSent += Messenger_MessageSent;
                _messenger.ClientConnected += Messenger_ClientConnected;
                _messenger.ClientDisconnected += Messenger_ClientDisconnected;
                this.Text = "Listening on " + _messenger.ServerPipeName;
            }
        }

        private void ListClients()
        {
            if (_messenger == null)
                return;
            lstClients.BeginUpdate();
            // The list is rebuilt from scratch on every tick, so any selection in it is lost each
            // second.
            lstClients.Items.Clear();
            ListViewItem lvi;
            // Locked, as the messenger's thread adds and removes clients.
            lock (_messenger.Clients)
            {
                foreach (MessengerClient client in _messenger.Clients)
                {
                    lvi = lstClients.Items.Add(client.Name);
                    lvi.SubItems.Add(client.LastReceivedTime.ToShortTimeString());
                    lvi.SubItems.Add(client.LastSentTime.ToShortTimeString());
                }
            }
            lstClients.EndUpdate();
        }

        private void Log(string message)
        {
            // Messenger events can arrive on a non-UI thread. Invoke re-runs Log on the UI thread
            // and blocks the calling thread until the text is appended.
            if (this.InvokeRequired)
            {
                LogInvoker invoker = new LogInvoker(Log);
                this.Invoke(invoker, new object[] { message });
                return;
            }

            txtLog.AppendText(message + "\n");
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            RefreshTimer.Enabled = false;
            if (_messenger != null)
            {
                _messenger.MessageReceived -= Messenger_MessageReceived;
                _messenger.MessageSent -= Messenger_MessageSent;
                _messenger.ClientConnected -= Messenger_ClientConnected;
                _messenger.ClientDisconnected -= Messenger_ClientDisconnected;
                // Clearing the reference turns ListClients and the Test button into no-ops if they
                // run after closing.
                _messenger = null;
            }
            base.OnClosing(e);
        }

        private void Messenger_ClientDisconnected(object sender, EventArgs e)
        {
            Log("Client Disconnected");
        }

        private void Messenger_ClientConnected(object sender, EventArgs e)
        {
            Log("Client Connected");
        }

        private void Messenger_MessageReceived(object sender, MessageEventArgs e)
        {
            Log(string.Format("RECD: {0}", e.Message.ToString()));
        }

        private void Messenger_MessageSent(object sender, MessageEventArgs e)
        {
            Log(string.Format("SENT: {0}", e.Message.ToString()));
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            if (_messenger != null)
                _messenger.SendMessage(new Message(MessageType.KeepAlive));
        }

        delegate void LogInvoker(string message);

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            ListClients();
            RefreshTimer.Enabled = true;
        }
    }
}
