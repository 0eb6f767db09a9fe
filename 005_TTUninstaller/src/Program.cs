/*
 * Removes leftover files and folders beside the running executable and in the preferences folder,
 * then starts msiexec to uninstall a product by its code. Main runs CleanUpFiles first, so removal
 * happens before the installer starts. Each delete checks that its path exists and swallows any
 * exception, so a failed delete never stops the uninstall.
 */
namespace TTUninstaller
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Reflection;

    class Program
    {
        const string MSIEXECUTABLE = "msiexec";
        /// <summary>
        /// The /x switch asks msiexec to uninstall the product whose code follows in braces.
        /// </summary>
        const string ARGS = "/x {AC2E290D-3101-4E58-8ECD-89BAE243019E}";
        public const string FILE_CLIENTLIST = "ClientList.xml";
        public const string DIR_DATABASE = "Database";
        public const string DIR_CACHEDASSEMBLIES = "CachedAssemblies";
        public const string FILE_AUTHORING = "Authoring.dll";

        static void Main(string[] args)
        {
            // Cleanup the IBS temporary files
            CleanUpFiles();

            Process p = new Process();
            ProcessStartInfo psf = new ProcessStartInfo(MSIEXECUTABLE, ARGS);
            // The child process uses the system folder, not this executable's folder, as its
            // current directory.
            psf.WorkingDirectory = Environment.SystemDirectory;
            p.StartInfo = psf;
            // Main returns right after Start and does not wait for msiexec to exit.
            p.Start();
        }

        public static void CleanUpFiles()
        {
            string prefsDirectory = TT.UserProfileManager.TTPrefsFolder;

            // Paths resolve against the folder of the executable that started the process.
            string executableDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string sourceDatabaseDirectory = Path.Combine(executableDirectory, DIR_DATABASE);
            string sourceClientList = Path.Combine(prefsDirectory, FILE_CLIENTLIST);
            string sourceAssembliesDirectory = Path.Combine(executableDirectory, DIR_CACHEDASSEMBLIES);
            string sourceAuthoring = Path.Combine(executableDirectory, FILE_AUTHORING);

            // Delete IBS installed DLLs
            DeleteFile(sourceAuthoring);

            // Delete CachedAssemblies directory
            DeleteDirectory(prefsDirectory, true);
            DeleteDirectory(sourceAssembliesDirectory, true);
        }

        private static void DeleteFile(string FileToDelete)
        {
            if (File.Exists(FileToDelete))
            {
                try
                {
                    File.Delete(FileToDelete);
                }
                catch{/* Doesn't matter if files weren't deleted*/}
            }
        }

        /// <summary>
        /// CleanUpFiles passes true for deleteRoot on both calls, and the flag goes to DeleteAll
        /// unchanged.
        /// </summary>
        private static void DeleteDirectory(string DirectoryToDelete, bool deleteRoot)
        {
            if (Directory.Exists(DirectoryToDelete))
            {
                try
                {
                    TT.FileUtils.DeleteAll(new DirectoryInfo(DirectoryToDelete), deleteRoot);
                }
                catch{/* Doesn't matter if files weren't deleted*/}
            }
        }
    }
}
