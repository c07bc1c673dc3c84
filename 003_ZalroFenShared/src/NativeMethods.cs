/*
 * Declares sequential-layout structs matching the Win32 security attributes and descriptor
 * layouts, so they can be marshaled to native calls.
 */
using System;
using System.Runtime.InteropServices;


namespace ZalroFen.Shared
{
    #region struct define

    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        public Int32 nLength;
        public IntPtr lpSecurityDescriptor;
        /// <summary>
        /// Marshals as a four-byte Win32 BOOL rather than one byte.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public Boolean bInheritHandle;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_DESCRIPTOR
    {
        Byte Revision;
        Byte Sbz1;
        UInt16 Control;
        IntPtr Owner;
        IntPtr Group;
        IntPtr Sacl;
        IntPtr Dacl;
    }


    #endregion  // struct define
}
