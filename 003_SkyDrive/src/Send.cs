/*
 * Finds the receiving window by its title alone, copies the text to unmanaged memory, sends it
 * synchronously and frees the copy.
 */
using System;
using System.Runtime.InteropServices;

namespace SkyDrive
{
    /// <summary>
    /// Sends a reply to the host's window by WM_COPYDATA: the callback code as dwData and the text as
    /// UTF-16.
    /// </summary>
    class Send
    {
        const int WM_COPYDATA = 0x004A;
        const string HOST_WINDOW = "SkyDrive";

        struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        public void SendCopyData(int code, string text)
        {
            // cbData counts bytes, two per UTF-16 char, without the terminating null that
            // StringToHGlobalUni adds: "abc" gives 6.
            COPYDATASTRUCT data = new COPYDATASTRUCT { dwData = (IntPtr)code, cbData = text.Length * 2, lpData = Marshal.StringToHGlobalUni(text) };
            SendMessage(FindWindow(null, HOST_WINDOW), WM_COPYDATA, IntPtr.Zero, ref data);
            // Freeing here is possible because SendMessage returns only after the receiver has
            // handled the message.
            Marshal.FreeHGlobal(data.lpData);
        }
    }
}
