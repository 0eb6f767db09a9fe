using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using TT.Properties;

namespace TT
{
    /// <summary>
    /// Helper class to create the placeholder file for updates.
    /// </summary>
    public static class PlaceHolderMaker
    {
        public const string PLACEHOLDER_FILE_EXTENSION = ".placeholder";
        
        /// <summary>
        /// create placeholder for all assemblies in a given directories and all subdirectories
        /// </summary>
        /// <param name="di">DirectoryInfo instance to start with</param>
        /// <param name="assemblies">list of assemblies to process</param>
        public static void CreatePlaceHolders(DirectoryInfo di, List<string> assemblies)
        {
            FileInfo[] files = di.GetFiles();
            foreach(FileInfo file in files)
            {
                // Delete all existing placeholder files found.
                if (file.Name.EndsWith(PLACEHOLDER_FILE_EXTENSION))
                {
                    File.Delete(file.FullName);
                }

                if (assemblies.Exists(s => String.Compare(s, file.Name, true) == 0))
                {
                    File.WriteAllText(file.FullName + PLACEHOLDER_FILE_EXTENSION,
                                                                  AssemblyName.GetAssemblyName(file.FullName).FullName);
                    try
                    {
                        // delete the actual file, because otherwise duplicate tag error generation would stop the zipping done at the end of PublishWizard. 
                        File.Delete(file.FullName);
                    }
                    catch
                    {
                        // Use ShowErrorMessageFmt because the file name may contain a percent character
                        Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(Resources.PublishErrorTitle, Resources.PublishErrorCouldNotDeleteDLL, file.FullName);
                    }
                }
            }
            DirectoryInfo[] dirs = di.GetDirectories();
            foreach(DirectoryInfo dir in dirs)
            {
                CreatePlaceHolders(dir, assemblies);
            }

        }
    }
}
