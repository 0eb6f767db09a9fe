using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Win32;
using TT.Properties;

namespace TT
{
    /// <summary>
    /// Loads, saves and closes sessions. A session is a manifest (.ttml) in a folder that also
    /// holds its video, its code (Code) and its preview images (Preview), or a published .tts: the
    /// cabinet of such a folder, unpacked into a temporary folder to be played.
    /// The manifest is &lt;session&gt; with &lt;header&gt; (title, description, author, company, email, date,
    /// version, duration in seconds, languages, vsversions, components, video), &lt;toc&gt; (nested
    /// tocitem elements with title and offset), &lt;highlights&gt; (highlight elements with an offset
    /// and item elements with an optional url) and &lt;codeexamples&gt; (codeexample elements with an
    /// offset, a title and their startpoint elements).
    /// </summary>
    public class SessionManager : ISessionManager
    {
        public const string MANIFEST_EXTENSION = ".ttml";
        public const string COMPRESSED_EXTENSION = ".tts";
        private const string TEMP_PREFIX = "Session";

        private Info _info;
        private BackgroundWorker _bw;
        private bool _isLoading;
        private string _manifestFileName;
        private string _savedManifest;
        private SessionHeader _header = new SessionHeader();

        /// <summary>
        /// The loaded manifest, or null.
        /// </summary>
        public XElement Root { get; private set; }

        /// <summary>
        /// The file the user opened: the manifest, or the published .tts.
        /// </summary>
        public string CurrentFileName { get; private set; }

        /// <summary>
        /// The folder that holds the manifest: the session folder, or the temporary folder a .tts
        /// was unpacked into.
        /// </summary>
        public string BaseFolder { get; private set; }

        public bool IsCompressed { get; private set; }

        public bool IsSessionLoaded { get; private set; }

        /// <summary>
        /// The same object for the whole run, so that bindings to its Duration stay in place.
        /// </summary>
        public SessionHeader Header
        {
            get { return _header; }
            set { _header = value; }
        }

        public void Init(Info info)
        {
            _info = info;
        }

        /// <summary>
        /// True, after telling the user, while a session is being loaded.
        /// </summary>
        public bool CheckIsLoading()
        {
            if (_isLoading)
            {
                Singleton<FeedbackManager>.Instance.ShowWarningMessage(Resources.SessionAlreadyLoadingTitle, Resources.SessionAlreadyLoadingMessage);
            }
            return _isLoading;
        }

        /// <summary>
        /// Asks for a manifest or a published session; empty when the user cancels.
        /// </summary>
        public string ChooseFile()
        {
            OpenFileDialog dialog = new OpenFileDialog()
            {
                Filter = string.Format("{0}|*{1}|{2}|*{3}|{4}|*.*", Resources.TrainerFilesText, MANIFEST_EXTENSION,
                    Resources.CompressedTrainerFilesText, COMPRESSED_EXTENSION, Resources.AllFilesText),
                CheckFileExists = true
            };
            return dialog.ShowDialog(Application.Current.MainWindow) == true ? dialog.FileName : string.Empty;
        }

        /// <summary>
        /// Unpacks and reads the session on a worker thread, then hands its parts to the managers
        /// on the UI thread and tells the main window.
        /// </summary>
        public void Load(string fileName)
        {
            _isLoading = true;
            Singleton<ProgressManager>.Instance.ShowMessage(Resources.ProgressLoadingSession, false);
            _bw = new BackgroundWorker() { WorkerReportsProgress = true };
            _bw.DoWork += bw_DoWork;
            _bw.ProgressChanged += (sender, e) => Singleton<ProgressManager>.Instance.SetPercent(e.ProgressPercentage);
            _bw.RunWorkerCompleted += bw_RunWorkerCompleted;
            _bw.RunWorkerAsync(fileName);
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            string fileName = (string)e.Argument;
            bool compressed = string.Compare(Path.GetExtension(fileName), COMPRESSED_EXTENSION, true) == 0;
            string baseFolder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            string manifest = fileName;

            if (compressed)
            {
                Singleton<ProgressManager>.Instance.ShowMessage(Resources.ProgressUnpackingSession, true);
                baseFolder = FileUtils.GetTempDir(TEMP_PREFIX);
                try
                {
                    DeCABer decompressor = Singleton<CABManager>.Instance.Decompressor;
                    decompressor.CABFullFileName = fileName;
                    decompressor.DeCABWhole((BackgroundWorker)sender, e, baseFolder, true);
                }
                catch (Exception ex)
                {
                    throw new SessionLoadException(Resources.ErrorDecompressingCABFile, baseFolder, ex);
                }
                manifest = Directory.GetFiles(baseFolder, "*" + MANIFEST_EXTENSION).FirstOrDefault();
                if (manifest == null)
                {
                    throw new SessionLoadException(Resources.ErrorReadingManifestFromCABFile, baseFolder, null);
                }
            }

            XElement root;
            try
            {
                root = XElement.Load(manifest);
            }
            catch (Exception ex)
            {
                throw new SessionLoadException(Resources.ErrorReadingManifestFile, compressed ? baseFolder : null, ex);
            }
            if (root.Element("header") == null)
            {
                throw new SessionLoadException(Resources.InvalidManifestFile, compressed ? baseFolder : null, null);
            }

            CurrentFileName = fileName;
            _manifestFileName = manifest;
            BaseFolder = baseFolder;
            IsCompressed = compressed;
            e.Result = root;
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressManager pm = Singleton<ProgressManager>.Instance;
            _isLoading = false;
            if (e.Error != null)
            {
                pm.HideMessage();
                SessionLoadException failure = e.Error as SessionLoadException;
                if (failure != null && failure.TempFolder != null && Directory.Exists(failure.TempFolder))
                {
                    new DirectoryInfo(failure.TempFolder).DeleteAll(true);
                }
                Singleton<FeedbackManager>.Instance.ShowException(Resources.FileError, failure != null ? failure.Message : Resources.UnexpectedErrorOccurred, e.Error.InnerException ?? e.Error);
                return;
            }

            Root = (XElement)e.Result;
            ReadHeader(Root.Element("header"));
            _info.Update();

            pm.ChangeMessage(Resources.ProgressReadingTOC);
            Singleton<TOCManager>.Instance.Load(Root.Element("toc"));
            Singleton<HighlightManager>.Instance.Load(Root.Element("highlights"));
            pm.ChangeMessage(Resources.ProgressLoadingCodeExamples);
            Singleton<CodeManager>.Instance.Load(Root.Element("codeexamples"));

            pm.ChangeMessage(Resources.ProgressExtractingVideo);
            string video = _header.Video;
            if (!string.IsNullOrEmpty(video))
            {
                string videoFileName = Path.Combine(BaseFolder, video);
                if (File.Exists(videoFileName))
                {
                    Singleton<VideoManager>.Instance.FirstVideoFileName = videoFileName;
                }
                else
                {
                    Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(Resources.ErrorLoadingVideo, Resources.VideoFileDoesNotExist, videoFileName);
                }
            }

            pm.ChangeMessage(Resources.ProgressInitializingSB);
            Singleton<StoryBoardManager>.Instance.Load(Root);
            if (Singleton<AuthoringManager>.Instance.IsAuthoring)
            {
                Singleton<TimelineManager>.Instance.Load(Root);
            }

            _savedManifest = Root.ToString();
            IsSessionLoaded = true;
            ((TTMain)Application.Current.MainWindow).SessionLoadComplete(true);

            // Playback starts at once; the progress message stays until the video has begun.
            if (!Singleton<AuthoringManager>.Instance.IsAuthoring)
            {
                pm.ChangeMessage(Resources.ProgressStartingVideo);
                Singleton<StoryBoardManager>.Instance.Play();
            }
        }

        private void ReadHeader(XElement header)
        {
            _header.Title = (string)header.Element("title") ?? Resources.TitleNoTitleFound;
            _header.Description = (string)header.Element("description");
            _header.Author = (string)header.Element("author");
            _header.Company = (string)header.Element("company");
            _header.Email = (string)header.Element("email");
            _header.Date = (string)header.Element("date");
            _header.Version = (string)header.Element("version");
            _header.Languages = (string)header.Element("languages");
            _header.VSVersions = (string)header.Element("vsversions");
            _header.Components = (string)header.Element("components");
            _header.Video = (string)header.Element("video");
            double seconds;
            double.TryParse((string)header.Element("duration"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds);
            _header.Duration.Value = TimeSpan.FromSeconds(seconds);
        }

        /// <summary>
        /// Writes the header back into the manifest and shows it in the Info panel; the metadata
        /// editor calls this after changing Header.
        /// </summary>
        public void UpdateInfo()
        {
            if (Root != null)
            {
                XElement header = Root.Element("header");
                header.SetElementValue("title", _header.Title);
                header.SetElementValue("description", _header.Description);
                header.SetElementValue("author", _header.Author);
                header.SetElementValue("company", _header.Company);
                header.SetElementValue("email", _header.Email);
                header.SetElementValue("date", _header.Date);
                header.SetElementValue("version", _header.Version);
                header.SetElementValue("duration", _header.Duration.Value.TotalSeconds);
                header.SetElementValue("languages", _header.Languages);
                header.SetElementValue("vsversions", _header.VSVersions);
                header.SetElementValue("components", _header.Components);
                header.SetElementValue("video", _header.Video);
            }
            _info.Update();
        }

        public bool HasSessionChanged()
        {
            return IsSessionLoaded && Root.ToString() != _savedManifest;
        }

        /// <summary>
        /// Writes the manifest without the editing mark of a TOC item being edited; the open edit
        /// keeps it in memory.
        /// </summary>
        public void Save()
        {
            if (IsSessionLoaded && !IsCompressed)
            {
                XElement manifest = new XElement(Root);
                manifest.Descendants("tocitem").Attributes("editing").Remove();
                manifest.Save(_manifestFileName);
                _savedManifest = manifest.ToString();
            }
        }

        /// <summary>
        /// Closes the session: every manager lets go of it and a temporary folder is removed.
        /// </summary>
        public void Clear()
        {
            Singleton<StoryBoardManager>.Instance.Clear();
            Singleton<TOCManager>.Instance.Clear();
            Singleton<HighlightManager>.Instance.Clear();
            Singleton<TimelineManager>.Instance.Clear();

            if (IsCompressed && BaseFolder != null && Directory.Exists(BaseFolder))
            {
                try
                {
                    new DirectoryInfo(BaseFolder).DeleteAll(true);
                }
                catch (IOException)
                {
                    // A file still in use stays for the temporary folder cleanup.
                }
            }

            Root = null;
            IsSessionLoaded = false;
            IsCompressed = false;
            CurrentFileName = null;
            BaseFolder = null;
            _manifestFileName = null;
            _header.Title = _header.Description = _header.Author = _header.Company = _header.Email = null;
            _header.Date = _header.Version = _header.Languages = _header.VSVersions = _header.Components = _header.Video = null;
            _header.Duration.Value = TimeSpan.Zero;
            _info.Update();
        }

        /// <summary>
        /// Writes a new manifest, with the default header, to a file the user chooses; it becomes
        /// CurrentFileName, ready to be loaded.
        /// </summary>
        public bool NewSession()
        {
            SaveFileDialog dialog = new SaveFileDialog()
            {
                Title = Resources.ChooseTTMLFileNameDialogCaption,
                Filter = string.Format("{0}|*{1}", Resources.TrainerFilesText, MANIFEST_EXTENSION),
                DefaultExt = MANIFEST_EXTENSION
            };
            if (dialog.ShowDialog(Application.Current.MainWindow) != true)
            {
                return false;
            }

            new XElement("session",
                new XElement("header",
                    new XElement("title", Resources.DefaaultNewSessionTitle),
                    new XElement("description", Resources.DefaultNewSessionDescription),
                    new XElement("author", Resources.DefaultNewSessionAuthor),
                    new XElement("company", Resources.DefaultNewSessionCompany),
                    new XElement("email", Resources.DefaultNewSessionEmail),
                    new XElement("date", DateTime.Today.ToShortDateString()),
                    new XElement("version", Resources.Version_Default),
                    new XElement("duration", 0),
                    new XElement("languages"),
                    new XElement("vsversions"),
                    new XElement("components"),
                    new XElement("video")),
                new XElement("toc"),
                new XElement("highlights"),
                new XElement("codeexamples")).Save(dialog.FileName);
            CurrentFileName = dialog.FileName;
            return true;
        }

        /// <summary>
        /// Warns of TOC items, highlights and code examples that lie past the end of the video or
        /// out of order; true when there is nothing to warn of.
        /// </summary>
        public bool ValidateSession()
        {
            if (!IsSessionLoaded)
            {
                return false;
            }
            double duration = _header.Duration.Value.TotalSeconds;
            bool valid = Validate(Root.Descendants("tocitem"), duration, Resources.WarningTOCItemPastEndOfVideo, Resources.WarningTOCItemsNotSequential);
            valid &= Validate(Root.Descendants("highlight"), duration, Resources.WarningHighlightPastEndOfVideo, Resources.WarningHighlightsNotSequential);
            valid &= Validate(Root.Descendants("codeexample"), duration, Resources.WarningCodeExamplePastEndOfVideo, Resources.WarningCodeExamplesNotSequential);
            return valid;
        }

        private static bool Validate(System.Collections.Generic.IEnumerable<XElement> items, double duration, string pastEnd, string notSequential)
        {
            bool valid = true;
            double previous = 0;
            foreach (XElement item in items)
            {
                double offset = NodeHelper.OffsetFromElement(item);
                string name = (string)item.Attribute("title") ?? string.Empty;
                if (offset > duration)
                {
                    Singleton<FeedbackManager>.Instance.ShowWarningMessageFmt(Resources.ValidationTitle, pastEnd, name, offset, duration);
                    valid = false;
                }
                if (offset < previous)
                {
                    Singleton<FeedbackManager>.Instance.ShowWarningMessageFmt(Resources.ValidationTitle, notSequential, name, offset, previous);
                    valid = false;
                }
                previous = offset;
            }
            return valid;
        }

        /// <summary>
        /// Unpacks the loaded .tts into a folder the user chooses, with the cached assemblies put
        /// back, through the authoring unpublisher.
        /// </summary>
        public void UnpackSession()
        {
            ITTUnpublisher unpublisher = Singleton<AuthoringManager>.Instance.Unpublisher;
            if (!IsCompressed || unpublisher == null)
            {
                return;
            }
            string folder = FileUtils.ChooseDirectory(Resources.TitleChooseUncompressDirectory, Path.GetDirectoryName(CurrentFileName));
            if (folder != string.Empty)
            {
                unpublisher.Unpublish(CurrentFileName, folder);
                Singleton<FeedbackManager>.Instance.ShowInfoMessage(Resources.UnpackText, string.Format(Resources.UnpublishCompleteMessage, folder));
            }
        }
    }

    /// <summary>
    /// A session that could not be loaded: the message says why, and a temporary folder made for
    /// it is removed.
    /// </summary>
    public class SessionLoadException : Exception
    {
        public SessionLoadException(string message, string tempFolder, Exception inner) : base(message, inner)
        {
            TempFolder = tempFolder;
        }

        public string TempFolder { get; private set; }
    }
}
