/*
 * Exercises the Setup Helper by calling Program.Main and capturing its console output in Run.
 * Before each test, Clean removes the vendor registry key, the old results folder, the log
 * archive, the setup log and the seeded files, so every test starts from a first-run state. The
 * tests check the HKLM values written under the UMT key. They also check that old results and log
 * files are zipped and removed, and that a second run keeps existing values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.IO.Compression;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Lorroro;
using Microsoft.Win32;
using Xunit;

namespace MeldaRix.Tests
{
    // Runs the Setup Helper's Main in this process; registry (Mono's emulation) and app-data
    // entries made here are removed before and after each test.
    public class SetupHelperTests : IDisposable
    {
        private const string Umt = @"Software\Obrotro\MeldaRix\UMT";
        private static string App => Configuration.AppDataDirectory;
        private static string Results => Configuration.ResultsFolderPath_Old;

        public SetupHelperTests() => Clean();

        public void Dispose() => Clean();

        private static void Clean()
        {
            // Closing the trace listeners first releases any log file they write to before it is
            // deleted below.
            foreach (TraceListener l in Trace.Listeners) l.Close();
            Trace.Listeners.Clear();
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Obrotro", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro", false);
            if (Directory.Exists(Results)) Directory.Delete(Results, true);
            // File.Delete does nothing for a file that is absent, as long as its folder exists, so
            // these deletes need no existence check.
            foreach (var f in new[] { Configuration.LogArchiveFilePath, Path.Combine(App, "a.log"), Path.Combine(App, "b.sim"), Path.Combine(App, "proxy.config.log"), Configuration.SetupLogFilePath })
                File.Delete(f);
        }

        private static string Run(params string[] args)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            // Console.Out is restored in finally, so a Main that throws does not leave later
            // output captured.
            try { Program.Main(args); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        /// <summary>
        /// Returns null when either the UMT key or the value is absent.
        /// </summary>
        private static object Hklm(string name) => Registry.LocalMachine.OpenSubKey(Umt)?.GetValue(name);

        private static void Write(string relPath)
        {
            var path = Path.Combine(App, relPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each seeded file holds its own relative path as its text.
            File.WriteAllText(path, relPath);
        }

        [Fact]
        public void FirstRunWritesSettingsAndArchivesOldFiles()
        {
            Write("Results/r1.result");
            Write("Results/r2.csv");
            Write("a.log");
            Write("b.sim");
            Write("proxy.config.log");

            var output = Run("{PRODUCT-1}");

            Assert.Equal("{PRODUCT-1}", Hklm("ProductCode"));
            // The entropy value is stored as a URL-safe token that must decode to 64 bytes, while
            // ClientID is stored as a raw 16-byte binary value.
            Assert.Equal(64, RandomNumberGenerator.UrlTokenDecodeString((string)Hklm("Clausius")).Length);
            Assert.Equal(16, ((byte[])Hklm("ClientID")).Length);
            // With no saved timeout, the default comes back.
            Assert.Equal(Globals.ApiLongRequestTimeoutDefaultMs, LocalConfig.LoadApiLongRequestTimeout());
            // Backslashes are turned into slashes so that names compare alike under either
            // separator. Ordinal order puts "Results/..." before "a.log" because uppercase letters
            // sort first.
            using (var zip = ZipFile.OpenRead(Configuration.LogArchiveFilePath))
                Assert.Equal(new[] { "Results/r1.result", "Results/r2.csv", "a.log", "b.sim" },
                    zip.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n, StringComparer.Ordinal));
            Assert.False(Directory.Exists(Results));
            Assert.False(File.Exists(Path.Combine(App, "a.log")) || File.Exists(Path.Combine(App, "b.sim")));
            // proxy.config.log is left out of the archive and stays in place.
            Assert.True(File.Exists(Path.Combine(App, "proxy.config.log")));
            Assert.Contains("Not present - creating new Client ID", output);
            Assert.Contains("Completed successfully.", output);
            Assert.DoesNotContain("*** ERROR ***", output);
            // The trace listeners are flushed so that the setup log file holds everything written
            // to it before it is read.
            Trace.Listeners.Cast<TraceListener>().ToList().ForEach(l => l.Flush());
            Assert.Contains("Archiving old log files...", File.ReadAllText(Configuration.SetupLogFilePath));
        }

        [Fact]
        public void SecondRunKeepsEntropyClientIdAndTimeout()
        {
            Run("{PRODUCT-2}");
            var entropy = Hklm("Clausius");
            var clientId = (byte[])Hklm("ClientID");
            LocalConfig.SaveApiLongRequestTimeout(1234);

            var output = Run();

            Assert.Equal(entropy, Hklm("Clausius"));
            Assert.Equal(clientId, (byte[])Hklm("ClientID"));
            Assert.Equal(1234, LocalConfig.LoadApiLongRequestTimeout());
            // With no argument, the product code is written as an empty string, replacing the
            // earlier one.
            Assert.Equal("", Hklm("ProductCode"));
            // The absence of the "Not present" message shows that the existing Client ID was found
            // and kept.
            Assert.DoesNotContain("Not present", output);
        }

        [Fact]
        public void NothingToArchiveMakesNoZip()
        {
            var output = Run("{PRODUCT-3}");

            Assert.Contains("There are no log files to be archived.", output);
            Assert.False(File.Exists(Configuration.LogArchiveFilePath));
        }
    }
}
