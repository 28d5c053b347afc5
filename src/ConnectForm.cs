using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Status;
using SmsServerClient;
using System.Runtime.InteropServices;
using System.IO;
using System.Timers;

namespace SmsServerClient
{
    public class ConnectForm : System.Windows.Forms.Form
    {
        delegate void ConnectionStatusUpdateDelegate(string Message);
        delegate void InfoBoxUpdateDelegate(string Message);
        delegate void StatUpdateDelegate();

        SystemState ActivesyncConnection;
        TcpSocketClass MySocket;
        SmsListener SmsFilter;
        IntPtr hLibModule;
        int cMessageReceived;
        int cMessageSent;
        int cMessageSentFailed;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem ExitMenuItem;
        private System.Windows.Forms.TextBox ConnectionStatusTextBox;
        private System.Windows.Forms.TextBox InfoTextBox;
        private System.Windows.Forms.TextBox StatTextBox;
        #region "Code for Logging"
        public static void WriteLogDB(string str)
        {
            try
            {
                TextWriter tw = new StreamWriter("\\My Documents\\SMSSentLog.txt", true);
                tw.WriteLine(str);
                tw.Close();
            }
            catch (System.Exception Ex)
            {
                MessageBox.Show("Error Writing the logfile", Ex.Message);
            }
        }

        #endregion
        //this is the constructor for the form
        public ConnectForm()
        {
            //after calling this the form has all the components that we set in the design mode
            InitializeComponent();

            ConnectionStatusUpdate("Initializing..");
            StatUpdate();
            do
            {
                ConnectionStatusUpdate("Trying Port:" + Settings.TcpPort);
                System.Windows.Forms.Application.DoEvents();
                MySocket = new TcpSocketClass(Settings.TcpPort);
                if (MySocket.PortInUse == -1)
                {
                    Random Rn = new Random();
                    //Generate random TCP port number in the specified range
                    Settings.TcpPort = (short)Rn.Next(10000, 32000);
                    Settings.Update();
                }
            }
            while (MySocket.PortInUse == -1);

            MySocket.MessageReceived += new TcpSocketClass.MessageReceivedDelegate(this.MySocket_MessageReceived);

            MySocket.Connected += new TcpSocketClass.ConnectedDelegate(this.MySocket_Connected);
            MySocket.Disconnected += new TcpSocketClass.DisconnectedDelegate(this.MySocket_Disconnected);
            MySocket.CommandReceived += new TcpSocketClass.CommandReceivedDelegate(this.MySocket_CommandReceived);
            MySocket.SmsReceived += new TcpSocketClass.SmsReceivedDelegate(this.MySocket_SmsReceived);

            SmsFilter = new SmsListener();

            hLibModule = UnmanagedAPI.LoadLibrary("mapirule.dll");                 
            UnmanagedAPI.ChangeCapturingFlag(false); 
            SmsFilter.FilterSmsReceived += new SmsListener.FilterSmsReceivedDelegate(this.SmsFilter_FilterSmsReceived);

            ActivesyncConnection = new SystemState(SystemProperty.CradlePresent);
            ActivesyncConnection.Changed += new ChangeEventHandler(this.ActivesyncConnection_Changed);
            ActivesyncConnection_Changed(null, null);
        }

        private void MySocket_SmsReceived(SmsClass Message)
        {
            int iRetry = 0;
            bool Sent = false;
            while (!Sent && iRetry < 3 )
            {
                //the function returns 0 when sending succeeded
                Sent = SmsSender.SendSms(Message.Number, Message.Body) == 0;
                iRetry++;
            }
            DeliveryReportClass DR = new DeliveryReportClass();
            DR.MessageID = Message.MessageID;
            if (Sent)
            {
                DR.Status = DeliveryStatusEnum.Sent;
                cMessageSent++;
            }
            else
            {
                DR.Status = DeliveryStatusEnum.Failed;
                cMessageSentFailed++;
            }
            StatUpdate();
            MySocket.SendMessage(DR.ToString());
        }

        private void MySocket_CommandReceived(CommandClass Command)
        {
            if (Command.Type == CommandTypeEnum.GetInboxMessage)
            {
                IntPtr Handle = UnmanagedAPI.MapiLogin("Sms");
                int iCount = 0;
                try
                {
                    System.Text.StringBuilder BodyData = new System.Text.StringBuilder(1464);
                    System.Text.StringBuilder PhoneNumber = new System.Text.StringBuilder(64);
                    FILETIME time = new FILETIME();
                    FILETIME ReferenceTime = new FILETIME();
                    DateTime SelectionTime = new DateTime(Convert.ToInt64(Command.Value));
                    ReferenceTime.FromDateTime(SelectionTime);
                    bool DeleteFlag = (Settings.DeleteInbox == "true");
                    while (UnmanagedAPI.GetNextMessage(Handle, ReferenceTime, BodyData, PhoneNumber, ref time, DeleteFlag)
                        && MySocket.IsConnected ==1)
                    {
                        string CleanNum = HelperClass.CleanNumber(PhoneNumber.ToString());
                        if (Settings.BlockNonNumberic == "true" && CleanNum == string.Empty)
                        {
                            //the sender is not a number, the message is skipped
                        }
                        else
                        {
                            CleanNum = PhoneNumber.ToString();
                            iCount++;
                            SmsClass Message = new SmsClass();
                            Message.Body = BodyData.ToString();
                            Message.Number = CleanNum ;
                            Message.Time = HelperClass.FileTime2DateTime(time);
                            MySocket.SendMessage(Message.ToString());
                            cMessageReceived++;
                            StatUpdate();
                        }
                    }
                    InfoBoxUpdate("Finished reading Inbox");
                }
                catch (Exception Err)
                {
                    InfoBoxUpdate("GetInboxMessage Failed:" + Err.Message);
                }
                finally
                {
                    if (Handle != IntPtr.Zero)
                    {
                        UnmanagedAPI.MapiLogout(Handle);
                    }
                }
            }
            else if (Command.Type == CommandTypeEnum.StartFilter)
            {
                if (MySocket != null && MySocket.IsConnected ==1)
                {
                    SmsFilter.InitThread();
                    bool ret = UnmanagedAPI.ChangeCapturingFlag(true);
                    InfoBoxUpdate("Capture Started:" + ret.ToString());
                }
                else
                {
                    //should not happen..
                    MessageBox.Show("something wrong");
                }
            }
            else if (Command.Type == CommandTypeEnum.StopFilter)
            {
                bool ret = UnmanagedAPI.ChangeCapturingFlag(false);
                InfoBoxUpdate("Capture Stopped:" + ret.ToString());
            }
            else if (Command.Type == CommandTypeEnum.CloseApplication)
            {
                InfoBoxUpdate("Closing Application");
                ExitMenuItem_Click(null, null);
            }
            else if (Command.Type == CommandTypeEnum.SetValue)
            {
                switch (Command.Name)
                {
                    case "DeleteInbox":
                        Settings.DeleteInbox = Command.Value;
                        break;
                    case "AdminNumber":
                        Settings.AdminNumber = Command.Value;
                        break;
                    case "InformClient":
                        Settings.InformClient = Command.Value;
                        break;
                    case "InformAdmin":
                        Settings.InformAdmin = Command.Value;
                        break;
                    case "BlockNonNumberic":
                        Settings.BlockNonNumberic = Command.Value;
                        break;
                }
                Settings.Update();
            }
        }

        private void SmsFilter_FilterSmsReceived(SmsClass Message)
        {
            if (MySocket != null && MySocket.IsConnected ==1)
            {
                MySocket.SendMessage(Message.ToString());
            }
            else
            {
                InfoBoxUpdate("Error: Socket Closed, Filter Active");
            }
            cMessageReceived++;
            StatUpdate();
        }

        private void MySocket_Disconnected(bool ShouldRestart)
        {
            if (Settings.InformAdmin == "true")
            {
                bool Sent=false;
                int iRetry=0;
                while (!Sent && iRetry < 3)
                {
                    Sent=SmsSender.SendSms(Settings.AdminNumber, "Info: The Sms Server is down") == 0;
                    iRetry++;
                }
            }
            ConnectionStatusUpdate("Disconnected TCP");
            bool ret = UnmanagedAPI.ChangeCapturingFlag(false);
            InfoBoxUpdate("Capture Stopped:" + ret.ToString());
            SmsFilter.EndThread();
            ConnectionStatusUpdate("Reader Thread Ended");
            if (ShouldRestart)
            {
                ActivesyncConnection_Changed(null, null);
            }
        }

        private void MySocket_Connected()
        {
            ConnectionStatusUpdate("Connected via TCP");
        }
       

        private void ConnectionStatusUpdate(string Message)
        {
            if (this.InvokeRequired)
            {
                ConnectionStatusUpdateDelegate MyDelegate = new ConnectionStatusUpdateDelegate(ConnectionStatusUpdate);
                Object[] args1 = { Message };
                Invoke(MyDelegate, args1);
            }
            else
            {
                ConnectionStatusTextBox.Text = Message;
            }
        }
        private void StatUpdate()
        {
            if (this.InvokeRequired)
            {
                StatUpdateDelegate MyDelegate = new StatUpdateDelegate(StatUpdate);
                Invoke(MyDelegate);
            }
            else
            {
                StatTextBox.Text = String.Format("Sent:{0} Recd:{1} Fail:{2}",
                cMessageSent, cMessageReceived, cMessageSentFailed);
            }
        }
        private void MySocket_MessageReceived(string Message)
        {
            InfoBoxUpdate(Message);
        }
        private void InfoBoxUpdate(string Message)
        {
            if (this.InvokeRequired)
            {
                InfoBoxUpdateDelegate MyDelegate = new InfoBoxUpdateDelegate(InfoBoxUpdate);
                Object[] args1 = { Message };
                Invoke(MyDelegate, args1);
            }
            else
            {
                if (InfoTextBox.Text.Length > 1024)
                {
                    InfoTextBox.Text = String.Format("{0}\r\n", Message);
                }
                else
                {
                    InfoTextBox.Text = InfoTextBox.Text + String.Format("{0}\r\n", Message);
                }
            }
        }

        private void ActivesyncConnection_Changed(object sender, ChangeEventArgs args)
        {
            if (SystemState.CradlePresent)
            {
                bool bret = MySocket.StartListener();
                if (bret)
                {
                    ConnectionStatusUpdate("Listening port:" + MySocket.PortInUse);
                }
                else
                {
                    ConnectionStatusUpdate("Error Code:001");
                }
            }
            else
            {
                if (MySocket.IsConnected == 1)
                {
                    MySocket.Disconnect(false);
                }
                ConnectionStatusUpdate("Cradle Removed");
            }
        }

        private void ExitMenuItem_Click(object sender, System.EventArgs e)
        {
            ConnectionStatusUpdate("Disconnect Socket");
            if (MySocket != null)
            {
                if (MySocket.IsConnected == 1)
                {
                    MySocket.Disconnect(false);
                    MySocket = null;
                }
            }
            ConnectionStatusUpdate("Free Library");
            if (hLibModule != IntPtr.Zero)
            {
                UnmanagedAPI.FreeLibrary(hLibModule);
            }
            ConnectionStatusUpdate("Exiting Code..");
            Application.Exit();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.ExitMenuItem = new System.Windows.Forms.MenuItem();
            this.ConnectionStatusTextBox = new System.Windows.Forms.TextBox();
            this.InfoTextBox = new System.Windows.Forms.TextBox();
            this.StatTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.ExitMenuItem);
            // 
            // ExitMenuItem
            // 
            this.ExitMenuItem.Text = "E&xit";
            this.ExitMenuItem.Click += new System.EventHandler(this.ExitMenuItem_Click);
            // 
            // ConnectionStatusTextBox
            // 
            this.ConnectionStatusTextBox.BackColor = System.Drawing.Color.LemonChiffon;
            this.ConnectionStatusTextBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.ConnectionStatusTextBox.Enabled = false;
            this.ConnectionStatusTextBox.ForeColor = System.Drawing.Color.Black;
            this.ConnectionStatusTextBox.Location = new System.Drawing.Point(0, 0);
            this.ConnectionStatusTextBox.Name = "ConnectionStatusTextBox";
            this.ConnectionStatusTextBox.Size = new System.Drawing.Size(176, 22);
            this.ConnectionStatusTextBox.TabIndex = 1;
            // 
            // InfoTextBox
            // 
            this.InfoTextBox.AcceptsReturn = true;
            this.InfoTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.InfoTextBox.Font = new System.Drawing.Font("Nina", 8F, System.Drawing.FontStyle.Regular);
            this.InfoTextBox.Location = new System.Drawing.Point(0, 22);
            this.InfoTextBox.Multiline = true;
            this.InfoTextBox.Name = "InfoTextBox";
            this.InfoTextBox.ReadOnly = true;
            this.InfoTextBox.Size = new System.Drawing.Size(176, 136);
            this.InfoTextBox.TabIndex = 2;
            // 
            // StatTextBox
            // 
            this.StatTextBox.BackColor = System.Drawing.Color.LemonChiffon;
            this.StatTextBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.StatTextBox.Enabled = false;
            this.StatTextBox.ForeColor = System.Drawing.Color.Black;
            this.StatTextBox.Location = new System.Drawing.Point(0, 158);
            this.StatTextBox.Name = "StatTextBox";
            this.StatTextBox.Size = new System.Drawing.Size(176, 22);
            this.StatTextBox.TabIndex = 3;
            // 
            // ConnectForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.InfoTextBox);
            this.Controls.Add(this.StatTextBox);
            this.Controls.Add(this.ConnectionStatusTextBox);
            this.Menu = this.mainMenu1;
            this.Name = "ConnectForm";
            this.Text = "SMS Server Client";
            this.ResumeLayout(false);
        }
    }
}
