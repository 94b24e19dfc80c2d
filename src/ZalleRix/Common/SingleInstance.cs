/*
 * Keeps one running instance by owning a machine-wide mutex named ZalleRix. Start returns true
 * only when this process created it. ShowFirstInstance broadcasts a registered window message for
 * the first instance to react to. Stop releases the mutex and is valid only after Start returned
 * true, on the same thread.
 */
using System;
using System.Threading;
using static System.Net.Mime.MediaTypeNames;

namespace ZalleRix.Common
{
    public static class SingleInstance
    {
        private static Mutex mutex;
        public static readonly int WM_SHOWFIRSTINSTANCE = WinApi.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE");
        public static bool Start()
        {
            bool ret;
            string mutexName = "ZalleRix";
            mutex = new Mutex(true, mutexName, out ret);
            return ret;
        }

        public static void ShowFirstInstance()
        {
            WinApi.PostMessage(WinApi.HWND_BROADCAST,
            WM_SHOWFIRSTINSTANCE,
            IntPtr.Zero,
            IntPtr.Zero);
        }

        public static void Stop()
        {
            mutex.ReleaseMutex();
        }
    }
}
