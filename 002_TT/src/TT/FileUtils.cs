/*
 * Directory helpers: create a directory or a uniquely numbered temporary folder, copy and delete
 * trees, and let the user pick a folder. Creation failures caused by access rights are reported
 * through FeedbackManager under the ErrorLoadingSolution caption, while other creation failures
 * just return false. GetTempDir builds on CreateTempDirectory using the profile's temp folder, and
 * CopyToTempDir builds on the CopyTo extension. The copy and delete extensions catch nothing, so
 * IO errors reach the caller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using TT.Classes;
using TT.Properties;

namespace TT
{
    public static class FileUtils
    {
        /// <summary>
        /// Returns true when dir already exists or was created; an access denial shows an error and
        /// returns false, and any other exception returns false silently.
        /// </summary>
        public static bool EnsureDirectoryExists(string dir)
        {
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (UnauthorizedAccessException)
                {
                    Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(Resources.ErrorLoadingSolution, Resources.AccessErrorCreatingDirectory, dir);
                    return false;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        public static string GetTempDir(string prefix)
        {
            string directory;
            // The bool result is not checked, so the returned path is the last candidate tried
            // even when no directory was created.
            CreateTempDirectory(Singleton<UserProfileManager>.Instance.Profile.TempDir, prefix, out directory);
            return directory;
        }

        /// <summary>
        /// Tries parentDirectory\prefix_1 up to prefix_1000 and creates the first that does not
        /// exist; with parent C:\Temp and prefix code, if code_1 and code_2 exist it creates and
        /// returns C:\Temp\code_3.
        /// </summary>
        public static bool CreateTempDirectory(string parentDirectory, string prefix, out string directory)
        {
            directory = String.Empty;
            int ctr = 1;
            do
            {
                directory = String.Format("{0}{1}{2}_{3}", parentDirectory, Path.DirectorySeparatorChar, prefix, ctr);
                try
                {
                    // An existing candidate is skipped rather than reused, so each successful call
                    // yields a newly created directory.
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                        return true;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Access denial ends the search at once instead of trying further counters.
                    Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(Resources.ErrorLoadingSolution,
                        Resources.AccessErrorCreatingDirectory, parentDirectory);
                    return false;
                }
                catch
                {
                }
                // Any other failure on this candidate falls through to the next counter value.
                ctr++;
            } while (ctr <= 1000);
            // Reached only after all 1000 candidates existed or failed; directory then holds the
            // prefix_1000 path.
            Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(Resources.ErrorLoadingSolution,
                       Resources.FailedToCreateUniqueTempDirectory, parentDirectory);
            return false;
        }

        public static bool CopyToTempDir(string srcFolder, string destFolder)
        {
            // Copies recursively and skips hidden subdirectories; files at every level are copied
            // whatever their attributes, overwriting existing ones.
            return new DirectoryInfo(srcFolder).CopyTo(destFolder, true, FileAttributes.Hidden);
        }

        /// <summary>
        /// Extension method that copies src into dest, creating dest if needed; a subdirectory is
        /// skipped when it carries any attribute in ignoreAttributes. Every path that finishes
        /// returns true, so failures show up only as exceptions.
        /// </summary>
        public static bool CopyTo(this DirectoryInfo src, string dest, bool recursive, FileAttributes ignoreAttributes)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(dest);
            // Create the destination directory if it doesn't exist.
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }

            // Get the files in the directory and copy them to the new location.
            foreach (FileInfo file in src.GetFiles())
            {
                file.CopyTo(Path.Combine(dirInfo.FullName, file.Name), true);
            }

            if (!recursive)
            {
                return true;
            }

            // Copy subdirectories and their contents to new location.
            foreach (DirectoryInfo subDir in src.GetDirectories())
            {
                // Bitmask test: with ignoreAttributes Hidden, a folder marked Hidden|Directory
                // gives a nonzero result and is not copied.
                if ((subDir.Attributes & ignoreAttributes) == 0)
                {
                    subDir.CopyTo(Path.Combine(dirInfo.FullName, subDir.Name), recursive, ignoreAttributes);
                }
            }

            return true;
        }

        /// <summary>
        /// Extension method that empties dir depth first and, when deleteRoot is true, removes dir
        /// itself; with deleteRoot false an empty directory remains.
        /// </summary>
        public static void DeleteAll(this DirectoryInfo dir, bool deleteRoot)
        {
            // Delete the files in this directory
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo fi in files)
            {
                fi.Delete();
            }
            {
                // Delete all subdirectories of this directory
                DirectoryInfo[] subdirs = dir.GetDirectories();
                foreach (DirectoryInfo subdir in subdirs)
                {
                    // Subdirectories are always removed together with their contents, whatever
                    // deleteRoot says for the top level.
                    subdir.DeleteAll(true);
                }
                // Finally, delete the directory itself
                if (deleteRoot)
                {
                    // DirectoryInfo.Delete without arguments only removes an empty directory,
                    // which is why files and subdirectories are deleted first.
                    dir.Delete();
                }
            }
        }

        /// <summary>
        /// Shows a folder browser with caption as its description, starting at initialDirectory
        /// when one is given; returns the chosen path, or an empty string for any dialog result
        /// other than OK.
        /// </summary>
        public static string ChooseDirectory(string caption, string initialDirectory)
        {
            FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            folderDlg.Description = caption;
            if (!String.IsNullOrEmpty(initialDirectory))
            {
                folderDlg.SelectedPath = initialDirectory;
            }
            if (folderDlg.ShowDialog() == DialogResult.OK)
            {
                return folderDlg.SelectedPath;
            }
            return String.Empty;
        }
    }
}
