using System;
using System.Windows.Forms;


namespace SmsServerClient
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread()]
        static void Main()
        {
            string version=Environment.OSVersion.Version.Major.ToString()+ "."+Environment.OSVersion.Version.Minor.ToString();
            Application.Run(new ConnectForm());
        }
    }
}
