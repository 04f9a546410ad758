/*
 * Passes text to a running mIRC main window through a named shared memory block and window
 * messages. Each call finds the window by class name, creates or opens the shared mapping, writes
 * the text from offset zero, then sends a message so the window acts on it. For evaluation, the
 * reply is read back from the same mapping. Nothing is kept between calls, and both methods return
 * false when no window is found or SendMessage returns zero.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace SignatureVerifier
{
    class MircSendMessageClient
    {
        private static readonly uint WM_MCOMMAND = 1224;  // 0x04C8
        private static readonly uint WM_MEVALUATE = 1225;  // 0x04C9
        /// <summary>
        /// Used both as the mapping size and as the size of the reply buffer, so a reply is read
        /// for at most 32767 bytes.
        /// </summary>
        private static readonly int MemoryMappedFileCapacity = 32767;
        private static readonly string MemoryMappedFileName = "mIRC";
        private static readonly string MainWindowClassName = "mIRC";
        /// <summary>
        /// Sent as lParam with WM_MCOMMAND; EvaluateExpression passes a literal 0 there instead.
        /// </summary>
        private static readonly uint CIndexParameterValue = 0;


        public static bool ExecCommand(string command)
        {
            IntPtr mircWindowHandle = Natives.FindWindow(MainWindowClassName);
            if (mircWindowHandle == IntPtr.Zero) {
                return false;
            }

            // SendMessage waits until the window has handled the message, so the mapping is still
            // open while the window reads it and is disposed only afterwards.
            using (var memoryMappedFile = MemoryMappedFile.CreateOrOpen(MemoryMappedFileName, MemoryMappedFileCapacity)) {
                using (var memoryMappedViewStream = memoryMappedFile.CreateViewStream()) {
                    byte[] commandAsUtf8Bytes = Encoding.UTF8.GetBytes(command);
                    // A terminating zero ends the command, so no leftover bytes from an earlier
                    // longer text follow it.
                    for (int i = 0; i < commandAsUtf8Bytes.Length; i++) {
                        memoryMappedViewStream.WriteByte(commandAsUtf8Bytes[i]);
                    }
                    memoryMappedViewStream.WriteByte(0);
                    if (Natives.SendMessage(mircWindowHandle, WM_MCOMMAND, 0x1, CIndexParameterValue) == 0) {
                        return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// result is allocated at full capacity and resultLength is set to 0 before any check, so
        /// both hold defined values even when false is returned.
        /// </summary>
        public static bool EvaluateExpression(string expression, out byte[] result, out int resultLength)
        {
            IntPtr mircWindowHandle = Natives.FindWindow(MainWindowClassName);
            resultLength = 0;
            result = new byte[MemoryMappedFileCapacity];
            if (mircWindowHandle == IntPtr.Zero) {
                return false;
            }

            using (var memoryMappedFile = MemoryMappedFile.CreateOrOpen(MemoryMappedFileName, MemoryMappedFileCapacity)) {
                using (var memoryMappedViewAccessor = memoryMappedFile.CreateViewAccessor()) {
                    for (int i = 0; i < expression.Length; i++) {
                        memoryMappedViewAccessor.Write(i, expression[i]);
                    }
                    if (Natives.SendMessage(mircWindowHandle, WM_MEVALUATE, 0, 0) == 0) {
                        return false;
                    }
                    resultLength = 0;
                    // Copies the reply up to its first zero byte; for example, a reply of '3'
                    // followed by 0 gives resultLength 1.
                    for (int i = 0; i < result.Length; i++) {
                        byte c = memoryMappedViewAccessor.ReadByte(i);
                        if (c == 0) {
                            break;
                        }
                        result[i] = c;
                        resultLength += 1;
                    }
                }
            }

            return true;
        }
    }
}
