using System;
using System.IO;

namespace TT
{
    /// <summary>
    /// Represents a Start Point available to the user.
    /// A Start Point is a particular breakpoint.
    /// </summary>
    public class StartPoint
    {
        /// <summary>
        /// Gets or sets the folder containing the code for this start point, which is a subfolder beneath
        /// the root code folder.
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// Gets or sets the name of the solution for this launch.
        /// </summary>
        public string SolutionName { get; set; }

        /// <summary>
        /// Gets or sets the name of the file to open once the solution loads.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets the full path to the copied solution file name
        /// </summary>
        public string FullSolutionFileName { get { return Path.Combine(CopiedToBaseFolder, SolutionName); } }

        /// <summary>
        /// Gets the full path to the copied code file
        /// </summary>
        public string FullCodeFileName { get { return Path.Combine(CopiedToBaseFolder, FileName); } }

        /// <summary>
        /// Gets or sets the number of the line on which to position the cursor once
        /// the code file is open in Visual Studio.
        /// </summary>
        public int LineNo { get; set; }

        /// <summary>
        /// Gets or sets the name of the file that shows a preview image of what the solution should look like at this breakpoint. The file
        /// os stored in a subfolder of the codemanager BaseFolder, found as stored in <see cref="CodeManager.PreviewFolder"/>
        /// </summary>
        public string PreviewImageFileName { get; set; }

        /// <summary>
        /// Gets the full path to the preview image, found in the codemanager's preview folder together with the 
        /// PreviewImageFileName.
        /// </summary>
        public string FullPreviewImageFileName { get { return Path.Combine(this.SessionManager.BaseFolder, Path.Combine(CodeManager.PreviewFolder, PreviewImageFileName)); } }

        /// <summary>
        /// Gets the session manager that made this Start Point
        /// </summary>
        public ISessionManager SessionManager { get; set; }

        /// <summary>
        /// Gets the code manager that was used to start the solution. The launches, start points and code folder are found in this object.
        /// </summary>
        public ICodeManager CodeManager { get; set; }

        /// <summary>
        /// Gets or sets the path of the base folder into which the code for this launch has been copied. You use this with <see cref="Folder"/>
        /// to find the actual folder for this Start point
        /// </summary>
        public string CopiedToBaseFolder { get; set; }

        /// <summary>
        /// Gets the base folder where the code is stored for this start point
        /// </summary>
        public string OriginalBaseFolder { get { return Path.Combine(this.CodeManager.CodeFolderPath, Folder) + Path.DirectorySeparatorChar; } }

        /// <summary>
        /// Gets or sets the programming language used to write the code in this launch
        /// </summary>
        public ProgrammingLanguage Language { get; set; }

        /// <summary>
        /// Gets or sets the Visual Studio version used for this launch
        /// </summary>
        public VisualStudioVersion VSVersion { get; set; }

        /// <summary>
        /// Gets a tooltip to put on the toolbar button
        /// </summary>
        public string ToolTip { get { return string.Format(TT.Properties.Resources.LaunchTooltip, this.Language.GetLanguageName(), this.SolutionName, this.VSVersion.GetVersionName(), this.FileName, this.LineNo); } }

        /// <summary>
        /// Checks the source folder under the code manager's code folder, not the copied one, and
        /// reports the missing path as an error.
        /// </summary>
        public bool ValidateOriginalDirectoryExists()
        {
            // is there now an error?
            if (!System.IO.Directory.Exists(this.OriginalBaseFolder))
            {
                Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(TT.Properties.Resources.ErrorLoadingSolution, TT.Properties.Resources.DirectoryDoesNotExist, this.OriginalBaseFolder);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only warns and returns false; the elapsed time is shown in whole seconds ("F0"), so 2.6
        /// seconds appears as 3.
        /// </summary>
        public bool ValidatePathStructure(TimeSpan ts)
        {
            // Expected prefix is version code then language code joined by the platform separator,
            // so a folder under a different version or language fails the check.
            string folderCheck = System.IO.Path.Combine(this.VSVersion.GetVersionCode(), this.Language.GetLanguageCode());

            // does the folder make sense?
            if (!this.Folder.StartsWith(folderCheck))
            {
                Singleton<FeedbackManager>.Instance.ShowWarningMessageFmt(TT.Properties.Resources.WarningCodeFolderTitle, TT.Properties.Resources.WarningCodeFolderSeemsWrong, this.Folder, ts.TotalSeconds.ToString("F0"), this.Language.GetLanguageName(), this.VSVersion.GetVersionName(), folderCheck);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first missing file, so only one error is
        /// shown per call.
        /// </summary>
        public bool ValidateFilesExist()
        {
            // does solution exist?
            if (!System.IO.File.Exists(this.FullSolutionFileName))
            {
                // Paths here are built from CopiedToBaseFolder, so it must be set before this runs
                // or Path.Combine throws on null.
                Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(TT.Properties.Resources.ErrorLoadingSolution, TT.Properties.Resources.SolutionFileDoesNotExist, this.FullSolutionFileName);
                return false;
            }

            // does the code exist?
            if (!System.IO.File.Exists(this.FullCodeFileName))
            {
                Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(TT.Properties.Resources.ErrorLoadingSolution, TT.Properties.Resources.CodeFileDoesNotExist, this.FullCodeFileName);
                return false;
            }

            // does the preview image exist?
            if (!this.SessionManager.IsCompressed && !System.IO.File.Exists(this.FullPreviewImageFileName))
            {
                Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(TT.Properties.Resources.ErrorLoadingSolution, TT.Properties.Resources.PreviewImageDoesNotExist, this.FullPreviewImageFileName);
                return false;
            }

            return true;
        }
    }
}
