using System;
using System.Runtime.InteropServices;

namespace SmsServerClient
{
    [StructLayout(LayoutKind.Sequential)]
    public struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
        public void FromDateTime(DateTime time)
        {
            long fTime = time.ToFileTimeUtc();
            dwLowDateTime = (uint)(fTime & 0xFFFFFFFF);
            dwHighDateTime = (uint)(fTime >> 32);

        }

    };
    
}
