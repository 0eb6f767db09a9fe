using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Input;
using TT.Classes;

namespace TT
{
    /// <summary>
    /// The database settings of the profile: lists the SQL Server instances on the network and
    /// tests a connection built from the settings.
    /// </summary>
    public class DatabaseManager
    {
        private bool _refreshing;
        private LoadTabDelegate _loadTab;

        public DatabaseConfiguration DatabaseConfiguration
        {
            get { return Singleton<UserProfileManager>.Instance.Profile.DatabaseConfiguration; }
        }

        public bool CanRefresh()
        {
            return !_refreshing;
        }

        /// <summary>
        /// Lists the SQL Server instances in the background; when done the list goes to the
        /// configuration's DataSources and loadTab, if any, runs on the UI thread.
        /// </summary>
        public void RefreshDataSources(LoadTabDelegate loadTab)
        {
            _loadTab = loadTab;
            if (_refreshing)
            {
                return;
            }
            _refreshing = true;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                DataTable servers = SqlDataSourceEnumerator.Instance.GetDataSources();
                e.Result = servers.Rows.Cast<DataRow>()
                    .Select(row => row.IsNull("InstanceName") || (string)row["InstanceName"] == string.Empty
                        ? (string)row["ServerName"] : (string)row["ServerName"] + "\\" + (string)row["InstanceName"])
                    .OrderBy(name => name).ToList();
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                _refreshing = false;
                DatabaseConfiguration.DataSources = e.Error == null ? (List<string>)e.Result : new List<string>();
                if (!string.IsNullOrEmpty(DatabaseConfiguration.DataSource) && !DatabaseConfiguration.DataSources.contains(DatabaseConfiguration.DataSource))
                {
                    DatabaseConfiguration.DataSources.Insert(0, DatabaseConfiguration.DataSource);
                }
                CommandManager.InvalidateRequerySuggested();
                LoadTabDelegate callback = _loadTab;
                _loadTab = null;
                if (callback != null)
                {
                    callback();
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// While a refresh runs, loadTab is kept to be called when it ends.
        /// </summary>
        public void CheckIfRefreshIsOccurring(LoadTabDelegate loadTab)
        {
            if (_refreshing)
            {
                _loadTab = loadTab;
            }
        }

        /// <summary>
        /// Opens a connection to database with the configured server and login; connectionFailure
        /// tells that the server could not be reached or refused the login.
        /// </summary>
        public bool TestConnectionString(out bool connectionFailure, string database)
        {
            DatabaseConfiguration dc = DatabaseConfiguration;
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder()
            {
                DataSource = dc.DataSource,
                InitialCatalog = database,
                IntegratedSecurity = dc.AuthenticationMethod == AuthenticationMethod.WindowsIntegrated,
                ConnectTimeout = 15
            };
            if (!builder.IntegratedSecurity)
            {
                builder.UserID = dc.SQLUsername;
                builder.Password = dc.SQLPassword;
            }
            try
            {
                using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
                {
                    connection.Open();
                }
                connectionFailure = false;
                return true;
            }
            catch (SqlException)
            {
                connectionFailure = true;
                return false;
            }
            catch (System.ArgumentException)
            {
                connectionFailure = true;
                return false;
            }
        }
    }
}
