using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;

using TT.Properties;
using TT.ServiceReference1;

namespace TT
{
    /// <summary>
    /// This class is the main logic for determining what files should get 
    /// downloaded and managing the interaction with the service reference 
    /// client proxy. 
    /// </summary>
    public class UpdateServiceManager : UpdateManager
    {
        protected List<TrainerComponent> updateList;
        protected List<TrainerComponent> HostList { get; set; }
        protected AutoUpdateClient auClient = null;
        private bool OptionalComponent = false;
        private bool _IsAuthoring;

        private List<ClientComponent> OptionalClientList { get; set; }
        #region Properties
        /// <summary>
        /// List of TrainerComponent objects.
        /// </summary>
        public List<TrainerComponent> UpdateList
        { 
            get
            {
                if (updateList == null)
                {
                    updateList = new List<TrainerComponent>();
                    
                    // compare the lists and populate updateList
                    CompareList(false);
                }
                return updateList;
            }
        }

        ///<summary>
        ///Main client proxy to the AutoUpdate web service.
        ///</summary>
        protected AutoUpdateClient AUClient
        {
            get
            {
                if (auClient == null)
                {
                    auClient = new AutoUpdateClient();
                }
                return auClient;
            }
        }
        #endregion
        /// <summary>
        /// Event is fired during the process of downloading the files from
        /// the cloud host.
        /// </summary>
        public event UpdateHandler DownloadProgressChanged;

        #region Constructors
        public UpdateServiceManager() : base()
        { 
            TempPath = Singleton<UserProfileManager>.Instance.Profile.TempDir;
            DownloadPath = Path.Combine(TempPath, DIR_DOWNLOAD);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns TRUE if updates are available, FALSE otherwise.
        /// </summary>
        public override bool UpdatesAreAvailable()
        {
            return UpdateList.Count > 0;
        }

        /// <summary>
        /// Public method so the user can initiate getting the updates after the user 
        /// learns that updates are available.
        /// </summary>
        public override void GetTheUpdates(List<UnpackInfo> filesToUnpack)
        {
            EnsureDirectoryExists(DownloadPath);
            
            // update the list
            DownloadTheUpdates();

            bool isBootStrap = false;
            if (filesToUnpack == null)
            {
                filesToUnpack = new List<UnpackInfo>();
                
                // Prepare the list of files to be unpackaged & placed
                foreach (TrainerComponent tc in UpdateList)
                {
                    isBootStrap = string.Compare(tc.Installer, FILETYPE_BOOTSTRAP, true) == 0;
                    if (!isBootStrap)
                    {
                        string fullFilename = Path.Combine(DownloadPath, tc.Versions[0].FileName);

                        // At this point the files should exist physically
                        if (IsInDownloadPath(fullFilename) && File.Exists(fullFilename))
                        {
                            // putting together the list to be unpackaged and then placed in the install dir.
                            UnpackInfo ui = new UnpackInfo { Filename = tc.Versions[0].FileName,
                                                             FullFilename = fullFilename,
                                                             DestinationPath = tc.ClientLocation,
                                                             Action = tc.Action };

                            // Check for root files, and install them!
                            if (string.Compare(tc.ClientLocation, FILETYPE_ROOT, true) == 0)
                            {
                                ui.DestinationPath = ApplicationPath;
                            }

                            filesToUnpack.Add(ui); // collect the files to be unpacked
                        }
                    }
                } // end foreach
            }

            // We want UpdateManager to do this, since it is correcly designed and was tested to perform this function
            InstallTheUpdates(filesToUnpack);

        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// This method will force a comparison of the underlying list pointed at by updateList
        /// This is then is used by the property set for UpdateList.
        /// </summary>
        protected void DownloadTheUpdates()
        {
            CompareList(true);
        }

        #endregion

        /// <summary>
        /// Check to see that the AutoUpdateService is running
        /// </summary>
        /// <returns></returns>
        public bool CheckForService()
        {
            bool retVal = false;

            try
            {
                retVal = AUClient.GetServiceStatus();
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Verify that the local components downloaded on first load are installed properly for refresh process
        /// </summary>
        /// <param name="componentList">List of Trainer Components from the Web Service</param>
        /// <returns>a new list of ClientComponents if any are missing from the Client Component List</returns>
        public List<ClientComponent> VerifyComponentDownloaded(List<string> componentList)
        {
            bool isPresent = false;
            List<ClientComponent> missingList = new List<ClientComponent>();

            
            foreach (string componentName in componentList)
            {
               
                isPresent = false;
                foreach (ClientComponent cc in ClientList)
                {
                    if (componentName == cc.Name)
                    {
                        isPresent = true;
                    }
                }

                if (!isPresent)
                {
                    ClientComponent missingComponent = new ClientComponent
                    {
                        Name = componentName,
                        VersionNo = VERSION_DEFAULT
                    };
                    missingList.Add(missingComponent);
                }
            }
            return missingList;
        }

        /// <summary>
        /// Check which scope is triggered for update process
        /// </summary>
        public void AuthoringMode()
        {
            _IsAuthoring = true;
        }

        public void OptionalComponentDownload(List<ClientComponent> componentList, bool optionalComponent)
        {
            updateList = null;
            OptionalClientList = componentList;
            OptionalComponent = optionalComponent;
        }

        /// <summary>
        /// This compares the items in the hosted list with the items in the client list. 
        /// </summary>
        protected void CompareList(bool downloadUpdatesAlso) 
        {
            bool match = false;
            LaunchBootStrap = false;

            List<ClientComponent> manifest = SetClientList();

            updateList = new List<TrainerComponent>();

            // Get the list of files from the host
            HostList = new List<TrainerComponent>(AUClient.CheckForUpdates());

            foreach (TrainerComponent tc in HostList)
            {
                match = false;
                foreach (ClientComponent cc in manifest)
                {
                    if (tc.Name == cc.Name)
                    {
                        match = true;
                        ComponentVersion cv = new ComponentVersion { VersionNo = cc.VersionNo };
                        TrainerComponent tca = new TrainerComponent { Name = cc.Name,
                                                                      Versions = new ComponentVersion[] { cv } };

                        // Exact match found.  Compare the versions.
                        if (IsNewerVersion(tc, tca))
                        {
                            
                            //compare the version numbers
                            ProcessUpdates(tc, downloadUpdatesAlso);
                            
                        }

                    }
                }
                if (!tc.IsOptional && !OptionalComponent && !match)
                {

                    ProcessUpdates(tc, downloadUpdatesAlso);
                }
            }
            
        }
        /// <summary>
        /// This returns the most recent version of the two lists.
        /// </summary>
        /// <param name="tca"></param>
        /// <param name="tcb"></param>
        /// <returns>A TRUE value if the A component is a later version. Otherwise FALSE.</returns>
        public bool IsNewerVersion(TrainerComponent tca, TrainerComponent tcb)
        {
            string versionA = GetLatestVersion(tca);
            string versionB = GetLatestVersion(tcb);

            return IsNewer(versionA, versionB);
        }

        /// <summary>
        /// This returns the most recent version number within the ComponentVersion container
        /// </summary>
        /// <param name="tc"></param>
        /// <returns>The version number as a string</returns>
        protected string GetLatestVersion(TrainerComponent tc)
        {
            if (tc.Versions.Length < 1)
            {
                return null;
            }
            string winningVer = tc.Versions[0].VersionNo;

            for(int i = 1; i < tc.Versions.Length; i++)
            {
                if (IsNewer(tc.Versions[i].VersionNo, winningVer))
                {
                    winningVer = tc.Versions[i].VersionNo;
                }
            }
            return winningVer;
        }
        
        /// <summary>
        /// Compare a version 4 number to determine a winning version.
        /// </summary>
        /// <param name="versionA"></param>
        /// <param name="versionB"></param>
        /// <returns>True if version A is newer (higher) than Version B, and False if it is not.</returns>
        protected bool IsNewer(string versionA, string versionB)
        {
            string[] verA = (versionA ?? VERSION_DEFAULT).Split(new char[]{'.'}, 4);
            string[] verB = (versionB ?? VERSION_DEFAULT).Split(new char[]{'.'}, 4);

            int aLength = verA.Length;
            int bLength = verB.Length;

            for (int i = 0; i < Math.Min(aLength, bLength); i++)
            {
                int a, b;
                try
                {
                    a = Convert.ToInt32(verA[i]);
                    b = Convert.ToInt32(verB[i]);
                }
                catch (Exception ex)
                {
                        throw new ArgumentException(string.Format(Resources.CannotConvert, versionA, versionB), ex);
                }
                
                if (a > b)
                {
                    return true;    //If A > B, A is definintely bigger
                }
                else if (a < b)
                {
                    return false;   //if B > A, B is definately bigger
                }
               
                // if tied at any point, continue with the loop.
            }
            if ((aLength != bLength) && (aLength > bLength))
            {
                return true;    // A is still Larger at this point.
            }
            
            // You are at a tie, return false.
            return false;// you are at a tie.
        }

        protected void ProcessUpdates(TrainerComponent tc, bool downloadUpdateAlso)
        {
            updateList.Add(tc);

            if (downloadUpdateAlso)
            {
                CheckForBootStrap(tc);

                // Download the file from the cloud host.
                downloadFile(tc);
            }
        }
        
        /// <summary>
        /// Check to see if the present update is a BOOTSTRAP FILE
        /// This is a special type of update file that needs to be installed
        /// before any other components.  The boot strap process is managed
        /// not by UpdateManager, but by the BootStrap Utility Windows Application,
        /// which will be launched by any calling Win App after it has shut down 
        /// all of it's running components.  The individual update files will 
        /// then have to be unpackaged in the special boot directory which is read-write.
        /// (unlike the actual installation directories for the Apps).
        /// </summary>
        protected void CheckForBootStrap(TrainerComponent tc)
        {
            if (string.Compare(tc.Installer, FILETYPE_BOOTSTRAP, true) == 0)
            {
                LaunchBootStrap = true;    // flag to notify Base Win App to launch
                                            //     the BootStrap Utility to avoid file locking issues.
                // make boot dir
                string bootDir = Path.Combine(TempPath, DIR_BOOT);
                EnsureDirectoryExists(bootDir);

                // make xml file, place in boot dir
                CreateBootList(tc);
                CheckForBootFile(FILE_BOOTSTRAPUTILITY);
                CheckForBootFile(FILE_CABUTILS);
                CheckForBootFile(FILE_COMMON);
            }

        }

        /// <summary>
        /// Downloads a file from the server to the local machine's temp directory.
        /// This will also send a percentage report back to the UI
        /// </summary>
        /// <param name="tc"></param>
        protected void downloadFile(TrainerComponent tc)
        {
            int percent = 0;
            string targetFilename = tc.Versions[0].FileName;
            UpdateEventArgs ueArg = new UpdateEventArgs { Filename = targetFilename, 
                                                          PercentComplete = percent, 
                                                          UpdateMode = UpdateMode.DownloadStarting };
            OnDownloadProgressChanged(this, ueArg);

            try
            {
                //Determine path for client download destination
                string file = Path.Combine(DownloadPath, targetFilename);
                if (!IsInDownloadPath(file))
                {
                    throw new ArgumentException(targetFilename);
                }

                if (File.Exists(file))
                {
                    File.Delete(file);
                }

                Stream str;
                string componentName = tc.Name;
                string versionNo = tc.Versions[0].VersionNo;

                long length = AUClient.DownloadFile(ref componentName, ref versionNo, out str);

                using (str)
                using (var fs = new FileStream(file, FileMode.CreateNew, FileAccess.Write))
                {
                    const int size = 2048;
                    var buffer = new byte[size];
                    while (true)
                    {
                        int read = str.Read(buffer, 0, size);
                        if (read == 0)
                        {
                            break;
                        }
                        fs.Write(buffer, 0, read);

                        percent = (int)((fs.Position * 100) / length);

                        ueArg.PercentComplete = percent;
                        ueArg.UpdateMode = UpdateMode.DownloadEnding;
                        OnDownloadProgressChanged(this, ueArg);
                    }
                    fs.Close();
                }
            }
            catch
            {
                // Not in the update list, the component is neither installed nor recorded as installed.
                updateList.Remove(tc);
                Singleton<FeedbackManager>.Instance.ShowErrorMessage(Resources.FileError, Resources.DownLoadFailed + targetFilename);
            }
            
        }

        private bool IsInDownloadPath(string fullFilename)
        {
            try
            {
                string basePath = Path.GetFullPath(DownloadPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                                  + Path.DirectorySeparatorChar;
                return Path.GetFullPath(fullFilename).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        protected void OnDownloadProgressChanged(object sender, UpdateEventArgs uea)
        {
            if (DownloadProgressChanged != null)
            {
                DownloadProgressChanged(sender, uea);
            }
    
        }

        /// <summary>
        /// Update the local client manifest file to carry the right version number for the updated component
        /// </summary>
        public void UpdateClientList()
        {
            bool isPresent = false;
            bool isAuthoring = false;
            ClientComponent cAuthoring = null;

            // Add a new item to list if does not exist
            foreach (TrainerComponent tc in UpdateList)
            {
                isPresent = false;
                foreach(ClientComponent cc in ClientList)
                {
                    if (cc.Name == "Authoring")
                    {
                        isAuthoring = true;
                        isPresent = true;
                        cAuthoring = cc;
                    }
                    else if (tc.Name == cc.Name)
                    {
                        isPresent = true;
                        cc.VersionNo = tc.Versions[0].VersionNo;
                    }
                }
                if (!isPresent)
                {
                    ClientComponent cc = new ClientComponent();
                    cc.Name = tc.Name;
                    cc.VersionNo = tc.Versions[0].VersionNo;
                    ClientList.Add(cc);
                }
            }
            //Remove Temporary Authoring entry from client list before saving
            if(isAuthoring)
            {
                ClientList.Remove(cAuthoring);
            }
            
            // Save the Xml file for the client list
            EnsureDirectoryExists(Path.Combine(PrefPath, DIR_TEMP));
            {
                string filename = Path.Combine(PrefPath, Path.Combine(DIR_TEMP, FILE_CLIENTLIST));
                _fm.NewClientList(ClientList, filename);
            }
        }

        /// <summary>
        /// BootStrap Utility runs on the TEMP directory (READ_WRITE).  
        /// BootStrap updates require a BOOT directory, with the third BootStrap 
        /// files, and temporary cabUtils, and Common assemblies.  This method 
        /// records the bootstrap component in the boot list xml file
        /// prior to execution of the BootStrapUtility.
        /// </summary>
        /// <param name="tc"></param>
        protected void CreateBootList(TrainerComponent tc)
        {
            // create a list of what to include in our boot process
            // can't just walk the directories, since we want to make sure they are 
            // placed in the right locatations.
            string bootList = Path.Combine(TempPath, DIR_XML);
            string bootfile = Path.Combine(bootList, FILE_BOOTSTRAPXML);

            EnsureDirectoryExists(bootList);

            XElement root = new XElement("Components");
            // does the list exist
            if (File.Exists(bootfile))
            {
                root = XElement.Load(bootfile);
            }

            root.Add(new XElement("Component",
                        new XAttribute("ApplicationPath", ApplicationPath),
                        new XAttribute("Action", tc.Action),
                        new XAttribute("ClientLocation", tc.ClientLocation),
                        new XAttribute("FileName", tc.Versions[0].FileName)));

            root.Save(bootfile);
        }

        public void LaunchBootStrapUtility()
        {
            string target = Path.Combine(TempPath, Path.Combine(DIR_BOOT, FILE_BOOTSTRAPUTILITY));
            System.Diagnostics.Process.Start(target, TempPath);
        }

        protected void CheckForBootFile(string filename)
        {
            string target = Path.Combine(TempPath, Path.Combine(DIR_BOOT, filename));
            // take out the old boot file if it exists
            if (File.Exists(target))
            {
                File.SetAttributes(target, FileAttributes.Normal);

                File.Delete(target);
            }
            string source = Path.Combine(ApplicationPath, filename);
            File.Copy(source, target);
        }

        public void Clear()
        {
            updateList = null;
            clientList = null;
            OptionalComponent = false;
        }

        private List<ClientComponent> SetClientList()
        {
            List<ClientComponent> clientList;
            if (OptionalComponent)
            {
                clientList = OptionalClientList;
            }
            else
            {
                clientList = ClientList;
                if(_IsAuthoring)
                {
                    string currentAuthVer = GetAuthoringVersion();
                    ClientComponent clientComp = new ClientComponent() { Name = "Authoring", VersionNo = currentAuthVer };
                    clientList.Add(clientComp);
                    _IsAuthoring = false;
                }
            }
            return clientList;
        }
        
        private string GetAuthoringVersion()
        {
            string authVer = null;
            string authPath = Path.Combine(ApplicationPath, FILE_AUTHORING);
            if (File.Exists(authPath))
            {
                System.Diagnostics.FileVersionInfo fileInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(authPath);
                authVer = fileInfo.FileVersion;
            }
            return authVer;
        }
    }

}
