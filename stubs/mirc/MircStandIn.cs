// Stand-in for the running mIRC client: a window of class "mIRC", registered through the user32
// stand-in (libuser32.so) in this process, that answers the shared memory block "mIRC" as the
// client does: message 1225 evaluates the text there, 1224 runs it as a command.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;

namespace Stubs.Mirc
{
    public class MircStandIn : IDisposable
    {
        private delegate ulong WindowProcedure(IntPtr hwnd, uint msg, uint wParam, uint lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr RegisterWindow(string className, WindowProcedure procedure);

        [DllImport("user32.dll")]
        private static extern void UnregisterWindow(IntPtr hwnd);

        private readonly WindowProcedure procedure;
        private readonly IntPtr window;
        private readonly string mircDirectory;
        private readonly string[] loadedScripts;
        private string titleBar;

        /// <param name="loadedScripts">Paths relative to mircDirectory.</param>
        public MircStandIn(string mircDirectory, string titleBar, params string[] loadedScripts)
        {
            this.mircDirectory = mircDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            this.titleBar = titleBar;
            this.loadedScripts = loadedScripts;
            // The delegate is kept in a field, so it lives as long as the native side may call it.
            procedure = OnMessage;
            window = RegisterWindow("mIRC", procedure);
        }

        public void Dispose()
        {
            UnregisterWindow(window);
        }

        private ulong OnMessage(IntPtr hwnd, uint msg, uint wParam, uint lParam)
        {
            using (var memoryMappedFile = MemoryMappedFile.CreateOrOpen("mIRC", 32767))
            using (var view = memoryMappedFile.CreateViewAccessor()) {
                var text = new List<byte>();
                for (long i = 0; i < view.Capacity && view.ReadByte(i) != 0; i++) {
                    text.Add(view.ReadByte(i));
                }
                string textAsString = Encoding.UTF8.GetString(text.ToArray());
                if (msg == 1225) {
                    int position = 0;
                    byte[] result = Encoding.UTF8.GetBytes(Evaluate(textAsString, ref position, false));
                    view.WriteArray(0, result, 0, result.Length);
                    view.Write(result.Length, (byte)0);
                    return 1;
                }
                if (msg == 1224 && textAsString.StartsWith("/titlebar ")) {
                    titleBar = textAsString.Substring("/titlebar ".Length);
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Evaluates text from position to its end or, inside an identifier's arguments, to the
        /// comma or bracket that ends the argument; position is left on that character.
        /// </summary>
        private string Evaluate(string text, ref int position, bool inArguments)
        {
            var result = new StringBuilder();
            while (position < text.Length && !(inArguments && (text[position] == ',' || text[position] == ')'))) {
                if (text[position] != '$') {
                    result.Append(text[position++]);
                    continue;
                }
                int nameStart = ++position;
                while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '+')) {
                    position++;
                }
                string name = text.Substring(nameStart, position - nameStart);
                var arguments = new List<string>();
                if (position < text.Length && text[position] == '(') {
                    do {
                        position++;
                        arguments.Add(Evaluate(text, ref position, true));
                    } while (position < text.Length && text[position] == ',');
                    position++;
                }
                result.Append(Identifier(name, arguments));
            }
            return result.ToString();
        }

        private string Identifier(string name, List<string> arguments)
        {
            switch (name) {
                case "titlebar":
                    return titleBar;
                case "mircdir":
                    return mircDirectory;
                case "script":
                    int index = int.Parse(arguments[0]);
                    if (index == 0) {
                        return loadedScripts.Length.ToString();
                    }
                    return index <= loadedScripts.Length ? Path.Combine(mircDirectory, loadedScripts[index - 1]) : "";
                case "+":
                    return string.Concat(arguments);
                case "replace":
                    return arguments[0].Replace(arguments[1], arguments[2]);
                default:
                    return "";
            }
        }
    }
}
