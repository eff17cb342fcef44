/*
 * Declares a P/Invoke binding to the Win32 GetCurrentHwProfile call in advapi32, which takes a
 * pointer to a caller-allocated buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace ixsaLia.SigCapture
{
    internal class HardwareProfileNative
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool GetCurrentHwProfile(IntPtr lpHwProfileInfo);

    }
}
