using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using EnvDTE;
using TT.Properties;

namespace TT
{
    /// <summary>
    /// The code of the session: the manifest's codeexamples element holds codeexample elements
    /// with an offset and a title, each with startpoint elements (folder below the session's Code
    /// folder, solution, file, line, preview image in the Preview folder, language, vsversion). One
    /// TTSourceCommand per example fires at its offset; Show Code copies the current start
    /// point's folder into a temporary folder, puts the cached assemblies back, and opens the
    /// solution and the file at its line in Visual Studio.
    /// </summary>
    public class CodeManager : ICodeManager, IDisposable
    {
        public const string CODE_FOLDER = "Code";
        public const string PREVIEW_FOLDER = "Preview";
        public const string CACHED_ASSEMBLIES_FOLDER = "CachedAssemblies";
        private const string TEMP_PREFIX = "Code";

        private Button _btnShowCode;
        private CodePreviewPopup _codePreview;
        private XElement _root;
        private List<TTSourceCommand> _commands = new List<TTSourceCommand>();
        private DependencyPropertyHelper<double> _currentPlayerOffset;
        private readonly List<DTE> _instances = new List<DTE>();
        private readonly List<string> _tempFolders = new List<string>();
        private StartPoint _pendingStartpoint;

        public List<TTSourceCommand> SourceCommands { get { return _commands; } }

        /// <summary>
        /// The playback position in seconds, bound to the timeline slider in authoring mode; new
        /// code examples start there.
        /// </summary>
        public DependencyPropertyHelper<double> CurrentPlayerOffset
        {
            get
            {
                if (_currentPlayerOffset == null)
                {
                    _currentPlayerOffset = new DependencyPropertyHelper<double>();
                }
                return _currentPlayerOffset;
            }
        }

        public StartPoint CurrentStartpoint { get; private set; }

        /// <summary>
        /// The codeexample element of the current moment.
        /// </summary>
        public XElement CurrentElement { get; private set; }

        public XElement RootElement { get { return _root; } }

        /// <summary>
        /// Set while the code example being edited is not in the manifest yet.
        /// </summary>
        public bool IsNewCode { get; set; }

        public string PreviewFolder { get { return PREVIEW_FOLDER; } }

        public string CodeFolderPath { get { return Path.Combine(Singleton<SessionManager>.Instance.BaseFolder, CODE_FOLDER); } }

        public string PreviewFolderPath { get { return Path.Combine(Singleton<SessionManager>.Instance.BaseFolder, PREVIEW_FOLDER); } }

        /// <summary>
        /// The assembly cache beside TT.exe that placeholders are filled from.
        /// </summary>
        public static string CachedAssembliesPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CACHED_ASSEMBLIES_FOLDER); } }

        public bool HasRunningInstances
        {
            get
            {
                Sweep();
                return _instances.Count > 0;
            }
        }

        public void Init(Button btnShowCode, CodePreviewPopup codePreview)
        {
            _btnShowCode = btnShowCode;
            _codePreview = codePreview;
            Singleton<AUManager>.Instance.NotifyCodeManger += aum_NotifyCodeManger;
            ShowStartpoint();
        }

        public void Load(XElement codeexamples)
        {
            _root = codeexamples;
            IsNewCode = false;
            BuildCommands();
            SelectStartpoint(null);
        }

        public void Clear()
        {
            Load(null);
        }

        /// <summary>
        /// After a seek: the code example in effect at the offset in seconds.
        /// </summary>
        public void SetCodeForTimeOffset(double offset)
        {
            SelectStartpoint(CommandUtils.LastCommandBeforeOrAtTime(_commands, offset));
        }

        /// <summary>
        /// Makes the command's example current, with the start point for the preferred language
        /// and Visual Studio version (or the first one), and shows it on the Show Code button.
        /// </summary>
        public void SelectStartpoint(TTSourceCommand command)
        {
            CurrentElement = command == null ? null : command.Node;
            List<StartPoint> startPoints = command == null ? null : command.StartPoints;
            UserProfile profile = Singleton<UserProfileManager>.Instance.Profile;
            CurrentStartpoint = startPoints == null ? null :
                startPoints.FirstOrDefault(s => s.Language == profile.PreferredLanguage && s.VSVersion == profile.PreferredVSVersion) ??
                startPoints.FirstOrDefault(s => s.Language == profile.PreferredLanguage) ??
                startPoints.FirstOrDefault();
            ShowStartpoint();
        }

        private void ShowStartpoint()
        {
            if (_btnShowCode == null)
            {
                return;
            }
            StartPoint startPoint = CurrentStartpoint;
            string toolTip = startPoint == null ? Resources.NoSourceCodeForThisOffset : startPoint.ToolTip;
            _btnShowCode.ToolTip = toolTip;
            _codePreview.ToolTipText = toolTip;
            _codePreview.imgPreview.Source = null;
            if (startPoint != null)
            {
                if (File.Exists(startPoint.FullPreviewImageFileName))
                {
                    _codePreview.imgPreview.Source = new BitmapImage(new Uri(startPoint.FullPreviewImageFileName));
                }
                _codePreview.Preview();
            }
        }

        /// <summary>
        /// Opens the current start point in Visual Studio. Components the session needs and this
        /// machine lacks are downloaded first, after asking when the profile says to prompt; the
        /// launch then follows the download.
        /// </summary>
        public void LaunchSolution()
        {
            StartPoint startPoint = CurrentStartpoint;
            if (startPoint == null)
            {
                return;
            }

            UserProfile profile = Singleton<UserProfileManager>.Instance.Profile;
            string components = Singleton<SessionManager>.Instance.Header.Components ?? string.Empty;
            List<ClientComponent> missing = Singleton<UpdateServiceManager>.Instance.VerifyComponentDownloaded(
                components.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToList());
            if (missing.Count > 0)
            {
                // Without the prompt the components are downloaded without asking.
                bool download = true;
                if (profile.PromptForDownloads)
                {
                    MessageDialog dialog = new MessageDialog(Resources.TitleDownloadRequired, Resources.DisplayComponentsNeeded,
                        Resources.DownloadComponentQuestion, Resources.CheckboxDownloadPrompt, missing) { Owner = Application.Current.MainWindow };
                    download = dialog.ShowDialog() == true;
                    profile.PromptForDownloads = dialog.cb.IsChecked != true;
                }
                if (download)
                {
                    _pendingStartpoint = startPoint;
                    AUManager aum = Singleton<AUManager>.Instance;
                    aum.SetupComponentDownload(missing);
                    aum.StartUpdateCheck();
                    return;
                }
            }
            Launch(startPoint);
        }

        private void aum_NotifyCodeManger(object sender, NotifyEventArgs nea)
        {
            StartPoint startPoint = _pendingStartpoint;
            _pendingStartpoint = null;
            Singleton<ProgressManager>.Instance.HideMessage();
            if (nea.OpenTrainer && startPoint != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => Launch(startPoint)));
            }
        }

        private void Launch(StartPoint startPoint)
        {
            ProgressManager pm = Singleton<ProgressManager>.Instance;
            try
            {
                if (!startPoint.ValidateOriginalDirectoryExists())
                {
                    return;
                }
                TTSourceCommand command = _commands.FirstOrDefault(c => c.StartPoints.Contains(startPoint));
                startPoint.ValidatePathStructure(command == null ? TimeSpan.Zero : command.KeyTime.TimeSpan);

                pm.ShowMessage(Resources.ProgressCopyingSolutionFiles, false);
                string tempFolder = FileUtils.GetTempDir(TEMP_PREFIX);
                _tempFolders.Add(tempFolder);
                FileUtils.CopyToTempDir(startPoint.OriginalBaseFolder, tempFolder);
                startPoint.CopiedToBaseFolder = tempFolder;

                pm.ChangeMessage(Resources.ProgressLoadingDLLs);
                ReplacePlaceHolders(tempFolder);
                if (!startPoint.ValidateFilesExist())
                {
                    return;
                }

                pm.ChangeMessage(Resources.ProgressStartingVS);
                MessageFilter.Register();
                try
                {
                    DTE dte = GetDTE(startPoint.VSVersion);
                    pm.ChangeMessage(Resources.ProgressLoadingSolutionIntoVS);
                    dte.MainWindow.Visible = true;
                    dte.UserControl = true;
                    dte.Solution.Open(startPoint.FullSolutionFileName);
                    pm.ChangeMessage(Resources.ProgressLoadingSolution);
                    dte.ItemOperations.OpenFile(startPoint.FullCodeFileName, Constants.vsViewKindCode);
                    ((TextSelection)dte.ActiveDocument.Selection).GotoLine(startPoint.LineNo, true);
                    dte.MainWindow.Activate();
                }
                finally
                {
                    MessageFilter.Revoke();
                }
            }
            catch (Exception ex)
            {
                Singleton<FeedbackManager>.Instance.ShowException(Resources.ErrorLoadingSolution, startPoint.SolutionName, ex);
            }
            finally
            {
                pm.HideMessage();
            }
        }

        /// <summary>
        /// A running Visual Studio of that version when the profile says to reuse one, else a new
        /// one, which is closed again by Dispose.
        /// </summary>
        private DTE GetDTE(VisualStudioVersion version)
        {
            string progId = version == VisualStudioVersion.VS2005 ? "VisualStudio.DTE.8.0" : "VisualStudio.DTE.9.0";
            if (Singleton<UserProfileManager>.Instance.Profile.ReuseVSInstance)
            {
                try
                {
                    return (DTE)Marshal.GetActiveObject(progId);
                }
                catch (COMException)
                {
                    // None is running: a new one is started.
                }
            }
            Type type = Type.GetTypeFromProgID(progId);
            if (type == null)
            {
                throw new NotSupportedException(string.Format(Resources.E_Old_VS_Version, version.GetVersionName()));
            }
            DTE dte = (DTE)Activator.CreateInstance(type, true);
            _instances.Add(dte);
            return dte;
        }

        /// <summary>
        /// The file names of the assemblies in the cache; the publisher replaces these by
        /// placeholders.
        /// </summary>
        public List<string> GetCachedDLLs()
        {
            if (!Directory.Exists(CachedAssembliesPath))
            {
                Singleton<FeedbackManager>.Instance.ShowErrorMessage(Resources.AssemblyCacheErrorTitle, Resources.AssemblyCacheNotFoundText);
                return new List<string>();
            }
            List<string> assemblies = Directory.GetFiles(CachedAssembliesPath).Select(f => Path.GetFileName(f)).ToList();
            if (assemblies.Count == 0)
            {
                Singleton<FeedbackManager>.Instance.ShowWarningMessage(Resources.AssemblyCacheErrorTitle, Resources.AssemblyCacheEmpty);
            }
            return assemblies;
        }

        /// <summary>
        /// Puts the cached assembly back in place of each placeholder below codeDir.
        /// </summary>
        public void ReplacePlaceHolders(string codeDir)
        {
            foreach (string placeholder in Directory.GetFiles(codeDir, "*" + PlaceHolderMaker.PLACEHOLDER_FILE_EXTENSION, SearchOption.AllDirectories))
            {
                string target = placeholder.Substring(0, placeholder.Length - PlaceHolderMaker.PLACEHOLDER_FILE_EXTENSION.Length);
                string cached = Path.Combine(CachedAssembliesPath, Path.GetFileName(target));
                if (!File.Exists(cached))
                {
                    Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(Resources.AssemblyCacheErrorTitle, Resources.MatchNotFoundInAssemblyCacheText, Path.GetFileName(target));
                    continue;
                }
                try
                {
                    File.Copy(cached, target, true);
                    File.Delete(placeholder);
                }
                catch (Exception ex)
                {
                    Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(Resources.AssemblyCacheErrorTitle, Resources.FailedToCopyCachedDLLs, target, ex.Message);
                }
            }
        }

        /// <summary>
        /// Forgets the Visual Studio instances that the user has closed.
        /// </summary>
        public void Sweep()
        {
            _instances.RemoveAll(dte =>
            {
                try
                {
                    return dte.Version == null;
                }
                catch (COMException)
                {
                    return true;
                }
                catch (InvalidComObjectException)
                {
                    return true;
                }
            });
        }

        public bool HasTempFiles()
        {
            return _tempFolders.Any(Directory.Exists);
        }

        public void DeleteTempFiles()
        {
            foreach (string folder in _tempFolders.Where(Directory.Exists))
            {
                try
                {
                    new DirectoryInfo(folder).DeleteAll(true);
                }
                catch (IOException)
                {
                    // A file still open stays behind.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            _tempFolders.RemoveAll(f => !Directory.Exists(f));
        }

        /// <summary>
        /// Closes the Visual Studio instances that this program started.
        /// </summary>
        public void Dispose()
        {
            MessageFilter.Register();
            try
            {
                foreach (DTE dte in _instances)
                {
                    try
                    {
                        dte.Quit();
                    }
                    catch (COMException)
                    {
                        // Already closed by the user.
                    }
                }
                _instances.Clear();
            }
            finally
            {
                MessageFilter.Revoke();
            }
        }

        #region Authoring

        /// <summary>
        /// Puts a code example made in the editor into the manifest, in the order of the offsets.
        /// </summary>
        public bool SaveNewCode(XElement el)
        {
            if (_root == null)
            {
                return false;
            }
            _root.Add(el);
            IsNewCode = false;
            return UpdateCodeCommand(el);
        }

        /// <summary>
        /// After a code example was added or changed in the editor: el is placed by its offset, the
        /// commands and the playback schedule are made anew, and el becomes current.
        /// </summary>
        public bool UpdateCodeCommand(XElement el)
        {
            if (el != null)
            {
                CommandUtils.PlaceInTimeOrder(el);
            }
            BuildCommands();
            CommandUtils.Reschedule();
            SelectStartpoint(_commands.FirstOrDefault(c => c.Node == el));
            return true;
        }

        /// <summary>
        /// Moves a code example to an offset in seconds; its command writes the offset into the
        /// manifest.
        /// </summary>
        public void SetCodeItemOffset(XElement node, double seconds)
        {
            CommandUtils.SetOffset(_commands, node, seconds);
        }

        /// <summary>
        /// Removes the current code example from the manifest.
        /// </summary>
        public void DeleteCurrentCode()
        {
            if (CurrentElement != null)
            {
                CurrentElement.Remove();
                UpdateCodeCommand(null);
            }
        }

        /// <summary>
        /// Plays from the next or, with a negative step, the previous code example.
        /// </summary>
        public void MoveCode(int step)
        {
            int index = _commands.FindIndex(c => c.Node == CurrentElement) + step;
            if (index >= 0 && index < _commands.Count)
            {
                CommandUtils.Seek(_commands[index]);
                Singleton<TOCManager>.Instance.CurrentOffset = _commands[index].KeyTime.TimeSpan.TotalSeconds;
            }
        }

        #endregion

        private void BuildCommands()
        {
            SessionManager sm = Singleton<SessionManager>.Instance;
            _commands = _root == null ? new List<TTSourceCommand>() : _root.Elements("codeexample")
                .Select(node => new TTSourceCommand()
                {
                    Node = node,
                    Title = (string)node.Attribute("title"),
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(Math.Max(0, NodeHelper.OffsetFromElement(node)))),
                    Parameters = node.Elements("startpoint").Select(sp => new StartPoint()
                    {
                        Folder = (string)sp.Attribute("folder"),
                        SolutionName = (string)sp.Attribute("solution"),
                        FileName = (string)sp.Attribute("file"),
                        LineNo = (int?)sp.Attribute("line") ?? 1,
                        PreviewImageFileName = (string)sp.Attribute("preview") ?? string.Empty,
                        Language = ((string)sp.Attribute("language") ?? "C#").ToProgrammingLanguage(),
                        VSVersion = ((int?)sp.Attribute("vsversion") ?? 2008).ToVisualStudioVersion(),
                        SessionManager = sm,
                        CodeManager = this
                    }).ToList()
                })
                .OrderBy(c => c.KeyTime.TimeSpan).ToList();
        }
    }
}
