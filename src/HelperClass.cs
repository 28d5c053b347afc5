/*
 * Converts between DateTime and FILETIME values, fills a SYSTEMTIME-layout struct from a DateTime,
 * and reduces phone number text to its plus signs and digits.
 */
using System;
using System.Runtime.InteropServices;

namespace SmsServerClient
{

    // http://msdn.microsoft.com/en-us/library/ms724950.aspx
    [StructLayout(LayoutKind.Sequential)]
    public struct SystemTime
    {
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
        /// <summary>
        /// Copies each DateTime part into the matching field; DayOfWeek casts to 0 for Sunday
        /// through 6 for Saturday.
        /// </summary>
        public void FromDateTime(System.DateTime time)
        {
            wYear = (ushort)time.Year;
            wMonth = (ushort)time.Month;
            wDayOfWeek = (ushort)time.DayOfWeek;
            wDay = (ushort)time.Day;
            wHour = (ushort)time.Hour;
            wMinute = (ushort)time.Minute;
            wSecond = (ushort)time.Second;
            wMilliseconds = (ushort)time.Millisecond;
        }
    }

    class HelperClass
    {

        public static DateTime FileTime2DateTime(FILETIME ft)
        {
            // Joins the two 32-bit halves into one 64-bit tick count read as UTC; for example,
            // high 1 and low 0 gives 4294967296.
            long fileUint64 = (((long)ft.dwHighDateTime) << 32) + ft.dwLowDateTime;
            return DateTime.FromFileTimeUtc(fileUint64);
        }

        public static FILETIME DateTime2FileTime(DateTime dte)
        {
            FILETIME ft = new FILETIME();
            long ui64ftValue = dte.ToFileTimeUtc();
            // Splits the UTC tick count back into its low and high 32 bits, the reverse of
            // FileTime2DateTime.
            ft.dwLowDateTime = (uint)(ui64ftValue & 0xFFFFFFFF);
            ft.dwHighDateTime = (uint)(ui64ftValue >> 32);
            return ft;
        }

        public static string CleanNumber(string Mobile)
        {

            // Null becomes empty, then every character other than '+' and digits is dropped, so "
            // +1 (555) 12-3" gives "+1555123"; a '+' is kept wherever it appears.
            Mobile = (Mobile ?? String.Empty).Trim().ToLower();
            string strRet = "";
            if (Mobile == null || Mobile.Trim().Length == 0)
                return String.Empty;
            for (int i = 0; i < Mobile.Length; i++)
            {
                if (Mobile[i] == '+' || (Mobile[i] >= '0' && Mobile[i] <= '9'))
                    strRet += Mobile[i];
            }
            // A result of nothing or a lone '+' counts as no number.
            if (strRet == "" || strRet == "+")
            {
                return String.Empty;
            }
            return strRet;

        }

    }
}
