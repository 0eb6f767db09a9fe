/*
 * Persists a UserProfile as XML in Preferences.xml, inside a folder named after the application
 * under the user's Personal folder. Profile loads it lazily on first access and falls back to a
 * default UserProfile when loading yields nothing. Loading asks SaveProfile for a file when none
 * exists and then deserializes it. Serialize and deserialize failures are reported through
 * FeedbackManager rather than thrown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;
using TT.Classes;
using TT.Properties;

namespace TT
{
    /// <summary>
    /// This class manages the saving and loading of the Preferences.xml file
    /// </summary>
    public class UserProfileManager
    {
        #region Private Constants
        private const string PREFS_FILENAME = "Preferences.xml";
        #endregion

        #region Private Variables
        private UserProfile _profile;
        #endregion

        #region Public Properties
        public UserProfile Profile
        {
            get
            {
                // A missing or unreadable file leaves _profile null here, so the second check
                // substitutes a fresh UserProfile, whose constructor fills in the defaults.
                if (_profile == null)
                {
                    LoadProfile();
                }

                if (_profile == null)
                    _profile = new UserProfile();

                return _profile;
            }
        }

        public static string TTPrefsFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + Resources.AppName; }
        }

        private string TTPrefsFile
        {
            get { return TTPrefsFolder + Path.DirectorySeparatorChar + PREFS_FILENAME; }
        }

        #endregion

        #region Private Methods


        private void EnsureTTPrefsFolder()
        {
            string ttprefsfolder = TTPrefsFolder;
            if (!Directory.Exists(ttprefsfolder))
            {
                Directory.CreateDirectory(ttprefsfolder);
            }
        }

        #endregion


        #region Saving and Loading

        public void SaveProfile()
        {
            EnsureTTPrefsFolder();

            if (_profile != null)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UserProfile));
                // The writer opens with append false, so any existing file is truncated and the
                // file is created before Serialize runs, even if Serialize then fails.
                using (StreamWriter sw = new StreamWriter(TTPrefsFile, false))
                {
                    try
                    {
                        serializer.Serialize(sw, _profile);
                    }
                    catch (Exception ex)
                    {
                        Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(Resources.ErrorSavingUserProfileTitle, Resources.ErrorSavingUserProfileText, ex.Message);
                    }
                }
            }
        }

        private UserProfile LoadProfile()
        {
            EnsureTTPrefsFolder();

            // When Profile triggers the load, _profile is still null, so SaveProfile writes
            // nothing and the second File.Exists check decides whether any file is read.
            if (!File.Exists(TTPrefsFile))
                SaveProfile();

            if (File.Exists(TTPrefsFile))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UserProfile));
                using (FileStream fs = new FileStream(TTPrefsFile, FileMode.Open))
                {
                    try
                    {
                        // On failure _profile keeps its prior value, which is null when the call
                        // comes from Profile.
                        _profile = (UserProfile)serializer.Deserialize(fs);
                    }
                    catch (Exception ex)
                    {
                        Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(Resources.ErrorLoadingUserProfileTitle, Resources.ErrorLoadingUserProfileText, ex.Message);
                    }

                }
            }

            return _profile;
        }

        #endregion
    }
}
