using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;
using Microsoft.Win32;
using TT.Properties;

namespace TT
{
    /// <summary>
    /// Authoring mode. Its implementations live in Authoring.dll, an optional component beside
    /// TT.exe: it is loaded when present and of the version the configuration expects, and its
    /// publisher, unpublisher, timeline, code example editor and metadata editor are handed the
    /// managers they need.
    /// </summary>
    public class AuthoringManager : INotifyPropertyChanged
    {
        private Type _timelineType;
        private Type _codeWindowType;
        private Type _infoWindowType;
        private bool _isAuthoring;

        public event PropertyChangedEventHandler PropertyChanged;

        public AuthoringManager()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UpdateManager.FILE_AUTHORING);
            if (!File.Exists(path))
            {
                return;
            }
            string version = FileVersionInfo.GetVersionInfo(path).FileVersion;
            if (version != BrowserHelper.ExpectedAuthoringVersion)
            {
                Singleton<FeedbackManager>.Instance.ShowWarningMessageFmt(Resources.WarningWrongAuthoringFound, Resources.WarningWrongAuthoringFoundMessage, version, BrowserHelper.ExpectedAuthoringVersion);
                return;
            }

            Type[] types = Assembly.LoadFrom(path).GetExportedTypes();
            Func<Type, Type> find = contract => types.FirstOrDefault(t => contract.IsAssignableFrom(t) && !t.IsAbstract);
            Publisher = (ITTPublisher)Create(find(typeof(ITTPublisher)));
            Unpublisher = (ITTUnpublisher)Create(find(typeof(ITTUnpublisher)));
            _timelineType = find(typeof(ITimelineControl));
            _codeWindowType = find(typeof(ICodeWindow));
            _infoWindowType = find(typeof(IInfoWindow));
        }

        private static ITTPublishBase Create(Type type)
        {
            if (type == null)
            {
                return null;
            }
            ITTPublishBase publishBase = (ITTPublishBase)Activator.CreateInstance(type);
            publishBase.SessionManager = Singleton<SessionManager>.Instance;
            publishBase.CodeManager = Singleton<CodeManager>.Instance;
            publishBase.ProgressManager = Singleton<ProgressManager>.Instance;
            return publishBase;
        }

        public ITTPublisher Publisher { get; private set; }

        public ITTUnpublisher Unpublisher { get; private set; }

        /// <summary>
        /// Whether Authoring.dll was loaded.
        /// </summary>
        public bool CanAuthor { get { return Publisher != null; } }

        /// <summary>
        /// Authoring or playback mode; the timeline of a loaded session is filled on the way in.
        /// </summary>
        public bool IsAuthoring
        {
            get { return _isAuthoring; }
            set
            {
                _isAuthoring = value && CanAuthor;
                SessionManager sm = Singleton<SessionManager>.Instance;
                if (_isAuthoring && sm.IsSessionLoaded)
                {
                    Singleton<TimelineManager>.Instance.Load(sm.Root);
                }
                OnPropertyChanged("IsAuthoring");
            }
        }

        /// <summary>
        /// The toc element of the loaded session, which the TOC control's tree shows.
        /// </summary>
        public XElement TOC { get { return Singleton<TOCManager>.Instance.TOCNode; } }

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Puts the plug-in's timeline into the grid, shown in authoring mode only.
        /// </summary>
        public ITimelineControl TimelineControl(Grid grid)
        {
            FrameworkElement timeline = (FrameworkElement)Activator.CreateInstance(_timelineType);
            BindingOperations.SetBinding(timeline, UIElement.VisibilityProperty,
                new Binding("IsAuthoring") { Source = this, Converter = new BooleanToVisibilityConverter() });
            grid.Children.Insert(0, timeline);
            return (ITimelineControl)timeline;
        }

        /// <summary>
        /// Opens the code example editor on the element.
        /// </summary>
        public void EditCodeExamples(Window owner, XElement element)
        {
            if (element == null || _codeWindowType == null)
            {
                return;
            }
            Window window = (Window)Activator.CreateInstance(_codeWindowType);
            ICodeWindow codeWindow = (ICodeWindow)window;
            codeWindow.CodeManager = Singleton<CodeManager>.Instance;
            codeWindow.SessionManager = Singleton<SessionManager>.Instance;
            codeWindow.LoadedElement = element;
            window.Owner = owner;
            window.ShowDialog();
        }

        /// <summary>
        /// Opens the metadata editor on the session header.
        /// </summary>
        public void EditMetaData(Window owner)
        {
            if (!Singleton<SessionManager>.Instance.IsSessionLoaded || _infoWindowType == null)
            {
                return;
            }
            Window window = (Window)Activator.CreateInstance(_infoWindowType);
            IInfoWindow infoWindow = (IInfoWindow)window;
            infoWindow.SessionManager = Singleton<SessionManager>.Instance;
            infoWindow.VideoManager = Singleton<VideoManager>.Instance;
            window.Owner = owner;
            window.ShowDialog();
        }

        /// <summary>
        /// Asks for the name of the .tts and publishes the session into it.
        /// </summary>
        public void Publish()
        {
            SessionManager sm = Singleton<SessionManager>.Instance;
            if (Publisher == null)
            {
                return;
            }
            SaveFileDialog dialog = new SaveFileDialog()
            {
                Title = Resources.ChooseTTSFileNameDialogCaption,
                Filter = string.Format("{0}|*{1}", Resources.CompressedTrainerFilesText, SessionManager.COMPRESSED_EXTENSION),
                DefaultExt = SessionManager.COMPRESSED_EXTENSION,
                FileName = Path.GetFileNameWithoutExtension(sm.CurrentFileName)
            };
            if (dialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                Publisher.Publish(dialog.FileName);
            }
        }
    }
}
