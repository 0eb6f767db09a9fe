/*
 * Preferences window that edits the shared UserProfile in place while keeping a snapshot of it
 * built by reflection. Save is enabled only while the live profile differs from the snapshot in
 * the compared preference or database fields. Saving warns when the culture changed and then
 * persists the profile. Cancel copies every public property back from the snapshot. The snapshot
 * is taken before InitializeComponent and before the tabs load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TT.Properties;
using TT.Classes;
using System.Reflection;

namespace TT
{
    /// <summary>
    /// Interaction logic for PreferencesDialog.xaml
    /// </summary>
    public partial class PreferencesDialog : Window
    {
        public static RoutedCommand Cancel = new RoutedCommand();
        public static RoutedCommand Save = new RoutedCommand();

        /// <summary>
        /// Snapshot of the profile as it was when the dialog opened; _profile is the live profile
        /// held by UserProfileManager.
        /// </summary>
        private UserProfile _originalProfile;
        private UserProfile _profile;
        private DatabaseConfiguration _databaseconfig;

        public PreferencesDialog()
        {
            //Copy our profile data, should the user ever want to cancel back to previous settings
            CopyProfileData();

            InitializeComponent();

            tabCode.LoadTab();
            tabTrainer.LoadTab();
            tabDB.LoadTab();
            tabUpdates.LoadTab(this);
            Singleton<DatabaseManager>.Instance.CheckIfRefreshIsOccurring(new LoadTabDelegate(tabDB.LoadTab));
        }

        #region Commands

        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog; the revert below still
            // runs inside this handler.
            DialogResult = false;
            //Revert to the original values
            Type t = _profile.GetType();
            foreach (PropertyInfo propInfo in t.GetProperties())
            {
                // Reference-typed properties get the snapshot's object back. The live profile
                // therefore ends up holding the separate DatabaseConfiguration copy made in
                // CopyProfileData.
                propInfo.SetValue(_profile, propInfo.GetValue(_originalProfile, null), null);
            }
        }

        private void Cancel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The culture warning is shown only when the culture changed, and before the profile
            // is saved.
            if (_profile.SelectedCulture != _originalProfile.SelectedCulture)
            {
                CultureChanged();
            }

            Singleton<UserProfileManager>.Instance.SaveProfile();
            DialogResult = true;
        }

        private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save stays disabled until a preference or one of the four database fields differs
            // from the snapshot.
            e.CanExecute = PrefsHasChanged() || databaseHasChanged();
        }

        private void CultureChanged()
        {
            MessageDialog md = new MessageDialog(Properties.Resources.WarningCultureChanged,
                                                 Properties.Resources.WarningCultureWillChangeAfterTrainerRestart);
            md.Owner = Window.GetWindow(this);
            md.ShowDialog();
        }

        #endregion

        #region Helpers

        private bool PrefsHasChanged()
        {
            // PreferredLanguage and PreferredVSVersion are compared through their codes; fields
            // not listed here never enable Save.
            return _profile.TempDir != _originalProfile.TempDir ||
                _profile.PreferredLanguage.GetLanguageCode() != _originalProfile.PreferredLanguage.GetLanguageCode() ||
                _profile.PreferredVSVersion.GetVersionCode() != _originalProfile.PreferredVSVersion.GetVersionCode() ||
                _profile.TransparentMode != _originalProfile.TransparentMode ||
                _profile.ReuseVSInstance != _originalProfile.ReuseVSInstance ||
                _profile.CloseVSOnShutdown != _originalProfile.CloseVSOnShutdown ||
                _profile.DeleteTempFilesOnShutdown != _originalProfile.DeleteTempFilesOnShutdown ||
                _profile.WarnBeforeDeletingTempFiles != _originalProfile.WarnBeforeDeletingTempFiles ||
                _profile.TopMost != _originalProfile.TopMost ||
                _profile.AutoUpdate != _originalProfile.AutoUpdate ||
                _profile.PromptForDownloads != _originalProfile.PromptForDownloads ||
                _profile.SelectedCulture != _originalProfile.SelectedCulture;
        }

        private bool databaseHasChanged()
        {
            DatabaseConfiguration profileconfig = _profile.DatabaseConfiguration;
            DatabaseConfiguration originalconfig = _originalProfile.DatabaseConfiguration;

            return profileconfig.AuthenticationMethod != originalconfig.AuthenticationMethod ||
                profileconfig.DataSource != originalconfig.DataSource ||
                profileconfig.SQLUsername != originalconfig.SQLUsername ||
                profileconfig.SQLPassword != originalconfig.SQLPassword;
        }

        private void CopyProfileData()
        {
            _profile = Singleton<UserProfileManager>.Instance.Profile;

            //Create new copy of the userprofile
            _originalProfile = new UserProfile();
            _databaseconfig = new DatabaseConfiguration();

            //Copy the current user profile to our backup copy
            Type t = _profile.GetType();
            // This is a shallow copy. Each public property of UserProfile must be writable or
            // SetValue throws, and reference-typed values are shared with the live profile.
            foreach (PropertyInfo propInfo in t.GetProperties())
            {
                propInfo.SetValue(_originalProfile, propInfo.GetValue(_profile, null), null);
            }

            // DatabaseConfiguration gets a fresh object filled property by property, so edits to
            // the live configuration's fields do not reach the snapshot that databaseHasChanged
            // compares against.
            _originalProfile.DatabaseConfiguration = _databaseconfig;
            Type t2 = _databaseconfig.GetType();
            foreach (PropertyInfo propInfo in t2.GetProperties())
            {
                propInfo.SetValue(_originalProfile.DatabaseConfiguration, propInfo.GetValue(_profile.DatabaseConfiguration, null), null);
            }
        }

        #endregion

        private void bdDrag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this handler's event guarantees; it
            // lets the user move the window by dragging this element.
            this.DragMove();
        }
    }
}
