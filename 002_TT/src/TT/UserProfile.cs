using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;
using TT.Classes;
using TT.Properties;

namespace TT
{
    /// <summary>
    /// Serialized with XmlSerializer, so it needs a public parameterless constructor and public
    /// read-write properties for every saved value.
    /// </summary>
    public class UserProfile
    {
        /// <summary>
        /// Folder where trainer solution is unpacked
        /// </summary>
        public string TempDir { get; set; }

        /// <summary>
        /// Remembers the last on of which language we have been using
        /// </summary>
        public ProgrammingLanguage PreferredLanguage { get; set; }

        /// <summary>
        /// Remember the last one of VS2005 or VS2008 we have been using
        /// </summary>
        public VisualStudioVersion PreferredVSVersion { get; set; }

        /// <summary>
        /// Invert sytax high lights colors
        /// </summary>
        public bool TransparentMode { get; set; }

        /// <summary>
        /// Use already opened instance of Visual Studio
        /// </summary>
        public bool ReuseVSInstance { get; set; }

        /// <summary>
        /// Close Visual Studio instance on exit
        /// </summary>
        public bool CloseVSOnShutdown { get; set; }

        /// <summary>
        /// Remove temp files on exit
        /// </summary>
        public bool DeleteTempFilesOnShutdown { get; set; }

        public bool WarnBeforeDeletingTempFiles { get; set; }

        /// <summary>
        /// Recent files used
        /// </summary>
        public MRU<string, RecentFile> RecentFiles { get; set; }

        /// <summary>
        /// Number of launches
        /// </summary>
        public int LaunchCount { get; set; }

        /// <summary>
        /// Remember if the window loctaion has been saved.
        /// </summary>
        public bool StateSaved { get; set; }

        /// <summary>
        /// Saved size of our mainform
        /// </summary>
        public double FormLeft { get; set; }
        public double FormTop { get; set; }
        public double FormWidth { get; set; }
        public double FormHeight { get; set; }

        /// <summary>
        /// Backing field so a value is kept even when no WPF application is running, for example
        /// during deserialization.
        /// </summary>
        private bool topmost = false;

        /// <summary>
        /// Saved the topmost state.
        /// </summary>
        public bool TopMost
        {
            get
            {
                return topmost;
            }
            set
            {
                // Setting the value also applies it at once to the main window when one exists.
                if (System.Windows.Application.Current != null)
                {
                    if (System.Windows.Application.Current.MainWindow != null)
                        System.Windows.Application.Current.MainWindow.Topmost = value;

                    topmost = value;
                }
                else
                    topmost = value;
            }
        }

        /// <summary>
        /// Remember the current state of our window
        /// </summary>
        public TrainerWindowState WindowState { get; set; }

        /// <summary>
        /// Database Information
        /// </summary>
        public TT.Classes.DatabaseConfiguration DatabaseConfiguration { get; set; }

        public bool AutoUpdate { get; set; }

        public string LastUpdate { get; set; }

        public bool PromptForDownloads { get; set; }

        private string selectedCulture;
        public string SelectedCulture
        {
            get { return selectedCulture; }
            // Accepts only names of cultures known to .NET; anything else, including null, is
            // stored as an empty string. The empty name of the invariant culture matches as well.
            set
            {
                // Builds the full culture list on every assignment, including each time the
                // profile is deserialized.
                var availableCultureInfos = CultureInfo.GetCultures(CultureTypes.AllCultures);

                bool foundCulture = false;

                foreach (CultureInfo item in availableCultureInfos)
                {
                    if (item.Name == value)
                    {
                        foundCulture = true;
                        break;
                    }
                }

                if (foundCulture)
                    selectedCulture = value;
                else
                    selectedCulture = string.Empty;
            }
        }

        /// <summary>
        /// XmlSerializer calls this before applying saved values, so any value missing from the
        /// file keeps its default.
        /// </summary>
        public UserProfile()
        {
            SetDefaults();
        }

        private void SetDefaults()
        {
            this.PreferredLanguage = ProgrammingLanguage.CS;

            // Prefers VS2008 whenever it is installed, otherwise falls back to VS2005.
            if (VersionDetector.IsVS2008Installed())
            {
                this.PreferredVSVersion = VisualStudioVersion.VS2008;
            }
            else
            {
                this.PreferredVSVersion = VisualStudioVersion.VS2005;
            }


            this.TempDir = Path.GetTempPath() + Resources.AppName;
            this.TransparentMode = false;

            this.ReuseVSInstance = false;
            this.CloseVSOnShutdown = false;
            this.DeleteTempFilesOnShutdown = true;
            this.WarnBeforeDeletingTempFiles = true;

            this.RecentFiles = new MRU<string, RecentFile>();
            this.LaunchCount = 0;

            this.StateSaved = false;

            // -1 marks a size or position that has not been recorded; StateSaved decides whether
            // these values are used.
            this.FormLeft = -1;
            this.FormTop = -1;
            this.FormWidth = -1;
            this.FormHeight = -1;
            this.TopMost = false;

            this.WindowState = TrainerWindowState.Normal;

            this.DatabaseConfiguration = new TT.Classes.DatabaseConfiguration()
            {
                DBServerType = TT.Classes.DBServerType.LocalSQLExpress,
                AuthenticationMethod = TT.Classes.AuthenticationMethod.WindowsIntegrated,
                DataSource = @"(local)\SQLEXPRESS",
                SQLUsername = string.Empty,
                SQLPassword = string.Empty
            };

            this.AutoUpdate = true;
            // Two-digit month, two-digit day and year are joined without separators, so 1 December
            // 2009 gives "12012009" and 11 February 2009 "02112009".
            this.LastUpdate = DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + DateTime.Now.Year.ToString();
            this.PromptForDownloads = true;
            this.SelectedCulture = "de-DE";
        }

        /// <summary>
        /// Saves the user profile window w.
        /// </summary>
        /// <param name="w"></param>
        public void SaveWindowState(Window w)
        {
            // ActualWidth and ActualHeight hold the rendered size, which Width and Height may not
            // hold when the window sizes itself.
            StateSaved = true;
            FormLeft = w.Left;
            FormTop = w.Top;
            FormWidth = w.ActualWidth;
            FormHeight = w.ActualHeight;

            TopMost = w.Topmost;
        }

        /// <summary>
        /// Restores the user profile window as w.
        /// </summary>
        /// <param name="w"></param>
        public void RestoreWindowState(Window w)
        {
            // Before the first save, the window keeps its own placement and that placement is
            // recorded instead.
            if (StateSaved)
            {
                // check that the loaction is still visible on the screen
                if (Screen.AllScreens.Any(scr => scr.Bounds.Contains((int)this.FormLeft, (int)this.FormTop)))
                {
                    w.Left = FormLeft;
                    w.Top = FormTop;
                }
                w.Width = FormWidth;
                w.Height = FormHeight;
            }
            else
            {
                SaveWindowState(w);
            }

            w.Topmost = TopMost;
        }
    }
}
