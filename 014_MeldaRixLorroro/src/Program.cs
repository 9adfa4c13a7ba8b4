/*
 * Runs a console setup step that makes sure registry and local settings exist, then moves old log
 * and results files into a zip archive. Main points Trace at both the console and a setup log
 * file, so every later message, errors included, goes to both. The log directory has to exist
 * before the file listener is added. Each check writes a default only when its setting is missing,
 * so a second run keeps existing values. Archiving first gathers paths, then zips and deletes
 * them, and ErrorHandler logs failures so one bad file doesn't stop the run.
 */
namespace MeldaRix.Lorroro
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Client.Windows.Umt.Core;
    using System.IO;
    using System.IO.Compression;

    public class Program
    {
        public static void Main(string[] args)
        {
            // Registered first so that exceptions escaping Main, including any from the closing
            // trace lines outside the try, still get logged.
            AppDomain.CurrentDomain.UnhandledException += LastChanceErrorHandler;

            try 
            {
                Trace.Listeners.Clear();
                Trace.AutoFlush =true;
                Trace.IndentSize = 3;
                Trace.IndentLevel = 0;
                Trace.Listeners.Add(new ConsoleTraceListener(false){TraceOutputOptions = TraceOptions.None});
                Directory.CreateDirectory(Configuration.LogsPath);
                Trace.Listeners.Add(new TextWriterTraceListener(Configuration.SetupLogFilePath, "SetupHelperLog"){TraceOutputOptions = TraceOptions.None});

                Trace.WriteLine(DateTime.Now.ToString("G"));
                Trace.WriteLine(string.Empty);
                Trace.WriteLine("MeldaRix User Management Tool Setup Helper - v" + Assembly.GetExecutingAssembly().GetName().Version);
                Trace.WriteLine(string.Empty);

                Trace.WriteLine("Checking for required registry settings ...");
                Configuration.CheckRegistryBaseKeys();
                // Indent goes up once here and is only reset to zero after the try, so every check
                // below prints one level in.
                Trace.IndentLevel++;

                Trace.WriteLine( "Adding common registry locations ..." );
                // The first argument is used when present and non-null; otherwise an empty string
                // is saved.
                string id = args.Length != 0 && args[0] != null ? args[0] : string.Empty;
                Configuration.SaveProductCodeInReg(id);

                Trace.WriteLine("Checking for Security settings ...");
                if (!Configuration.IsEntropyRegSettingPresent())
                {
                    Trace.IndentLevel++;
                    Trace.WriteLine("Not present - creating security settings");
                    Configuration.CreateEntropyRegSetting();
                    Trace.IndentLevel--;
                }

                Trace.WriteLine("Checking for Client ID setting ...");
                if (!Configuration.IsAnalyticsIdRegSettingPresent())
                {
                    Trace.IndentLevel++;
                    Trace.WriteLine("Not present - creating new Client ID");
                    Configuration.CreateAnalyticsIdRegistryValue();
                    Trace.IndentLevel--;
                }

                Trace.WriteLine("Checking for API Long Request Timeout setting ... ");
                // A null result means no stored value, and only then is the default written, so
                // any existing timeout is kept.
                var longRequestTimeoutRegValue = LocalConfig.LoadApiLongRequestTimeout();
                if (!longRequestTimeoutRegValue.HasValue)
                {
                    Trace.IndentLevel++;
                    Trace.WriteLine("Not present - writing default value:  10 min");
                    LocalConfig.SaveApiLongRequestTimeout( Globals.ApiLongRequestTimeoutDefaultMs );
                    Trace.IndentLevel--;
                }

                Trace.WriteLine("Archiving old log files...");
                ArchiveOldLogs();
            }
            catch (Exception e)
            {
                // A failure skips the remaining steps; the error is logged and execution falls
                // through to the closing lines.
                ErrorHandler(e);      
            }

            Trace.IndentLevel = 0;
            Trace.WriteLine(string.Empty);
            Trace.WriteLine("Completed successfully.");
            Trace.WriteLine(string.Empty);
            Trace.WriteLine(DateTime.Now.ToString("G"));
            Trace.WriteLine(string.Empty);
       }

        /// <summary>
        /// Logs the short message, then the full exception text with its stack trace, without
        /// rethrowing, so callers carry on.
        /// </summary>
        private static void ErrorHandler(Exception ex)
        {
            Trace.WriteLine("*** ERROR ***");
            Trace.WriteLine(ex.Message);
            Trace.WriteLine(string.Empty);
            Trace.WriteLine(ex.ToString());
            Trace.WriteLine("*************");
        }

        /// <summary>
        /// Blocks on Console.ReadLine so the output stays visible, then ends the process with exit
        /// code -1.
        /// </summary>
        private static void LastChanceErrorHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Trace.WriteLine("UNCAUGHT EXCEPTION:");
            string messageString = (args != null && args.ExceptionObject != null) ? args.ExceptionObject.ToString() : string.Empty;
            Trace.WriteLine(messageString);
            Trace.WriteLine(string.Empty);
            Trace.WriteLine("Press <return> to terminate UMT Setup Helper ... ");
            Console.ReadLine();
            Environment.Exit(-1);
        }

        public static void ArchiveOldLogs()
        {
            try
            {
                // All paths are collected before zipping starts, so the list stays fixed while
                // files are deleted.
                var filesToArchive = GetFilePathListToBeArchived();
                ZipAndDeleteFiles(filesToArchive, Configuration.LogArchiveFilePath);
            }
            catch (Exception e)
            {
                ErrorHandler(e);
            }
        }

        private static IEnumerable<string> GetFilePathListToBeArchived()
        {
            try
            {
                var filesList = new List<string>();

                // Old Results folders
                var oldResultsFolder = new DirectoryInfo(Configuration.ResultsFolderPath_Old);
                if (oldResultsFolder.Exists)
                {
                    var files = oldResultsFolder.GetFiles("*", SearchOption.AllDirectories);
                    filesList.AddRange(files.Select(file => file.FullName));
                }

                foreach (var csvLogFile in Configuration.LogFilesToBeArchived)
                {
                    try
                    {
                        // Each pattern is searched only at the top level of the app data
                        // directory; a failing pattern is logged and the rest still run.
                        filesList.AddRange(Directory.GetFiles(Configuration.AppDataDirectory, csvLogFile, SearchOption.TopDirectoryOnly));
                    }
                    catch (Exception e)
                    {
                        ErrorHandler(e);
                    }
                }

                foreach (var file in Configuration.LogFilesNotToBeArchived)
                {
                    // Matching is by substring of the full path, so the name "x.csv" removes both
                    // "...\x.csv" and "...\old_x.csv".
                    filesList.RemoveAll(item => item.Contains(file));
                }

                return filesList;
            }
            catch (Exception e)
            {
                ErrorHandler(e);
                // An empty sequence makes ZipAndDeleteFiles report that there is nothing to
                // archive.
                return Enumerable.Empty<string>();
            }
        }

        public static void ZipAndDeleteFiles(IEnumerable<string> files, string zipFilePath)
        {
            if (files == null)
            {
                throw new ArgumentNullException("files");
            }

            if (zipFilePath == null)
            {
                throw new ArgumentNullException("zipFilePath");
            }

            // Returning here means no zip is created and the old results folder is left in place.
            if (!files.Any())
            {
                Trace.WriteLine("There are no log files to be archived.");
                return;
            }

            // ZipArchiveMode.Create throws if a file already exists at zipFilePath; ArchiveOldLogs
            // catches and logs that.
            using (var zipArchive = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
            {
                foreach (var file in files)
                {
                    // The entry name is the path relative to the app data directory. For "C:\App"
                    // and "C:\App\Logs\a.csv", Length + 1 skips "C:\App\" and leaves "Logs\a.csv".
                    // If adding an entry throws, the loop stops and earlier files are already
                    // deleted.
                    zipArchive.CreateEntryFromFile(file, file.Substring(Configuration.AppDataDirectory.Length + 1), CompressionLevel.Optimal);

                    try
                    {
                        // A failed delete is logged and the remaining files are still archived.
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        ErrorHandler(e);
                    }
                }
            }

            if (Directory.Exists(Configuration.ResultsFolderPath_Old))
            {
                // A non-recursive delete throws if the folder still holds files or subfolders, for
                // example after a failed delete; ArchiveOldLogs logs that.
                Directory.Delete(Configuration.ResultsFolderPath_Old);
            }
        }
    }
}
