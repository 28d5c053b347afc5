/*
 * Declares native entry points in readmsg.dll, mapirule.dll and coredll.dll, grouped by library,
 * with no managed logic of its own. MapiLogin returns an IntPtr of the kind that GetNextMessage
 * and MapiLogout take as their first argument.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace SmsServerClient
{
    public class UnmanagedAPI
    {

        #region ReadMsg.dll interops

        [DllImport("readmsg.dll")]
        public static extern IntPtr MapiLogin(String MsgStore);

        [DllImport("readmsg.dll")]
        public static extern Boolean MapiLogout(IntPtr pMapi);

        /// <summary>
        /// The StringBuilder arguments are marshaled as buffers the native side writes into, so
        /// their capacity must be set before the call; the first FILETIME goes in by value and the
        /// message date comes back by ref.
        /// </summary>
        [DllImport("readmsg.dll")]
        public static extern Boolean GetNextMessage(IntPtr pMapi, FILETIME lFileTime, StringBuilder mBody, StringBuilder mNumber, ref FILETIME mDateTime, Boolean mDelete);

        #endregion

        #region MapiRule.dll interops

        /// <summary>
        /// Message text, number, date and count all come back through the buffer and ref arguments.
        /// </summary>
        [DllImport("mapirule.dll")]
        public static extern Boolean SmsMessageAvailable(StringBuilder message, StringBuilder phoneNumber, ref FILETIME mDateTime, ref int Count);
 
        [DllImport("mapirule.dll")]
        public static extern Boolean CaptureSmsMessages();

        [DllImport("mapirule.dll")]
        public static extern void TerminateSmsMessagePassing();

        [DllImport("mapirule.dll")]
        public static extern Boolean ChangeCapturingFlag(Boolean value);

        [DllImport("mapirule.dll")]
        public static extern Int32 DllRegisterServer();

        [DllImport("mapirule.dll")]
        public static extern void DllUnregisterServer();

        #endregion

        #region common interops

        [DllImport("coredll.dll")]
        public static extern IntPtr LoadLibrary(String libName);

        [DllImport("coredll.dll")]
        public static extern Int32 FreeLibrary(IntPtr hLibModule);

        [DllImport("coredll.dll")]
        public static extern Int32 GetLastError();

        #endregion

    }
}
