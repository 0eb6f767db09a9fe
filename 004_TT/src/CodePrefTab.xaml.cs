/*
 * Binds a shared user profile to the code-preferences panel, lists the installed Visual Studio
 * versions in a combo box, and lets the user pick a temp directory. LoadTab must run before the
 * directory button is used, because it sets the profile that the click handler reads and writes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TT.Properties;

namespace TT
{
    /// <summary>
    /// Interaction logic for CodePrefTab.xaml
    /// </summary>
    public partial class CodePrefTab : UserControl
    {
        // Member variables
        private UserProfile _profile;

        public CodePrefTab()
        {
            InitializeComponent();
        }

        public void LoadTab()
        {
            // The profile comes from the shared manager, so edits made here change the same
            // instance other code reads.
            _profile = Singleton<UserProfileManager>.Instance.Profile;
            this.spCodePreferences.DataContext = _profile;

            LoadControls();
        }

        private void LoadControls()
        {
            if (VersionDetector.IsVS2005Installed())
            {
                cbVSVersion.Items.Add(VisualStudioVersion.VS2005);
            }

            if (VersionDetector.IsVS2008Installed())
            {
                cbVSVersion.Items.Add(VisualStudioVersion.VS2008);
            }
        }

        private void btnChooseDir_Click(object sender, RoutedEventArgs e)
        {
            string strDirName = FileUtils.ChooseDirectory(Properties.Resources.TitleChooseTempDirectory, _profile.TempDir);

            // A null or empty result from the chooser leaves both the tooltip and the stored
            // directory unchanged.
            if (!String.IsNullOrEmpty(strDirName))
            {
                btnChooseDir.ToolTip = strDirName;
                _profile.TempDir = strDirName;
            }

            btnChooseDir.Focus();
        }
    }
}
