/*
 * Deletes the files and directories that match wildcard patterns inside given folders, and logs
 * per-folder and overall counts. The public method takes each (folder, pattern) pair, files first
 * and then directories, and passes running totals by ref to the two private workers. Each worker
 * deletes its matches one at a time and counts failures instead of stopping. It then logs its own
 * tally and adds it to the totals.
 */
using System;
using System.IO;
using log4net;
using log4net.Util;

namespace BrineLia.Common.Helper
{
    public static class DeleteHelper
    {
        /// <summary>
        /// Item1 of each tuple is the folder to search and Item2 is the search pattern; a null
        /// array skips that phase. An exception while listing a folder, such as a missing
        /// directory, is not caught and ends the whole cleanup.
        /// </summary>
        public static void DeleteTempFilesAndDirectories(Tuple<string, string>[] filesDirWithPattern, Tuple<string, string>[] directoriesDirWithPattern, bool logWarn, ILog log)
        {
            int nFilesTotal = 0, nLockedTotal = 0;
            if (filesDirWithPattern != null)
            {
                foreach (var t in filesDirWithPattern)
                {
                    DeleteFiles(t.Item1, t.Item2, ref nFilesTotal, ref nLockedTotal, logWarn, log);
                }
            }

            int nDirsTotal = 0, nLockedDirsTotal = 0;
            if (directoriesDirWithPattern != null)
            {
                foreach (var t in directoriesDirWithPattern)
                {
                    DeleteDirs(t.Item1, t.Item2, ref nDirsTotal, ref nLockedDirsTotal, logWarn, log);
                }
            }

            log.Debug(string.Format("Cleanup finished (deleted: {0} files, {1} directories; locked: {2} files, {3} directories)", nFilesTotal, nDirsTotal, nLockedTotal, nLockedDirsTotal));
        }

        private static void DeleteDirs(string directory, string pattern, ref int nDirsTotal, ref int nLockedDirsTotal,
            bool logWarn, ILog log)
        {
            var dirs = Directory.GetDirectories(directory, pattern);
            int nDirs = 0, nLockedDirs = 0;

            foreach (var f in dirs)
            {
                try
                {
                    // The recursive delete also removes contents; any exception, even after part
                    // of the tree is gone, counts the directory as locked.
                    Directory.Delete(f, true);
                    nDirs++;
                }
                catch (Exception fex)
                {
                    // The warning is optional, but the failure is counted either way.
                    if (logWarn) log.Warn("Cannot delete temp directory " + f + ": " + fex.Message);
                    nLockedDirs++;
                }
            }

            log.Debug(
                string.Format("Cleaned directories from directory=\"{0}\", pattern=\"{1}\" (deleted: {2} files | locked: {3} files)",
                    directory, pattern, nDirs, nLockedDirs));

            // Totals change only after the loop, so a pair whose listing throws adds nothing.
            nDirsTotal += nDirs;
            nLockedDirsTotal += nLockedDirs;
        }

        private static void DeleteFiles(string directory, string pattern, ref int nFilesTotal, ref int nLockedTotal, bool logWarn, ILog log)
        {
            var files = Directory.GetFiles(directory, pattern);
            int nFiles = 0, nLocked = 0;
            foreach (var f in files)
            {
                try
                {
                    // Example: three matches with one held open by another process leaves nFiles
                    // at 2 and nLocked at 1.
                    File.Delete(f);
                    nFiles++;
                }
                catch (Exception fex)
                {
                    if (logWarn) log.Warn("Cannot delete temp file " + f + ": " + fex.Message);
                    nLocked++;
                }
            }
            log.Debug(
                string.Format("Cleaned files from directory=\"{0}\", pattern=\"{1}\" (deleted: {2} files | locked: {3} files)",
                    directory, pattern, nFiles, nLocked));

            nFilesTotal += nFiles;
            nLockedTotal += nLocked;
        }
    }
}
