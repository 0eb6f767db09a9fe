using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;
using TT.Classes;
using TT.Properties;

namespace TT
{
    /// <summary>
    /// This class provides help in goto the available Telerik resource pages
    /// </summary>
    public static class BrowserHelper
    {
        #region private const
        /// <summary>
        /// Each key names an entry in the appSettings section of the application configuration
        /// file; a missing entry makes the matching property return null.
        /// </summary>
        private const string KEY_TELERIKURL = "TelerikURL";
        private const string KEY_FALAFELURL = "FalafelURL";
        private const string KEY_VSEXPRESSURL = "VSExpressURL";
        private const string KEY_EXPECTEDAUTHORINGVERSION = "ExpectedAuthoringVersion";
        private const string KEY_AVAILABLECULTURES = "AvailableCultures";
        #endregion

        #region public properties

        /// <summary>
        ///  Return the url to the alternate Telerik download site
        /// </summary>
        public static string FalafelUrl
        {
            get { return ConfigurationManager.AppSettings[KEY_FALAFELURL]; }
        }

        /// <summary>
        /// Return the url to the Telerik download page
        /// </summary>
        public static string TelerikUrl
        {
            get { return ConfigurationManager.AppSettings[KEY_TELERIKURL]; }
        }

        /// <summary>
        /// Return the url to the VS Express download page.
        /// </summary>
        public static string VSExpressUrl
        {
            get { return ConfigurationManager.AppSettings[KEY_VSEXPRESSURL]; }
        }

        /// <summary>
        /// Does nothing for a null or empty url, so a missing config entry opens no browser and
        /// shows no error.
        /// </summary>
        public static void GotoURL(string url)
        {
            //start a new browser process and navigate it to the url
            if (!string.IsNullOrEmpty(url)) try
            {
                // The url is handed to the shell, which opens it in the user's default browser
                // rather than a fixed browser executable.
                new Process() { StartInfo = new ProcessStartInfo(url) }.Start();
            }
            catch (Exception ex)
            {
                // A failed launch is reported to the user instead of propagating to the caller.
                Singleton<FeedbackManager>.Instance.ShowException(Resources.BrowserError, Resources.BrowserException, ex); 
            }
        }
        #endregion


        /// <summary>
        /// General config for Trainer that will determine which version 
        /// of an Authoring dll can be loaded.
        /// </summary>
        public static string ExpectedAuthoringVersion
        {
            get { return ConfigurationManager.AppSettings[KEY_EXPECTEDAUTHORINGVERSION]; }
        }

        /// <summary>
        /// General configuration specifying available cultures.  This
        /// is used in determining resources for the apps.
        /// </summary>
        public static string AvailableCultures
        {
            get { return ConfigurationManager.AppSettings[KEY_AVAILABLECULTURES]; }
        }
    }
}
