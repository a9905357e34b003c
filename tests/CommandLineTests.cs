/*
 * Runs the built wav2mp3.dll as a child process under dotnet and checks what it prints, which
 * stream it prints to, and its exit code for help, bad arguments and a missing source. It also
 * checks that the log file is emptied at start and then holds only the printed lines.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace wav2mp3.Tests
{
    /// <summary>
    /// What Main decides before any conversion: it calls Environment.Exit, so the built program
    /// runs as a process.
    /// </summary>
    public class CommandLineTests
    {
        /// <summary>
        /// Both streams are read to their end before WaitForExit, so the exit code and the whole
        /// output are in hand once the process has ended.
        /// </summary>
        private static (int code, string output, string error) Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            // The program is looked up beside the test assembly, so it must be built into the same
            // output folder.
            start.ArgumentList.Add(Path.Combine(System.AppContext.BaseDirectory, "wav2mp3.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);

            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, error);
            }
        }

        /// <summary>
        /// Checks the heading, the usage example and each option line with its help text, so one
        /// helper covers both streams the usage can go to.
        /// </summary>
        private static void AssertUsage(string text)
        {
            Assert.Contains("wav2mp3 -將WAV格式檔案轉置為MP3格式檔案", text);
            Assert.Contains("wav2mp3 -l C:\\wav2mp3.log -v C:\\wavfile.wav", text);
            Assert.Contains("-l, --log", text);
            Assert.Contains("記錄檔路徑", text);
            Assert.Contains("-v, --verbose", text);
            Assert.Contains("-h, --help", text);
        }

        [Theory]
        [InlineData("-h")]
        [InlineData("--help")]
        public void HelpPrintsUsageAndExitsWithZero(string flag)
        {
            // Help goes to standard error with exit code zero, and nothing at all goes to standard
            // output.
            var (code, output, error) = Run(flag);
            Assert.Equal(0, code);
            AssertUsage(error);
            Assert.Equal("", output);
        }

        /// <summary>
        /// An unknown option, an option with no value after it, and three positional arguments each
        /// give usage on standard output and exit code one.
        /// </summary>
        [Theory]
        [InlineData("-x", "in.wav")]
        [InlineData("in.wav", "-l")]
        [InlineData("a.wav", "b.mp3", "c.mp3")]
        public void WrongArgumentsPrintUsageAndExitWithOne(params string[] args)
        {
            var (code, output, _) = Run(args);
            Assert.Equal(1, code);
            AssertUsage(output);
        }

        /// <summary>
        /// The usage follows the error message; "-l none.log" gives a log but no source, and the
        /// second case names a file that does not exist.
        /// </summary>
        [Theory]
        [InlineData("未指定來源檔案", "-l", "none.log")]
        [InlineData("指定來源檔案或目錄不存在", "nothere.wav")]
        public void MissingSourceStopsWithUsage(string message, params string[] args)
        {
            var (_, output, _) = Run(args);
            Assert.StartsWith(message, output);
            AssertUsage(output);
            Assert.False(File.Exists("nothere.mp3"));
        }

        [Fact]
        public void LogFileIsEmptiedAndHoldsPrintedLines()
        {
            string log = Path.GetTempFileName();
            File.WriteAllText(log, "old run\n");

            // The log held a line from a previous run; afterwards it holds only the one message
            // line this run printed.
            Run("-l", log, "nothere.wav");
            Assert.Equal("指定來源檔案或目錄不存在\n", File.ReadAllText(log));

            // The log path lies under a file, so it cannot be created; the message and path are
            // printed with no newline after them.
            var (_, output, _) = Run("-l", Path.Combine(log, "x.log"), "nothere.wav");
            Assert.Equal("無法寫入記錄檔" + Path.Combine(log, "x.log"), output);
            File.Delete(log);
        }
    }
}
