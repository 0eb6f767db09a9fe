using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace TT
{
    /// <summary>
    /// Interaction logic for UpdatePrefTab.xaml
    /// </summary>
    public partial class UpdatePrefTab : UserControl
    {
        AUManager _aum;
        UserProfile _profile;
        PreferencesDialog pdialog;

        #region Constructor
        public UpdatePrefTab()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Loads the pane and binds it to the profile data
        /// </summary>
        /// <param name="pd">prefrences dialog parent</param>
        public void LoadTab(PreferencesDialog pd)
        {
            // Kept for the update button, which closes this dialog; LoadTab must run before any
            // click.
            this.pdialog = pd;
            _profile = Singleton<UserProfileManager>.Instance.Profile;

            // bind tab props
            this.spUpdatePreferences.DataContext = _profile;
        }

        #endregion

        #region Event Handlers
        private void btnCheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            // Instances are fetched on click rather than at load.
            _aum = Singleton<AUManager>.Instance;

            // Playback is paused before the check starts and the dialog closes, so nothing keeps
            // playing behind the update.
            Singleton<StoryBoardManager>.Instance.Pause();
            _aum.StartUpdateCheck();
            this.pdialog.Close();
        }
        #endregion
    }
}
