namespace TT.Classes
{
    /// <summary>
    /// The database settings kept in the user profile.
    /// </summary>
    public class DatabaseConfiguration
    {
        public DBServerType DBServerType { get; set; }
        public AuthenticationMethod AuthenticationMethod { get; set; }
        public string DataSource { get; set; }
        public string SQLUsername { get; set; }
        public string SQLPassword { get; set; }

        /// <summary>
        /// The SQL Server instances found on the network, offered on the database tab; not saved.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public System.Collections.Generic.List<string> DataSources { get; set; }
    }
}
