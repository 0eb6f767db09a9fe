using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using TT.Classes;

namespace TT
{
    /// <summary>
    /// Interaction logic for DBPrefTab.xaml
    /// </summary>
    public partial class DBPrefTab : UserControl
    {
        #region Member variables & Properties

        public static RoutedCommand Refresh = new RoutedCommand();

        DatabaseConfiguration _dc;

        void setSQLVisibility(bool sqlMode)
        {
            if (spSQLcontrols != null)
            {
                Visibility newVisibility = (sqlMode) ? Visibility.Visible : Visibility.Hidden;
                spSQLcontrols.Visibility = newVisibility;
            }
        }

        void EnableTestButton()
        {
            // Testing needs a chosen server; with no selection the index is -1 and the button
            // stays disabled.
            if (cbDataSource.SelectedIndex >= 0)
                btnTestConnection.IsEnabled = true;
            else
                btnTestConnection.IsEnabled = false;
        }

        #endregion

        public DBPrefTab()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads Database config from the Database Manager and updates the UI
        /// </summary>
        public void LoadTab()
        {
            _dc = Singleton<DatabaseManager>.Instance.DatabaseConfiguration;

            // Get a reference to the object data provider  defined in XAML
            ObjectDataProvider provider = (ObjectDataProvider)FindResource(TT.Properties.Resources.DB_ODP_DATABASECONFIGURATION);

            // Now force the ODP to query new obejcts.
            provider.ObjectInstance = null;
            // Clearing ObjectInstance first makes the provider refresh even when the manager hands
            // back the same configuration object, so bindings pick up values changed in place.
            provider.ObjectInstance = _dc;

            // The password has to be copied in by hand because a PasswordBox's Password cannot be
            // data bound like the other fields.
            tbPassword.Password = _dc.SQLPassword;
            EnableTestButton();
            // This asks WPF to re-run Refresh_CanExecute now, which also re-enables the server
            // list and resets the refresh button text once a reload finishes.
            CommandManager.InvalidateRequerySuggested();

        }

        #region UI events

        /// <summary>
        /// Tests the connection to the sql server instance
        /// </summary>
        private void btnTestConnection_Click(object sender, RoutedEventArgs e)
        {
            bool connectionFailure;
            // The test connects to the master database, so it checks only the server and login
            // settings, not any particular application database.
            bool isConnected = Singleton<DatabaseManager>.Instance.TestConnectionString(out connectionFailure, TT.Properties.Resources.DB_DB_MASTER);

            string resultTitle = TT.Properties.Resources.DB_RESULT_TESTTITLE;
            string resultMsg = String.Format(TT.Properties.Resources.DB_RESULT_TESTCONNECTION, (isConnected) ? TT.Properties.Resources.DB_RESULT_TESTCONNECTION_SUCCESS : TT.Properties.Resources.DB_RESULT_TESTCONNECTION_FAIL);

            MessageDialog dialog = new MessageDialog(resultTitle, resultMsg) {Owner = Application.Current.MainWindow};
            dialog.ShowDialog();
        }

        /// <summary>
        /// SelectionChanged event for cbAuthenticationMethod. Controls the visibility of SQL Security controls.
        /// </summary>
        private void cbAuthenticationMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection can briefly be empty while the item list is being rebound; nothing is
            // changed in that case.
            if (cbAuthenticationMethod.SelectedIndex < 0) return;
            AuthenticationMethod am = (AuthenticationMethod)cbAuthenticationMethod.SelectedItem;
            bool sqlMode = ( am == TT.Classes.AuthenticationMethod.SQLServer );
            setSQLVisibility(sqlMode);
        }
        
        /// <summary>
        /// PasswordChanged event for the SQL security password field. Synchronizes the TextBox to the datacontext.
        /// </summary>
        private void tbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox pb = sender as PasswordBox;
            // This runs as soon as the password is assigned in LoadTab, so _dc must already be set
            // before the box is first filled.
            _dc.SQLPassword = pb.Password;
        }

        private void cbDataSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableTestButton();
        }
        
        /// <summary>
        /// RoutedCommand click event for Refreshing the database server names.
        /// </summary>
        private void btnRefresh_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // pass this tab's LoadTab method to the mgr so it can ask the form 
            // to refresh when it's done async loading the datasource list.
            Singleton<DatabaseManager>.Instance.RefreshDataSources(new LoadTabDelegate(LoadTab));
        }

        /// <summary>
        /// RoutedCommand CanExecute event for Refreshing the database server names.
        /// </summary>
        private void Refresh_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabling the server list and the button caption both follow CanRefresh, so while a
            // refresh runs the list is locked and the button reads the "refreshing" text with an
            // ellipsis.
            e.CanExecute = Singleton<DatabaseManager>.Instance.CanRefresh() ;
            cbDataSource.IsEnabled = e.CanExecute;
            this.btnRefresh.Content = (e.CanExecute) ? TT.Properties.Resources.dbbtnRefresh_Content : String.Format("{0}...", TT.Properties.Resources.dbbtnRefreshing_Content);
        }

        #endregion

    }
    
}
