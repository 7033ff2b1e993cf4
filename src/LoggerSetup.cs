/*
 * A static logger that appends timestamped text to a single file and can also echo it to the
 * console. Open must run first. It records the path and the console flag, moves a log larger than
 * 1 MiB into a numbered copy, and writes a header. Later file writes happen only if that header
 * append succeeds. Every Write overload clears and refills one shared StringBuilder before output.
 * Close writes a footer and then resets all state.
 */
using System;
using System.IO;
using System.Text;

namespace Setup
{
    public static class LoggerSetup
    {
        static string _file;
        static bool _console;
        static bool _open;
        /// <summary>
        /// Scratch buffer reused by every method, each of which sets Length to 0 before building
        /// its text.
        /// </summary>
        static StringBuilder _buffer = new StringBuilder(1024);

        public static bool Open(string logFilePath, bool consoleOutput = false)
        {
            _buffer.Length = 0;
            _buffer.AppendLine("START OF LOGGER");
            _buffer.AppendFormat("Current time: {0}{1}", DateTime.Now, Environment.NewLine);
            _buffer.AppendLine("====================");

            _file = logFilePath;
            _console = consoleOutput;

            if (_console)
            {
                // The console echo runs before the file is touched, so the header appears even
                // when the file cannot be opened.
                Console.Write(_buffer);
            }

            if (File.Exists(logFilePath))
            {
                // Any failure in the size check or rotation is swallowed, and Open still goes on
                // to the header append below.
                try
                {
                    long length = 0;

                    // The file is opened only to read its length, and the using block closes it
                    // before the copy and truncation.
                    using (FileStream log = File.Open(_file, FileMode.Open, FileAccess.Read))
                    {
                        length = log.Length;
                    }

                    // The limit is 1048576 bytes, which is 1 MiB. Files at or below it are simply
                    // appended to.
                    if (length > 1048576)
                    {
                        string name = Path.GetFileNameWithoutExtension(logFilePath);
                        string extn = Path.GetExtension(logFilePath);

                        int n = 0;
                        // Finds the highest existing number. For log.txt with log1.txt and
                        // log3.txt beside it, the pattern log*.txt matches all three, n ends at 3,
                        // and the copy becomes log4.txt.
                        foreach (var item in Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(_file)), name + "*" + extn))
                        {
                            // Walks back over digits before the last dot. For log3.txt, digits is
                            // "3". For log.txt, the walk stops at once, digits is empty, and
                            // TryParse leaves number at 0.
                            int start = item.LastIndexOf('.') - 1;
                            for (; Char.IsNumber(item[start]); start--) { }

                            string numberAndExtension = item.Substring(start + 1);
                            string digits = numberAndExtension.Remove(numberAndExtension.IndexOf('.'));

                            int number = 0;
                            Int32.TryParse(digits, out number);

                            if (n < number) n = number;
                        }

                        n++;
                        string numberedLogName = Path.GetDirectoryName(Path.GetFullPath(_file)) + "\\" + name + n.ToString() + extn;
                        // The overwrite flag is true, so an existing file with the new number is
                        // replaced.
                        File.Copy(_file, numberedLogName, true); // always replace that log!
                        // Emptying the current log means the header below starts a fresh file.
                        File.WriteAllText(_file, string.Empty); // empty!
                    }
                }
                catch { }
            }

            try
            {
                // This append creates the file if it is missing. Its success alone sets _open,
                // which every Write checks before touching the file.
                File.AppendAllText(_file, _buffer.ToString(), Encoding.UTF8);
                _open = true;
            }
            catch (Exception ex)
            {
                _open = false;
                if (_console) Console.WriteLine("LOGGER: Could not open file for writing: {0}", ex.Message);
            }

            return _open;
        }

        public static void Write(Exception ex)
        {
            // Logs the exception's full ToString text with a timestamp.
            Write(ex.ToString(), false);
        }

        public static void Write(string message, string[] args, bool noTimeStamp = false)
        {
            StringBuilder argsText = new StringBuilder("Called with arguments: [");
            foreach (string arg in args)
            {
                argsText.Append(arg);
                argsText.Append(", ");
            }

            if (args.Length != 0)
            {
                // Drops the trailing ", ". For args {"a","b"} the text becomes "Called with
                // arguments: [a, b".
                argsText.Length -= 2;
            }
            else
            {
                argsText.Append("NO PARAMS GIVEN");
            }

            Write(message + ": " + argsText.ToString(), noTimeStamp);
        }

        public static void Write(string text, bool noTimeStamp = false)
        {
            _buffer.Length = 0;

            if (noTimeStamp)
            {
                _buffer.AppendLine(text);
            }
            else
            {
                _buffer.AppendFormat("{0}: {1}{2}", DateTime.Now, text, Environment.NewLine);
            }

            // Console output does not depend on _open, so messages still print when the file could
            // not be opened.
            if (_console) Console.Write(_buffer);

            try
            {
                if (_open) File.AppendAllText(_file, _buffer.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                if (_console) Console.WriteLine("LOGGER: Could not open file for writing: {0}", ex.Message);
            }
        }

        public static void Write(string message, string description)
        {
            _buffer.Length = 0;

            // The message line carries the timestamp. The description follows as-is, then a
            // separator line.
            _buffer.AppendFormat("{0}: {1}{2}", DateTime.Now, message, Environment.NewLine);
            _buffer.AppendFormat("{0}{1}", description, Environment.NewLine);
            _buffer.AppendLine("====================");

            if (_console) Console.Write(_buffer);

            try
            {
                if (_open) File.AppendAllText(_file, _buffer.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                if (_console) Console.WriteLine("LOGGER: Could not open file for writing: {0}", ex.Message);
            }
        }

        public static void Write(string file, int line, string text, string exceptionMessage = null)
        {
            _buffer.Length = 0;
            // Produces the time, then the file and line in square brackets, then the text.
            _buffer.AppendFormat("{0}: [{1}, {2}]: {3}{4}", DateTime.Now, file, line, text, Environment.NewLine);

            if (exceptionMessage != null)
            {
                _buffer.AppendLine("=== EXCEPTION OCCURED ===");
                _buffer.AppendFormat("{0}{1}", exceptionMessage, Environment.NewLine);
                _buffer.AppendLine("====================");
            }

            if (_console) Console.Write(_buffer);

            try
            {
                if (_open) File.AppendAllText(_file, _buffer.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                if (_console) Console.WriteLine("LOGGER: Could not open file for writing: {0}", ex.Message);
            }
        }

        public static void Close()
        {
            // The footer is written while _open is still true. Clearing the state first would keep
            // these lines out of the file.
            Write("====================", true);
            Write("END OF LOGGER: CLOSING", false);
            Write("> > > > > > > > > > > > > > > > > > > > >", true);

            _buffer.Length = 0;
            _file = null;
            _console = false;
            _open = false;
        }

        /// <summary>
        /// Setting this switches file writes on or off without rerunning Open. The stored path and
        /// console flag stay as they are.
        /// </summary>
        public static bool IsOpen { get { return _open; } set { _open = value; } }
    }
}
