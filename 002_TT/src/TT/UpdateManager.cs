using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using TT;
using TT.Classes;
using TT.Properties;


namespace TT
{
    /// <summary>
    /// Installs downloaded cabinet files on a BackgroundWorker and reports progress through events.
    /// </summary>
    public class UpdateManager
    {
        //installation construct directories
        public const string DIR_TEMP = "Temp";
        public const string DIR_BOOT = "BootStrap";
        public const string DIR_DOWNLOAD = "Download";
        public const string DIR_XML = "XmlFiles";

        //client filenames used by update process
        public const string FILE_BOOTSTRAPUTILITY = "BootStrapUtility.exe";
        public const string FILE_BOOTSTRAPXML = "BootStrap.xml";
        public const string FILE_CABUTILS = "CABUtils.dll";
        public const string FILE_CLIENTLIST = "ClientList.xml";
        public const string FILE_COMMON = "Common.dll";
        public const string FILE_TRAINER = "Trainer";

        //file "types" used by update process
        public const string FILETYPE_BOOTSTRAP = "bootstrap";
        public const string FILETYPE_CAB = "*.cab";
        public const string FILETYPE_MDF = "mdf";
        public const string FILETYPE_ALLFILES = "*";

        //types of Unpack Action directions
        public const string ACTION_CAB_REPLACEDIRECTORY = "CABReplaceDirectory";
        public const string ACTION_REPLACEFILE = "ReplaceFile";
        public const string ACTION_DONTOVERWRITE = "CABDontOverwriteFile";

        public const string VERSION_DEFAULT = "0.0.0.0";

        public const string FILETYPE_ROOT = "(root)";


        /// <summary>
        /// Authoring dll file name in client list
        /// </summary>
        public const string FILE_AUTHORING = "Authoring.dll";

        //protected variables are usually initialized and utilized by derived classes
        protected FileManager _fm;
        protected BackgroundWorker _bw;
        protected DeCABer _decompressor;
        protected string applicationPath = string.Empty;
        protected string prefPath = string.Empty;

        //private variables are usually lazy-loaded.
        protected List<ClientComponent> clientList;

        /// <summary>
        /// Root of the Download and XmlFiles folders cleared by DeleteTempFiles; it must be set
        /// before that call.
        /// </summary>
        public string TempPath { get; set; }

        public string DownloadPath { get; set; }

        public bool LaunchBootStrap { get; set; }

        /// <summary>
        /// Loaded on first use and cached; ReplaceClientList does not clear the cache.
        /// </summary>
        public List<ClientComponent> ClientList
        {
            get
            {
                if (clientList == null)
                {
                    clientList = GetClientList();
                }

                return clientList;
            }
        }

        public string ApplicationPath
        {
           get
            {
                // Empty means not yet computed; ChangePath overrides the value.
                if (applicationPath == null || applicationPath == string.Empty)
                {
                    applicationPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                }
                return applicationPath;
            }
        }

        public string PrefPath
        {
            get
            {
                if(prefPath == null || prefPath == string.Empty)
                {
                    prefPath = UserProfileManager.TTPrefsFolder;
                }
                return prefPath;
            }
        }




        //updatemanager starts up a backgroundworker object to manage actually unpacking the cabinets (the heavy lifting)
        //we track via events the progress of this operation an relay to the display form
        //delegate to match events in backgroundworker class
        public event UpdateHandler UnpackProgressChanged;
        public event UpdateHandler UpdateComplete;

        public UpdateManager()
        {
            _fm = Singleton<FileManager>.Instance;
        }


        #region Public Methods ****************************************************
        //change the application path to the current path this is for Command
        public void ChangePath(string path)
        {
            applicationPath = path;
            TempPath = path;
        }

        /// <summary>
        /// Any error reaching the download folder, such as a missing folder, counts as no updates.
        /// </summary>
        public virtual bool UpdatesAreAvailable()
        {
            FileInfo[] files;
            try
            {
                DirectoryInfo di = new DirectoryInfo(System.IO.Path.Combine(ApplicationPath, DIR_DOWNLOAD));
                files = di.GetFiles(FILETYPE_CAB, SearchOption.TopDirectoryOnly);
            }
            catch
            {
                return false;
            }

            return files.Length > 0;
        }

        /// <summary>
        /// A missing or empty list stops here after its message; a missing cabinet is shown but does
        /// not stop the install.
        /// </summary>
        public virtual void GetTheUpdates(List<UnpackInfo> cabs)
        {
            if (cabs == null || cabs.Count < 1)
            {
                Singleton<FeedbackManager>.Instance.ShowErrorMessage(Resources.FileError, Resources.CabFilesNotFound);
                return;
            }

            foreach (UnpackInfo item in cabs)
            {
                if (!File.Exists(item.FullFilename))
                {
                    Singleton<FeedbackManager>.Instance.ShowErrorMessage(Resources.FileError,
                        Resources.CabFileDoesNotExist + item.FullFilename);
                }
            }

            // Returns as soon as the worker starts; completion is signalled through
            // UpdateComplete.
            InstallTheUpdates(cabs);
        }

        public void ReplaceClientList()
        {
            string prefPath = PrefPath;
            string tempPath = System.IO.Path.Combine(prefPath, DIR_TEMP);

            if (Directory.Exists(tempPath))
            {

                string oldClientList = System.IO.Path.Combine(prefPath, FILE_CLIENTLIST);
                string newClientList = System.IO.Path.Combine(tempPath, FILE_CLIENTLIST);

                // The read-only attribute is cleared first because File.Delete fails on read-only
                // files.
                if (File.Exists(newClientList))
                {
                    try
                    {
                        if (File.Exists(oldClientList))
                        {
                            File.SetAttributes(oldClientList, FileAttributes.Normal);
                            File.Delete(oldClientList);
                        }

                        File.Copy(newClientList, oldClientList);
                        File.Delete(newClientList);
                        // Directory.Delete without recursion fails if anything else is left in
                        // Temp; that lands in the catch after the list was already replaced.
                        Directory.Delete(tempPath);
                    }

                    catch
                    {
                        Singleton<FeedbackManager>.Instance.ShowErrorMessage(Resources.FileError, 
                            Resources.CouldNotReplaceFile + FILE_CLIENTLIST);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes all the files in the download and xml directories under the temporary work path
        /// </summary>
        public void DeleteTempFiles()
        {
            string downloadPath = System.IO.Path.Combine(TempPath, DIR_DOWNLOAD);
            string xmlPath = System.IO.Path.Combine(TempPath, DIR_XML);

            RemoveFiles(downloadPath);
            RemoveFiles(xmlPath);
        }

        #endregion **** Public methods

        #region Protected Methods ****************************************************
        /// <summary>
        /// Calls method to unpack (decompress) files in background worker process to free up main thread
        /// </summary>
        /// <param name="filesToUnpack"></param>
        protected void InstallTheUpdates(List<UnpackInfo> filesToUnpack)
        {
            // A new worker is created for each install, so the previous one's handlers are not
            // attached again.
            SetupBackgroundWorker();
            _bw.RunWorkerAsync(filesToUnpack);
        }

        /// <summary>
        /// Deletes CAB files on completion of deCAB process
        /// </summary>
        /// <param name="filesToDelete"></param>
        protected void DeleteTheCABs(List<UnpackInfo> filesToDelete)
        {
            // Runs only after the worker succeeds, so a failed install keeps its cabinets for
            // another attempt.
            foreach (UnpackInfo item in filesToDelete)
            {
                if (File.Exists(item.FullFilename))
                {
                    File.Delete(item.FullFilename);
                }
            }
        }

        protected List<ClientComponent> GetClientList()
        {
            // Order of preference: the list in the preferences folder, then the one shipped with
            // the application, then a one-entry placeholder.
            EnsureDirectoryExists(PrefPath);
            List<ClientComponent> clientList = new List<ClientComponent>();
            string targetClientList = System.IO.Path.Combine(PrefPath, FILE_CLIENTLIST);

            //construct relative path of client list, which would be in the applicationPath, 
            //as typically located at Trainer/Binaries/XmlFiles/ClientList (when operating in a DEBUG environment)
            string initClientList = System.IO.Path.Combine(ApplicationPath, System.IO.Path.Combine(DIR_XML, FILE_CLIENTLIST));


            if (File.Exists(targetClientList))
            {
                //the user's preference folder already holds a client list, use it
                clientList = _fm.CreateFileList(targetClientList);
            }
            else
            {
                if (File.Exists(initClientList))
                {
                    //ie. the first time we run, there is no user preference file,
                    //however, when we run in release, we would copy the list from Bin\XmlFiles\ClientList to user's pref dir
                    clientList = _fm.CreateFileList(initClientList);

                    _fm.NewClientList(clientList, System.IO.Path.Combine(PrefPath, FILE_CLIENTLIST));
                }
                else
                {
                    //let's just put a bottom here such that Trainer will live on (UpdateManager will not refresh a null clientList)
                    ClientComponent cc = new ClientComponent();
                    cc.Name = FILE_TRAINER;
                    cc.VersionNo = VERSION_DEFAULT;

                    clientList.Add(cc);

                    _fm.NewClientList(clientList, System.IO.Path.Combine(PrefPath, FILE_CLIENTLIST));
                }
            }


            return clientList;
        }

        protected void EnsureDirectoryExists(string directoryName)
        {
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
        }

        protected void SetupBackgroundWorker()
        {
            // Cancellation is enabled but never requested in this class.
            _bw = new BackgroundWorker();
            _bw.WorkerReportsProgress = true;
            _bw.WorkerSupportsCancellation = true;

            _bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            _bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            _bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
        }

        protected void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is expected to be a ProgressUpdateEventArgs; any other object throws
            // InvalidCastException here.
            ProgressUpdateEventArgs upa = (ProgressUpdateEventArgs)e.UserState;
            UpdateEventArgs uea = new UpdateEventArgs() { Filename = upa.Filename, PercentComplete = upa.PercentComplete };

            switch (upa.ProgressMode)
            {
                // File changes are deliberately not relayed; only unpacking progress reaches
                // listeners.
                case FileProgress.ChangingFile:
                    {
                        break;
                    }
                case FileProgress.UnpackingFile:
                    {
                        uea.UpdateMode = UpdateMode.UnpackEnding;
                        OnUnpackProgressChanged(this, uea);
                        break;
                    }
                default:
                    break;
            }
        }

        protected void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
               // Raised on the thread that started the worker, so an unhandled failure surfaces
               // there rather than being lost.
               throw new Exception(Resources.OperationNotComplete, e.Error);
            }

            // Result holds the items that were installed, so a failed item keeps its cabinet.
            if (e.Result != null)
            {
                List<UnpackInfo> utd = (List<UnpackInfo>)e.Result;
                DeleteTheCABs(utd);
                // Listeners receive null event args for completion.
                OnUpdateComplete(sender, null);
            }
        }

        /// <summary>
        /// Runs on a worker thread; FeedbackManager is called from here, not from the UI thread.
        /// </summary>
        protected void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            List<UnpackInfo> toTheDecompressor = (List<UnpackInfo>)e.Argument;
            bool unpack = false;
            List<UnpackInfo> failed = new List<UnpackInfo>();

            foreach (UnpackInfo item in toTheDecompressor)
            {
                // DestinationPath is relative to the application folder.
                string fqpn = System.IO.Path.Combine(ApplicationPath, item.DestinationPath); //ie. application dir + destination path
                DirectoryInfo di = new DirectoryInfo(fqpn);

                // ReplaceFile copies the file as it is, without decompressing it.
                if (string.Compare(item.Action, ACTION_REPLACEFILE, true) == 0)
                {
                    string fqfn = System.IO.Path.Combine(fqpn, System.IO.Path.GetFileName(item.FullFilename));

                    try
                    {
                        if (File.Exists(fqfn))
                        {
                            File.SetAttributes(fqfn, FileAttributes.Normal);
                            File.Delete(fqfn);
                        }

                        if (!di.Exists)
                        {
                            di.Create();
                        }

                        File.Copy(item.FullFilename, fqfn, true);

                        continue;
                    }
                    catch
                    {
                        failed.Add(item);
                        Singleton<FeedbackManager>.Instance.ShowErrorMessage(Resources.FileError, 
                            Resources.CouldNotReplaceFile + item.Filename);
                        continue;
                    }
                }

                //start the decompressor
                _decompressor = new DeCABer();
                _decompressor.CABFullFileName = item.FullFilename;

                try
                {
                    if (string.Compare(item.Action, ACTION_CAB_REPLACEDIRECTORY, true) == 0)
                    {
                        // A directory whose path lacks any of these names is not emptied; the item is
                        // skipped and the remaining items are installed.
                        if (!di.FullName.Contains("Telerik") && !di.FullName.Contains("Debug") && !di.FullName.Contains("Release"))
                        {
                            continue;
                        }
                        // Deletes every file and then every subfolder, so the cabinet unpacks into
                        // an empty folder.
                        FileInfo[] files = di.GetFiles(FILETYPE_ALLFILES, SearchOption.AllDirectories);
                        foreach (FileInfo fi in files)
                        {
                            fi.Delete();
                        }

                        DirectoryInfo[] dirs = di.GetDirectories(FILETYPE_ALLFILES, SearchOption.AllDirectories);
                        foreach (DirectoryInfo dir in dirs)
                        {
                            dir.Delete(true);
                        }

                        unpack = true;
                    }
                    else if (string.Compare(item.Action, ACTION_DONTOVERWRITE, true) == 0)
                    {
                        // Drops the last three characters, for example "Sample.cab" becomes
                        // "Sample." and then "Sample.mdf"; a name shorter than three characters
                        // throws.
                        StringBuilder fileSB = new StringBuilder(item.Filename);
                        fileSB.Remove(fileSB.Length - 3, 3);

                        string databaseFile = System.IO.Path.Combine(fqpn, fileSB.ToString() + FILETYPE_MDF);
                        
                        // An existing database file is left in place and the cabinet is not
                        // unpacked.
                        if (!File.Exists(databaseFile))
                        {
                             unpack = true;
                        }
                    }
                    else
                        unpack = true;

                    if (unpack)
                    {
                        _decompressor.DeCABWhole(_bw, e, fqpn, true);
 
                        // Reset so the next item decides afresh.
                        unpack = false;
                    }
                }
                catch 
                {
                    failed.Add(item);
                    Singleton<FeedbackManager>.Instance.ShowErrorMessage(Resources.FileError,
                         Resources.CouldNotReplaceFile + item.Filename);
                }
            }

            // Handing the installed items back lets the completion handler delete their cabinets.
            e.Result = toTheDecompressor.FindAll(item => !failed.Contains(item));
        }


        //raises event to notify progress changed
        protected void OnUnpackProgressChanged(object sender, UpdateEventArgs uea)
        {
            if (UnpackProgressChanged != null)
            {
                UnpackProgressChanged(sender, uea);
            }
        }

        //raises event to notify unpacking/installation is complete
        protected void OnUpdateComplete(object sender, UpdateEventArgs uea)
        {
            if (UpdateComplete != null)
            {
                UpdateComplete(sender, uea);
            }
        }

        #endregion  **** Protected Methods

        #region Private Methods ****************************************

        /// <summary>
        /// Wrapper method to remove all files in the given directory; helps clean up the temp dir
        /// </summary>
        /// <param name="path"></param>
        private void RemoveFiles(string path)
        {
            // Only top-level files are removed; a subfolder makes the non-recursive
            // Directory.Delete fail, which is ignored.
            if (Directory.Exists(path))
            {
                DirectoryInfo di = new DirectoryInfo(path);
                FileInfo[] files = di.GetFiles();

                try
                {
                    foreach (FileInfo fi in files)
                    {
                        fi.Delete();
                    }

                    Directory.Delete(path);
                }
                catch
                {
                    //actually, we don't need to show an error message here, that would clutter the launch=up process
                }
            }
        }
        #endregion (** Private Methods **)
    }
}
