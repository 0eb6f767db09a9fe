// Stand-in for the metadata editor of Authoring.dll, TT's authoring component, which cannot be
// had: it edits a copy of the session header and writes it back on Save.
using System.IO;
using System.Windows;
using Microsoft.Win32;
using TT;

namespace Authoring
{
    public partial class InfoWindow : Window, IInfoWindow
    {
        private ISessionManager _sessionManager;
        private SessionHeader _copy;

        public InfoWindow()
        {
            InitializeComponent();
        }

        public IVideoManager VideoManager { get; set; }

        public ISessionManager SessionManager
        {
            get { return _sessionManager; }
            set
            {
                _sessionManager = value;
                SessionHeader header = value.Header;
                _copy = new SessionHeader()
                {
                    Title = header.Title, Description = header.Description, Author = header.Author, Company = header.Company,
                    Email = header.Email, Date = header.Date, Version = header.Version, Languages = header.Languages,
                    VSVersions = header.VSVersions, Components = header.Components, Video = header.Video
                };
                _copy.Duration.Value = header.Duration.Value;
                grdHeader.DataContext = _copy;
            }
        }

        /// <summary>
        /// A video inside the session folder is kept relative to it.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog() { Filter = TT.Properties.Resources.VideoFilesText, InitialDirectory = _sessionManager.BaseFolder };
            if (dialog.ShowDialog(this) == true)
            {
                string baseFolder = _sessionManager.BaseFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                _copy.Video = dialog.FileName.StartsWith(baseFolder) ? dialog.FileName.Substring(baseFolder.Length) : dialog.FileName;
                grdHeader.DataContext = null;
                grdHeader.DataContext = _copy;
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Enter presses this default button without moving the focus, so the text box being
            // typed in is committed by taking the focus from it.
            ((UIElement)sender).Focus();
            SessionHeader header = _sessionManager.Header;
            header.Title = _copy.Title;
            header.Description = _copy.Description;
            header.Author = _copy.Author;
            header.Company = _copy.Company;
            header.Email = _copy.Email;
            header.Date = _copy.Date;
            header.Version = _copy.Version;
            header.Languages = _copy.Languages;
            header.VSVersions = _copy.VSVersions;
            header.Components = _copy.Components;
            header.Duration.Value = _copy.Duration.Value;
            if (header.Video != _copy.Video)
            {
                header.Video = _copy.Video;
                VideoManager.FirstVideoFileName = string.IsNullOrEmpty(_copy.Video) ? null : Path.Combine(_sessionManager.BaseFolder, _copy.Video);
            }
            _sessionManager.UpdateInfo();
            DialogResult = true;
        }
    }
}
