/*
 * Packs every file below a source directory into one CAB file through CabCompressor and reports
 * progress to a BackgroundWorker. CAB configures the cabinet through setCabParameters. It can also
 * create placeholder files in empty subfolders so those folders appear in the archive. It then
 * adds each file with MsZip, or with no compression when the file has a listed extension. A
 * Starting report goes out before each AddFile, and comp_FilePlaced sends the matching Ending
 * report; both percentages come from the shared counters filesTransferredSoFar and
 * totalNumberOfFilesInCAB. The finally block disposes the compressor and removes placeholders
 * whether or not the cabinet was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using Beldavia.CabDotNet;

namespace TT
{
    /// <summary>
    /// Sent as the user state of each ReportProgress call, so a progress handler can cast it back
    /// to read the file and its stage.
    /// </summary>
    public class ProgressUpdateEventArgs : EventArgs
    {
        public FileProgress ProgressMode { get; set; }
        private int percentComplete;
        private string filename;
        private long fileSize;
        public bool IsJustAnEmptyFolder { get; set; }

        public int PercentComplete
        {
            get { return percentComplete; }
            // Values outside 0..100 are ignored and the previous value is kept, so setting 150
            // leaves the default 0 on a new instance.
            set { if (value >= 0 && value <= 100) { percentComplete = value; } }
        }

        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        public long FileSize
        {
            get { return fileSize; }
            // Negative sizes are ignored in the same way, leaving the previous value.
            set { if (value >= 0) { fileSize = value; } }
        }
    }

    /// <summary>
    /// Handed to the compressor as UserData during CAB, with both totals set to zero by the CABer
    /// constructor.
    /// </summary>
    internal class ClientState
    {
        internal int totalCompressedSize;
        internal int totalUncompressedSize;

        public ClientState()
        {
        }

    }

    /// <summary>
    /// Packs a directory tree into a CAB file.
    /// </summary>
    public class CABer
    {
        protected CabCompressor comp;
        /// <summary>
        /// Matched in three places: by file name when a file is added, by last path segment in
        /// comp_FilePlaced, and as the search pattern in CleanupPlaceholders, so all three must use
        /// this same value.
        /// </summary>
        public static string emptyFolderPlacholderName = "emptyDirectory.Placeholder";
        protected int totalNumberOfFilesInCAB;
        protected int filesTransferredSoFar;
        internal ClientState cs;
        private BackgroundWorker bkWorker;
        protected string sourceRootPath;
        /// <summary>
        /// Each entry is tested as a case-insensitive suffix of the relative path with no dot, so
        /// any name ending in these letters is stored uncompressed.
        /// </summary>
        private List<string> nonCompressibleExtensions = new List<string>() { "jpg", "gif", "wmv", "avi", "zip", "cab", "mpg", "mpeg", "mp2", "mp3", "mp4", "swf", "asf", "divx", "flv", "mov", "qt" };

        #region public properties
        public string SourceRootPath
        {
            get { return sourceRootPath; }
            set
            {
                // Assigning the current value again skips the existence check.
                if (value != sourceRootPath)
                {
                    if (Directory.Exists(value))
                    {
                        sourceRootPath = value;
                    }
                    else
                    {
                        // The old path is kept when the new directory does not exist.
                        throw new DirectoryNotFoundException(String.Format(Beldavia.CabDotNet.Properties.Resources.DirectoryNotFound, value));
                    }
                }
            }
        }
        #endregion
        #region constructor
        public CABer()
        {
            cs = new ClientState();
            cs.totalCompressedSize = 0;
            cs.totalUncompressedSize = 0;
        }
        #endregion
        #region public methods
        /// <summary>
        /// Actually CAB up the files below SourceRootPath.
        /// </summary>
        /// <param name="worker">The background worker that receives the progress reports.</param>
        /// <param name="e">The work arguments; the result is set to the CAB file name.</param>
        /// <param name="destFilename">The full path and name of the resulting CAB file.</param>
        /// <param name="copyEmptyFolders">Should the empty directores/folders be copied also</param>
        public void CAB(BackgroundWorker worker, DoWorkEventArgs e, string destFilename, bool copyEmptyFolders)
        {
            if (worker == null)
            {
                throw new ArgumentNullException("BackgroundWorker must not be null");
            }

            bkWorker = worker;
            // A new compressor is created on each call, and it is disposed in the finally block
            // below.
            comp = new CabCompressor();
            comp.FilePlaced += new FilePlacedEventHandler(comp_FilePlaced);
            try
            {
                // Set up the CAB parameters
                setCabParameters(destFilename);

                DirectoryInfo rootDir = new DirectoryInfo(sourceRootPath);


                if (copyEmptyFolders)
                {

                    // Check for empty subFolders
                    DirectoryInfo[] subFolders = rootDir.GetDirectories("*", SearchOption.AllDirectories);
                    foreach (DirectoryInfo folder in subFolders)
                    {
                        // A folder counts as empty only when nothing lies anywhere below it.
                        // Placeholders created earlier in this loop count as files, so whether the
                        // parent of an empty folder also gets one depends on the order the folders
                        // are listed in.
                        FileInfo[] files = folder.GetFiles("*", SearchOption.AllDirectories);
                        if (files.Length == 0)
                        {
                            // Add a placeholder so there is at least a file to copy
                            using (FileStream fs = File.Create(folder.FullName + Path.DirectorySeparatorChar + emptyFolderPlacholderName))
                            {
                            }
                        }
                    }
                }

                // Collect all the files in the directory and below
                FileInfo[] allFiles = rootDir.GetFiles("*", SearchOption.AllDirectories);
                // With zero files the loop never runs, so neither percentage division is reached.
                totalNumberOfFilesInCAB = allFiles.Length;
                filesTransferredSoFar = 0;

                // Add the client state
                comp.UserData = cs;

                // Now go through those files
                int rootLen = sourceRootPath.TrimEnd(Path.DirectorySeparatorChar).Length;
                foreach (FileInfo file in allFiles)
                {
                    string sourceFilename = file.FullName;
                    string relativePath = file.FullName.Substring(rootLen + 1);

                    #region How do we compress this file?
                    FciCompression compMethod = FciCompression.MsZip;

                    // If we don't pick up anything, then store
                    if (notCompressible(relativePath))
                    {
                        compMethod = FciCompression.None;
                    }
                    #endregion
                    #region Tell folks we are about to add a file
                    // Counts only files already placed: with 3 of 8 done, 37.5 truncates to 37.
                    int percentComplete = (int)(100D * filesTransferredSoFar / totalNumberOfFilesInCAB);
                    bool isJustAnEmptyFolder = file.Name == emptyFolderPlacholderName;
                    bkWorker.ReportProgress(percentComplete, new ProgressUpdateEventArgs()
                      { ProgressMode = FileProgress.Starting
                      , PercentComplete = percentComplete
                      , Filename = isJustAnEmptyFolder ? file.DirectoryName.Substring(rootLen + 1) : file.Name
                      , FileSize = file.Length
                      , IsJustAnEmptyFolder = isJustAnEmptyFolder
                    });
                    #endregion
                    #region Add the file to the CAB
                    // The relative path becomes the name inside the cabinet, which keeps the
                    // folder layout.
                    comp.AddFile(sourceFilename, relativePath, false, compMethod);
                    #endregion
                }
                comp.FlushCabinet();
                // Result is set only after the flush succeeds.
                e.Result = destFilename;
            }
            catch (Exception ex)
            {
                // Every failure, including those from progress reporting, leaves as an IOException
                // with the original exception as its inner exception.
                throw new IOException(Beldavia.CabDotNet.Properties.Resources.CantCreateCABFile, ex);
            }
            finally
            {
                comp.Dispose();
                // The cleanup runs on failure too, so placeholders do not stay in the source tree.
                if (copyEmptyFolders)
                {
                    // Cleanup the placeholder files created with the empty directories.
                    CleanupPlaceholders(sourceRootPath);
                }
            }
        }

        private void CleanupPlaceholders(string sourceRootPath)
        {

            // Collect all the files in the directory and below
            DirectoryInfo di = new DirectoryInfo(sourceRootPath);
            FileInfo[] placeHolders = di.GetFiles(emptyFolderPlacholderName, SearchOption.AllDirectories);
            foreach (FileInfo fi in placeHolders)
            {
                // Attributes are reset first because File.Delete refuses read-only files.
                File.SetAttributes(fi.FullName, FileAttributes.Normal);
                File.Delete(fi.FullName);
            }
        }
        #endregion

        private bool notCompressible(string filename)
        {
            // Find returns the first matching extension or null, so a non-null result means at
            // least one suffix matched.
            return null != nonCompressibleExtensions.Find(
                delegate(string ext)
                { return filename.EndsWith(ext, StringComparison.CurrentCultureIgnoreCase); });
        }
        
        /// <summary>
        /// We need to set up some parameters to CAB the files
        /// </summary>
        /// <param name="destFilename">Full path and name of the CAB file</param>
        private void setCabParameters(string destFilename)
        {
            // An Int32.MaxValue limit keeps everything in a single cabinet numbered 1.
            comp.CabInfo.MaxCabinetSize = Int32.MaxValue;
            comp.CabInfo.MaxFolderSize = 900000;
            comp.CabInfo.HeaderReserve = 0;
            comp.CabInfo.FolderReserve = 0;
            comp.CabInfo.DataReserve = 0;
            comp.CabInfo.CabinetNumber = 1;
            comp.CabInfo.DiskNumber = 0;
            comp.CabInfo.SetId = 12345;
            comp.CabInfo.DiskName = "MyDisk";
            // The directory part of destFilename gets a trailing separator if it lacks one, and
            // the file name goes into CabName separately.
            comp.CabInfo.CabPath = Path.GetDirectoryName(destFilename);
            if (!(comp.CabInfo.CabPath.EndsWith(Path.DirectorySeparatorChar.ToString())))
            {
                comp.CabInfo.CabPath += Path.DirectorySeparatorChar;
            }
            comp.CabInfo.CabName = Path.GetFileName(destFilename);
        }

        /// <summary>
        /// Called after a file has been put in the CAB file.  This method is used
        /// to update a progress control.
        /// </summary>
        /// <param name="sender">A CabCompressor object.</param>
        /// <param name="e">FilePlacedEventArgs</param>
        private void comp_FilePlaced(object sender, FilePlacedEventArgs e)
        {
            // Runs once for each file the compressor places, so the eighth of 8 files reports 100.
            filesTransferredSoFar++;
            int percentComplete = (int)(100D * filesTransferredSoFar / totalNumberOfFilesInCAB);
            // Takes the text after the last separator, or the whole name when there is none,
            // because LastIndexOf returns -1 and the substring then starts at 0.
            bool isJustAnEmptyFolder = 
                  e.FileName.Substring(e.FileName.LastIndexOf(Path.DirectorySeparatorChar) + 1) 
                    == emptyFolderPlacholderName;
            bkWorker.ReportProgress(percentComplete, new ProgressUpdateEventArgs()
              { ProgressMode = FileProgress.Ending
              , PercentComplete = percentComplete
              , Filename = isJustAnEmptyFolder ? Path.GetDirectoryName(e.FileName) : e.FileName
              , FileSize = e.FileSize
              , IsJustAnEmptyFolder = isJustAnEmptyFolder
              });
        }
    }
}
