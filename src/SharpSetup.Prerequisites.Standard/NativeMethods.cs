using System;
using System.Runtime.InteropServices;

namespace SharpSetup.Prerequisites.Standard
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpFileMappingAttributes, FileMapProtection flProtect,
            uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, FileMapAccess dwDesiredAccess,
            uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);
    }

    [Flags]
    internal enum FileMapProtection : uint
    {
        PageReadWrite = 0x04
    }

    [Flags]
    internal enum FileMapAccess : uint
    {
        FileMapWrite = 0x0002
    }

    /// <summary>
    /// The shared-memory section through which the .NET Framework installer, started with /pipe, reports
    /// its progress to the program that chains it, and through which that program can abort it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct IronSpigotMmio
    {
        [MarshalAs(UnmanagedType.U1)]
        public bool DownloadFinished;
        [MarshalAs(UnmanagedType.U1)]
        public bool InstallFinished;
        [MarshalAs(UnmanagedType.U1)]
        public bool DownloadAbort;
        [MarshalAs(UnmanagedType.U1)]
        public bool InstallAbort;
        public int hrDownloadFinished;
        public int hrInstallFinished;
        public int hrInternalError;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string currentItemStep;
        /// <summary>0 to 255.</summary>
        public byte downloadProgress;
        /// <summary>0 to 255.</summary>
        public byte installProgress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string eventName;

        /// <summary>Asks both the download and the installation to stop.</summary>
        public bool Abort
        {
            get { return DownloadAbort || InstallAbort; }
            set { DownloadAbort = InstallAbort = value; }
        }
    }
}
