using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SmsServerClient
{
    class TcpSocketClass
    {
        #region "Mandatory variables "
        private Socket m_mainSocket;
        private Socket WorkerSocket;

        //The call back function
        public AsyncCallback pfnWorkerCallBack;
        #endregion
        public int IsConnected;
        public int PortInUse;
        //Delegate for custom socket events
        public delegate void MessageReceivedDelegate(string Message);

        public delegate void SmsReceivedDelegate(SmsClass Message);

        public delegate void CommandReceivedDelegate(CommandClass Command);

        public delegate void DeliveryReportReceivedDelegate(DeliveryReportClass Report);

        public delegate void ConnectedDelegate();

        public delegate void DisconnectedDelegate(bool ShouldRestart);


        //Events using delegate to write the receive event
        public event MessageReceivedDelegate MessageReceived;

        public event SmsReceivedDelegate SmsReceived;

        public event CommandReceivedDelegate CommandReceived;

        public event DeliveryReportReceivedDelegate DeliveryReportReceived;

        public event ConnectedDelegate Connected;

        public event DisconnectedDelegate Disconnected;


        byte[] Data;
        int Offset = 0;
        //This is a constructor  
        public TcpSocketClass(short port)
        {
            try
            {
                m_mainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                //Create an endpoint
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, port);
                //Bind the socket to the endpoint
                m_mainSocket.Bind(endPoint);
                //Start to listen...
                m_mainSocket.Listen(1);
                WorkerSocket = null;
                Data = new byte[(int)Constants.MaxMessageLength];
                Interlocked.Exchange(ref IsConnected, 0);
                Interlocked.Exchange(ref Offset, 0);
                PortInUse = port;
            }
            catch (Exception ex)
            {
                ConnectForm.WriteLogDB("Ex code 107:" + ex.Message);
                if (m_mainSocket != null) m_mainSocket.Close();
                m_mainSocket = null;
                PortInUse = -1;
            }

        }

        //this function lets the socket library start to listen to connections from clients
        internal bool StartListener()
        {
            bool ReturnValue = false;
            try
            {
                if (m_mainSocket == null)
                {
                    throw new Exception("Listener Socket null....");
                }
                if (WorkerSocket != null)
                {
                    throw new Exception("Worker socket not null..");
                }
                m_mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
                ReturnValue = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Please report this error to support@smsgateway.example:" + ex.Message);
                SmsServerClient.ConnectForm.WriteLogDB("Ex code 106:" + ex.Message);
                ReturnValue = false;
            }
            return ReturnValue;
        }



        public void OnClientConnect(IAsyncResult asyn)
        {
            try
            {
                WorkerSocket = m_mainSocket.EndAccept(asyn);
                Interlocked.Exchange(ref Offset, 0);
                Interlocked.Exchange(ref IsConnected, 1);
                WaitForData(WorkerSocket);
                if (Connected != null)
                {
                    Connected();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Please report this error to support@smsgateway.example:" + ex.Message);
                ConnectForm.WriteLogDB("Ex code 109:" + ex.Message);
                Interlocked.Exchange(ref IsConnected, 0);
            }

        }

        public void WaitForData(System.Net.Sockets.Socket soc)
        {


            if (soc != null)
            {
                if (soc.Connected == true)
                {
                    try
                    {
                        if (pfnWorkerCallBack == null)
                        {
                            pfnWorkerCallBack = new AsyncCallback(this.OnDataReceived);
                        }

                        // A full buffer with no packet delimiter cannot hold a packet: drop it and read on.
                        if (Offset == Data.Length) Interlocked.Exchange(ref Offset, 0);
                        soc.BeginReceive(Data, Offset, Data.Length - Offset, SocketFlags.None, pfnWorkerCallBack, null);
                    }
                    catch (Exception ex)
                    {
                        SmsServerClient.ConnectForm.WriteLogDB("Ex code 103:" + ex.Message);
                        Disconnect(true);
                    }
                }
            }
        }



        public void OnDataReceived(IAsyncResult asyn)
        {

            if (WorkerSocket != null && WorkerSocket.Connected)
            {
                try
                {
                    int iRx = WorkerSocket.EndReceive(asyn);
                    if (iRx == 0) { Disconnect(true); return; }

                     byte Delimiter = Convert.ToByte(Delim.Packet);
                     char Seperator = Convert.ToChar(Delim.Field);
                     for (int i = 0; i < iRx; i++)
                     {
                         if (Data[Offset] == Delimiter)
                         {
                             char[] Chars = new char[Offset ];
                             System.Text.Decoder d = System.Text.Encoding.UTF8.GetDecoder();
                             d.GetChars(Data, 0, Offset, Chars, 0);
                             System.String szData = new System.String(Chars);
                             string[] Fields = szData.Split(Seperator);
                             int PacketLength = 0;
                             try
                             {
                                 PacketLength = int.Parse(Fields[Fields.Length - 1]);
                                 if (PacketLength == (szData.Length - Fields[Fields.Length - 1].Length))
                                 {
                                     MessageTypeEnum enType;
                                     try
                                     {
                                         if (Fields.Length > 2)
                                         {
                                             enType = (MessageTypeEnum)int.Parse(Fields[0]);
                                         }
                                         else
                                         {
                                             enType = MessageTypeEnum.UnKnown;
                                         }
                                     }
                                     catch (Exception Err)
                                     {
                                         ConnectForm.WriteLogDB("Ex code 110:" + Err.Message);
                                         enType = MessageTypeEnum.UnKnown;
                                     }
                                     if (enType == MessageTypeEnum.SMS)
                                     {
                                         if (SmsReceived != null)
                                         {
                                             SmsReceived(new SmsClass(Fields));
                                         }
                                     }
                                     else if (enType == MessageTypeEnum.Command)
                                     {
                                         if (CommandReceived != null)
                                         {
                                             CommandReceived(new CommandClass(Fields));
                                         }
                                     }
                                     else if (enType == MessageTypeEnum.DeliveryReport)
                                     {
                                         if (DeliveryReportReceived != null)
                                         {
                                             DeliveryReportReceived(new DeliveryReportClass(Fields));
                                         }
                                     }
                                     else
                                     {
                                         if (MessageReceived != null)
                                         {
                                             MessageReceived(szData);
                                         }
                                     }
                                 }
                             }
                             catch (Exception ex)
                             {
                                 ConnectForm.WriteLogDB("Ex code 102:" + ex.Message);
                             }
                             for (int j = 1; j < (iRx - i); j++)
                             {
                                 Data[j-1] = Data[Offset + j];
                             }
                             Interlocked.Exchange(ref Offset, 0);
                         }
                         else
                         {
                             Interlocked.Increment(ref Offset);
                         }
                     }
                    // Continue the waiting for data on the Socket
                    WaitForData(WorkerSocket);
                }
                catch (Exception ex)
                {
                    SmsServerClient.ConnectForm.WriteLogDB("Ex code 101:" + ex.Message);
                    Disconnect(true);
                }
            }
        }

        public void SendMessage(string Msg)
        {
            if (WorkerSocket != null && WorkerSocket.Connected)
            {
                try
                {
                    NetworkStream socketStream = new NetworkStream(WorkerSocket);
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(socketStream);
                    Msg = Msg + Convert.ToChar(Delim.Field) + (Msg.Length+1).ToString() + Convert.ToChar(Delim.Packet);
                    writer.Write(Msg);
                    writer.Flush();
                }
                catch (Exception ex)
                {
                    SmsServerClient.ConnectForm.WriteLogDB("Ex code 104:" + ex.Message);
                    Disconnect(true);
                }
            }
        }
        public bool SendData(byte[] data, int size)
        {
            try
            {
                if (IsConnected == 1 && WorkerSocket != null && WorkerSocket.Connected)
                {
                    WorkerSocket.Send(data, size, SocketFlags.None);
                }
            }
            catch (Exception ex)
            {
                SmsServerClient.ConnectForm.WriteLogDB("Ex code 105:" + ex.Message);
                Disconnect(true);

            }
            if (IsConnected != 1)
            {
                return false;
            }
            return true;
        }
        internal void Disconnect(bool ShouldRestart)
        {
            if(WorkerSocket!=null)
            {
                WorkerSocket.Close();
                WorkerSocket = null;
                pfnWorkerCallBack = null;
            }
             Interlocked.Exchange(ref IsConnected, 0);
            if (Disconnected != null)
            {
                Disconnected(ShouldRestart);
            }
        }
    }
}
