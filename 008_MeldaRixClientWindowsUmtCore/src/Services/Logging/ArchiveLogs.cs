/*
 * Archives and prunes dated log folders under the configured logs path. ArchiveAndDeleteLogs loads
 * the retention day count and deletes folders ending in "Logs" that are older than it. It then
 * zips every remaining such folder except the current daily one, removing each source folder, and
 * finally deletes zip files older than the same count. The age of a folder or zip is read from a
 * date in the first ten characters of its name. Failures are reported through a logger resolved on
 * first use from the service locator and are not rethrown.
 */
using MeldaRix.Client.ViewModels;
using System;
using System.IO;
using System.Linq;

namespace MeldaRix.Client.Windows.Umt.Core.Services.Logging
{
    public class ArchiveLogs
    {
        private IUmtLoggingProvider logger;
        /// <summary>
        /// Read by ShouldDelete for both folders and zips, so it must be loaded before either
        /// delete pass runs.
        /// </summary>
        private int numberOfDaysToRetainZip = 0;
        private IUmtLoggingProvider Logger
        {
            get
            {
                if (logger == null)
                {
                    logger = ServiceLocator.Current.GetInstance<IUmtLoggingProvider>();
                }

                return logger;
            }
        }
        public void ArchiveAndDeleteLogs()
        {
            try
            {
                if (Directory.Exists(Configuration.LogsPath))
                {
                    // Loaded on every call, before DeleteOldLogFolders, so ShouldDelete compares
                    // against the current setting rather than the default of zero.
                    numberOfDaysToRetainZip = LocalConfig.LoadNumberOfDaysToRetainZip();
                    // Expired folders are removed first so they are not zipped only to have their
                    // zips deleted a moment later.
                    DeleteOldLogFolders();

                    DirectoryInfo dir = new DirectoryInfo(Configuration.LogsPath);
                    DirectoryInfo[] logFolders = dir.GetDirectories($"*Logs", SearchOption.TopDirectoryOnly);
                    // The folder whose name equals the logger's daily folder name is still being
                    // written to, so it is left unzipped.
                    CompressFolders(logFolders.Where(folder => !string.Equals(folder.Name, Logger.DailyLogFolderName)).Select(folder => folder.FullName).ToArray());

                    // Zips created just above carry their folder's dated name, so they pass the
                    // same age check and survive until they expire.
                    DeleteOldZipFiles();
                }
                else
                {
                    Logger.Report("Error in archiving and deleting log files : Log directory does not exist.");
                }
            }
            catch (Exception e)
            {
                Logger.Report(e, "Error in archiving and deleting log files", false);
            }
        }
        private void CompressFolders(string[] folderPaths)
        {
            try
            {
                //If the selected logFolder is not the same as current folder, zip them
                foreach (string folderPath in folderPaths)
                {
                    // The zip sits beside its folder with the same name; CreateFromDirectory
                    // throws if that file already exists, which ends the loop and skips any
                    // remaining folders.
                    string zipPath = folderPath + ".zip";
                    System.IO.Compression.ZipFile.CreateFromDirectory(folderPath, zipPath);
                    // The source folder is deleted only after its zip has been written.
                    Directory.Delete(folderPath, true);
                }
            }
            catch (Exception e)
            {
                Logger.Report(e, "Error in compressing logs", false);
            }
        }
        private void DeleteOldZipFiles()
        {
            DirectoryInfo dir = new DirectoryInfo(Configuration.LogsPath);

            foreach (FileInfo fi in dir.GetFiles("*.zip", SearchOption.TopDirectoryOnly))
            {
                if (ShouldDelete(fi.Name))
                {
                    fi.Delete();
                }
            }
        }

        private void DeleteOldLogFolders()
        {
            DirectoryInfo dir = new DirectoryInfo(Configuration.LogsPath);
            foreach (DirectoryInfo di in dir.GetDirectories($"*Logs", SearchOption.TopDirectoryOnly))
            {
                if (ShouldDelete(di.Name))
                {
                    di.Delete(true); //recursive
                }
            }
        }

        private bool ShouldDelete(string name)
        {
            try
            {
                DateTime currentDate = DateTime.Now;
                // Names of ten characters or fewer have no room for the date and are never
                // deleted. For longer names, with a retention of 7, a name dated 7 days back is
                // compared at 7 days plus the time elapsed today, which is more than 7, so it is
                // deleted after midnight of that day.
                if (name.Length > 10)
                {
                    TimeSpan diff = currentDate - CreationDateOfLogs(name);
                    return diff.TotalDays > numberOfDaysToRetainZip;
                }
                return false;
            }
            catch (Exception e)
            {
                // A name whose date cannot be parsed is kept rather than deleted.
                Logger.Report(e, "Error in finding if zip file needs to be deleted", false);
                return false;
            }
        }

        /// <summary>
        /// Reads year from characters 0-3, month from 5-6 and day from 8-9; the separators at 4 and
        /// 7 are not checked, and non-digits or an invalid month or day throw, which ShouldDelete
        /// catches.
        /// </summary>
        private DateTime CreationDateOfLogs(string name)
        {
            int year = Int32.Parse(name.Substring(0, 4));
            int month = Int32.Parse(name.Substring(5, 2));
            int day = Int32.Parse(name.Substring(8, 2));
            DateTime d = new DateTime(year, month, day);

            return d;
        }
    }
}
