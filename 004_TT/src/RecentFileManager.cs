using System.Collections.Generic;
using System.Windows;

namespace TT
{
    public class RecentFileManager
    {
        private UserProfile _profile = null;
        private RecentFiles _ucRecent = null;
        private TTMain _mainWindow = null;

        public RecentFileManager()
        {
            _profile = Singleton<UserProfileManager>.Instance.Profile;
        }

        /// <summary>
        /// Bind the Files to listbox
        /// </summary>
        private void BindData()
        {
            // Clearing ItemsSource first forces the list box to rebind even when the same Values
            // collection is assigned again.
            _ucRecent.lbRecentFiles.ItemsSource = null;
            _ucRecent.lbRecentFiles.ItemsSource = _profile.RecentFiles.Values;
       }

        /// <summary>
        /// Loads the selected file
        /// </summary>
        private void LoadFile()
        {
            if (_ucRecent.lbRecentFiles.SelectedItem != null)
            {
                RecentFile rf = (RecentFile)_ucRecent.lbRecentFiles.SelectedItem;
                _mainWindow.LoadSession(rf.FileName);
            }
        }

        /// <summary>
        /// Loads only when a mouse-up follows a press on the list, then detaches itself so the next
        /// load needs a fresh press.
        /// </summary>
        private void _lbRecentFiles_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LoadFile();
            _ucRecent.lbRecentFiles.MouseUp -= _lbRecentFiles_MouseUp;
        }

        private void _lbRecentFiles_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Subscribed on each preview mouse-down and removed on the following mouse-up, so a
            // release alone never loads a file; a press whose mouse-up the list never saw leaves
            // no second subscription behind.
            _ucRecent.lbRecentFiles.MouseUp -= _lbRecentFiles_MouseUp;
            _ucRecent.lbRecentFiles.MouseUp += _lbRecentFiles_MouseUp;
        }

        public void Init(TTMain mainWindow, RecentFiles ucRecent)
        {
            _ucRecent = ucRecent;
            _mainWindow = mainWindow;
            BindData();

            _ucRecent.lbRecentFiles.PreviewMouseDown += _lbRecentFiles_MouseDown;
        }

        public void AddRecentFile(RecentFile rfd)
        {
            // Relies on the RecentFiles indexer returning null for an unknown file name rather
            // than throwing.
            RecentFile existingRF = _profile.RecentFiles[rfd.FileName];
            // A duplicate file name keeps the existing entry; the list is still rebound.
            if (existingRF == null) //Do not add if it already exists
            {
                _profile.RecentFiles.Add(rfd.FileName, rfd);
            }
            BindData();
        }

        /// <summary>
        /// Rebinds only when the file name was present; an unknown name changes nothing.
        /// </summary>
        public void RemoveRecentFile(string fileName)
        {
            RecentFile existingRF = _profile.RecentFiles[fileName];
            if (existingRF != null)
            {
                _profile.RecentFiles.Remove(fileName);
                BindData();
            }
        }
    }
}
