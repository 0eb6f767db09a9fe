namespace TT.ServiceReference1 {
    using System.Runtime.Serialization;
    
    /// <summary>
    /// A component that the update service offers, with its versions and how it is installed.
    /// </summary>
    [DataContract]
    public class TrainerComponent {
        
        [DataMember]
        public string Name { get; set; }
        
        [DataMember]
        public ComponentVersion[] Versions { get; set; }
        
        /// <summary>
        /// "bootstrap" for components that BootStrapUtility.exe installs after TT has closed.
        /// </summary>
        [DataMember]
        public string Installer { get; set; }
        
        /// <summary>
        /// The folder below the application folder to install into; "(root)" is the application folder.
        /// </summary>
        [DataMember]
        public string ClientLocation { get; set; }
        
        /// <summary>
        /// One of UpdateManager's ACTION_ names, or any other value to unpack over the destination.
        /// </summary>
        [DataMember]
        public string Action { get; set; }
        
        [DataMember]
        public bool IsOptional { get; set; }
    }
    
    [DataContract]
    public class ComponentVersion {
        
        [DataMember]
        public string VersionNo { get; set; }
        
        [DataMember]
        public string FileName { get; set; }
    }
}
