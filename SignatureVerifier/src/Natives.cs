/*
 * Declares the two user32 calls the mIRC client needs: FindWindowW, which finds a top-level window
 * by class name, and SendMessageW, which delivers a message synchronously and returns the window's
 * result.
 */
using System;
using System.Runtime.InteropServices;

namespace SignatureVerifier
{
    class Natives
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern ulong SendMessage(IntPtr hwnd, uint msg, uint wParam, uint lParam);


        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "FindWindowW")]
        public static extern IntPtr FindWindow(
            [MarshalAs(UnmanagedType.LPWStr)]
            string lpClassName = null,
            [MarshalAs(UnmanagedType.LPWStr)]
            string lpWindowName = null
        );
    }
}
