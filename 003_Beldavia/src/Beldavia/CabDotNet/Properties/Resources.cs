/*
 * Looks up the cabinet library's message strings by name through one ResourceManager, using
 * Culture when it is set; the cabinet reader formats its not-a-cabinet and unsupported-compression
 * errors from these strings.
 */
namespace Beldavia.CabDotNet.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public class Resources {
        
        private static global::System.Resources.ResourceManager _resourceManager;
        
        internal Resources() {
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is created on the first read of any string property, and later reads
                // reuse it.
                if (object.ReferenceEquals(_resourceManager, null)) {
                    _resourceManager = new global::System.Resources.ResourceManager("Beldavia.CabDotNet.Properties.Resources", typeof(Resources).Assembly);
                }
                return _resourceManager;
            }
        }
        
        /// <summary>
        /// Null means the current UI culture, because ResourceManager.GetString falls back to it
        /// when given a null culture.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }
        
        /// <summary>
        /// Each of these properties returns null when the resource set has no entry of that name.
        /// </summary>
        public static string CantCreateCABFile {
            get { return ResourceManager.GetString("CantCreateCABFile", Culture); }
        }
        
        public static string DirectoryNotFound {
            get { return ResourceManager.GetString("DirectoryNotFound", Culture); }
        }
        
        public static string NotACabinet {
            get { return ResourceManager.GetString("NotACabinet", Culture); }
        }
        
        public static string UnsupportedCompression {
            get { return ResourceManager.GetString("UnsupportedCompression", Culture); }
        }
    }
}
