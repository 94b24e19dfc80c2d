/*
 * Imports user32 functions for registering a named window message and posting it; HWND_BROADCAST
 * (0xffff) addresses all top-level windows.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalleRix.Common
{
    public static class WinApi
    {
        public static readonly IntPtr HWND_BROADCAST = (IntPtr)0xffff;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
    }
}
