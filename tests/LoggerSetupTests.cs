/*
 * Checks the static logger against a temp log file: the header Open appends, the copy of an
 * oversized log to a numbered name, the console echo, each Write overload's line shape, the IsOpen
 * switch and the trailer Close writes. Each instance redirects Console.Out to a StringWriter, and
 * Dispose restores the console.
 */
using System;
using System.IO;
using Xunit;

namespace Setup.Tests
{
    /// <summary>
    /// LoggerSetup is static, so all its tests stay in this one class and never run in parallel.
    /// </summary>
    public class LoggerSetupTests : IDisposable
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _echo = new StringWriter();

        public LoggerSetupTests()
        {
            // The redirect happens in the constructor, before any Open, so header lines echoed to
            // the console are captured too.
            Console.SetOut(_echo);
        }

        public void Dispose()
        {
            // The static logger is closed before the folder holding its file is deleted.
            LoggerSetup.Close();
            Console.SetOut(_console);
            Directory.Delete(_folder, true);
        }

        private string Log
        {
            get { return Path.Combine(_folder, "install.log"); }
        }

        /// <summary>
        /// True when the line is a time stamp, ": " and the text.
        /// </summary>
        private static bool IsStamped(string line, string text)
        {
            DateTime stamp;
            // Cuts the text and its ": " separator off the end and parses the rest as a date. For
            // "stamped", 9 characters are removed, leaving just the stamp.
            return line.EndsWith(": " + text) && DateTime.TryParse(line.Remove(line.Length - text.Length - 2), out stamp);
        }

        [Fact]
        public void OpenAppendsTheHeaderToAnExistingLog()
        {
            File.WriteAllText(Log, "earlier" + Environment.NewLine);

            Assert.True(LoggerSetup.Open(Log));

            string[] lines = File.ReadAllLines(Log);
            // One earlier line plus the three header lines: START OF LOGGER, Current time and the
            // ruler.
            Assert.Equal(4, lines.Length);
            Assert.Equal("earlier", lines[0]);
            Assert.Equal("START OF LOGGER", lines[1]);
            DateTime opened;
            // The offset 14 is the length of "Current time: ".
            Assert.True(lines[2].StartsWith("Current time: ") && DateTime.TryParse(lines[2].Substring(14), out opened));
            Assert.Equal("====================", lines[3]);
        }

        [Fact]
        public void OpenCopiesALogOverOneMiBToTheNextNumberedName()
        {
            // The content is one byte over 1 MiB (1048576 bytes).
            string old = new string('x', 1048577);
            File.WriteAllText(Log, old);
            // Because install3.log exists, the copy must go to install4.log and leave install3.log
            // untouched.
            File.WriteAllText(Path.Combine(_folder, "install3.log"), "third");

            LoggerSetup.Open(Log);

            Assert.Equal(old, File.ReadAllText(Path.Combine(_folder, "install4.log")));
            Assert.Equal("third", File.ReadAllText(Path.Combine(_folder, "install3.log")));
            Assert.StartsWith("START OF LOGGER", File.ReadAllText(Log));
            Assert.Equal(3, File.ReadAllLines(Log).Length);
        }

        [Fact]
        public void OpenInAMissingFolderGivesFalseAndWritesStillEcho()
        {
            // Open returns false when the file can't be created, yet with echo on, the header and
            // later writes still reach the console.
            Assert.False(LoggerSetup.Open(Path.Combine(_folder, "missing", "install.log"), true));

            LoggerSetup.Write("echoed");

            Assert.Contains("START OF LOGGER", _echo.ToString());
            Assert.Contains(": echoed", _echo.ToString());
        }

        [Fact]
        public void EachWriteFormReachesTheFile()
        {
            LoggerSetup.Open(Log);

            LoggerSetup.Write("plain", true);
            LoggerSetup.Write("stamped");
            LoggerSetup.Write(new InvalidOperationException("failed"));
            LoggerSetup.Write("message", new[] { "-a", "-b" });
            LoggerSetup.Write("message", "description");
            LoggerSetup.Write("Program.cs", 12, "text", "exception message");

            string[] lines = File.ReadAllLines(Log);
            // Three header lines plus eleven more: plain, stamped, the exception, the arguments
            // line, then message, description and ruler, then the located text and a three-line
            // exception block.
            Assert.Equal(14, lines.Length);
            Assert.Equal("plain", lines[3]);
            Assert.True(IsStamped(lines[4], "stamped"));
            Assert.True(IsStamped(lines[5], "System.InvalidOperationException: failed"));
            // The arguments follow "Called with arguments: [" and are joined by ", ".
            Assert.True(IsStamped(lines[6], "message: Called with arguments: [-a, -b"));
            Assert.True(IsStamped(lines[7], "message"));
            Assert.Equal(new[] { "description", "====================" }, new[] { lines[8], lines[9] });
            Assert.True(IsStamped(lines[10], "[Program.cs, 12]: text"));
            Assert.Equal(new[] { "=== EXCEPTION OCCURED ===", "exception message", "====================" }, new[] { lines[11], lines[12], lines[13] });
        }

        [Fact]
        public void NoArgumentsAreNamedAndIsOpenFalseStopsFileOutput()
        {
            LoggerSetup.Open(Log, true);

            LoggerSetup.Write("message", new string[0]);
            LoggerSetup.IsOpen = false;
            LoggerSetup.Write("console only");

            string text = File.ReadAllText(Log);
            // An empty argument array yields the NO PARAMS GIVEN marker in place of the arguments.
            Assert.Contains(": message: Called with arguments: [NO PARAMS GIVEN" + Environment.NewLine, text);
            Assert.DoesNotContain("console only", text);
            Assert.Contains("console only", _echo.ToString());
        }

        [Fact]
        public void CloseWritesTheTrailerAndLaterWritesGoNowhere()
        {
            LoggerSetup.Open(Log, true);

            LoggerSetup.Close();
            LoggerSetup.Write("after close");

            string[] lines = File.ReadAllLines(Log);
            Assert.Equal("====================", lines[3]);
            // Close adds a stamped closing line and a row of arrows after the header's ruler.
            Assert.True(IsStamped(lines[4], "END OF LOGGER: CLOSING"));
            Assert.Equal("> > > > > > > > > > > > > > > > > > > > >", lines[5]);
            Assert.Equal(6, lines.Length);
            // Nothing reaches even the console, so writes after Close are dropped entirely, not
            // just kept out of the file.
            Assert.DoesNotContain("after close", _echo.ToString());
        }
    }
}
