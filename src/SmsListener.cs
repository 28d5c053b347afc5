using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.WindowsMobile.Status;
using System.Threading;



namespace SmsServerClient
{
    public class SmsListener : IDisposable
    {
        //used to avoid calling dispose twice..
        int disposed;
        public int bDone;
        Thread workerThread;
        public delegate void FilterSmsReceivedDelegate(SmsClass Message);
        public event FilterSmsReceivedDelegate FilterSmsReceived;
        public SmsListener()
        {
        }
        public void InitThread()
        {
            UnmanagedAPI.CaptureSmsMessages();
            Interlocked.Exchange(ref bDone, 0);
            if (workerThread == null)
            {
                workerThread = new Thread(new ThreadStart(this.CheckForData));
                workerThread.Start();
            }
        }
        public void EndThread()
        {
            Interlocked.Exchange(ref bDone, 1);
            Thread.Sleep(100);
            UnmanagedAPI.TerminateSmsMessagePassing();
            if (workerThread !=null)
            {
                workerThread=null;
            }
        }
        private void CheckForData()
        {
            System.Text.StringBuilder BodyData=new System.Text.StringBuilder(1464);
            System.Text.StringBuilder PhoneNumber=new System.Text.StringBuilder(64);
            FILETIME time=new FILETIME();
            int MessageAttributes=0;
            while (bDone == 0)
            {

                try
                {
                    bool bRet = UnmanagedAPI.SmsMessageAvailable(BodyData, PhoneNumber, ref time, ref MessageAttributes);
                    if (bRet)
                    {
                        SmsClass Message = new SmsClass();
                        Message.Body = BodyData.ToString();
                        Message.Number = PhoneNumber.ToString();
                        Message.Time = HelperClass.FileTime2DateTime(time);
                        if (FilterSmsReceived != null)
                        {
                            FilterSmsReceived(Message);
                        }
                    }
                    Thread.Sleep(50);
                }
                catch 
                {

                }
            }
        }
        private void Dispose(bool disposing)
        {
            if (disposed == 0)
            {
                Interlocked.Exchange(ref bDone, 1);
                Thread.Sleep(50);
                UnmanagedAPI.TerminateSmsMessagePassing();
                Thread.Sleep(50);
                if (workerThread != null)
                {
                    workerThread.Abort();
                }
                workerThread = null;
            }
            Interlocked.Exchange(ref disposed, 1);
        }

        ~SmsListener()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            //Suppress Finalization..
            GC.SuppressFinalize(this);
        }
    }
}
