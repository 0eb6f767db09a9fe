/*
 * Runs the main trainer window. On load it wires a set of singleton managers to this window's
 * controls and binds session duration and player offset values between them. It then restores the
 * saved layout and either starts an update check or arms a one-second timer. That timer later
 * opens the welcome video on first launch, or a session file named on the command line. Routed
 * command handlers check whether play, navigation, session and authoring actions are allowed and
 * pass them to the managers; sessions load through LoadSession and report back through
 * SessionLoadComplete. The window also switches between normal, collapsed and full-screen layouts,
 * tracked in _state and _previousstate. On closing it may ask about temporary files, and once
 * closed it saves the user profile and cleans up after the code manager.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace TT
{
    public partial class TTMain : Window
    {
        /// <summary>
        /// {0} is filled with a culture name. The path is joined to the executable's directory and
        /// retried with DEFAULT_CULTURE when the UI culture's copy is missing.
        /// </summary>
        const string WELCOME_VIDEO = @"Videos\{0}\WelcomeToTelerikTrainer.tts";
        const string HELP_FILE = @"Help\{0}\index.html";
        const string DEFAULT_CULTURE = "en-US";
        /// <summary>
        /// Width of the right panel in device-independent units. Collapsing removes it from the
        /// window width and expanding adds it back; for example, the 1024 default becomes 642 when
        /// collapsed.
        /// </summary>
        const int RIGHT_PANEL_WIDTH = 382;
        /// <summary>
        /// Lower bound that the resize grip enforces on window height while dragging.
        /// </summary>
        const int MIN_WINDOW_HEIGHT = 420;
        const int DEFAULT_WINDOW_HEIGHT = 736;
        const int DEFAULT_WINDOW_WIDTH = 1024;

        AUManager _aum;
        TOCManager _tocMgr;
        StoryBoardManager _sbm;
        SessionManager _sm;
        CodeManager _vsm;
        /// <summary>
        /// Makes CheckVersions show its prerequisite warnings at most once for this window.
        /// </summary>
        bool _versionsChecked;

        /// <summary>
        /// Cached controls that live inside the templates of nav bar items; the properties below
        /// look them up on first use.
        /// </summary>
        TOC _ucTOC = null;
        Canvas _cvNoContent = null;
        Info _ucInfo = null;
        Preferences _ucPreferences = null;
        RecentFiles _ucRecentFiles = null;

        Storyboard _sb;
        VideoManager _vm;
        ProgressManager _pm;

        /// <summary>
        /// Current layout (Normal, Collapsed or FullScreen). It is written by the layout methods
        /// and the storyboard completion handlers, and saved to the profile at cleanup unless it is
        /// FullScreen.
        /// </summary>
        TrainerWindowState _state;
        /// <summary>
        /// Layout that was active before entering full screen, restored by ExitFullScreenMode.
        /// </summary>
        TrainerWindowState _previousstate;

        /// <summary>
        /// Screen-space mouse point and window size captured when a grip drag starts; each move
        /// measures from these, not from the previous move.
        /// </summary>
        Point _ptOriginalPoint;
        double _originalWidth, _originalHeight;
        /// <summary>
        /// Target widths for the collapse and expand storyboards. They are written into the
        /// animations' key frames and applied to the window when those animations complete.
        /// </summary>
        double _newWidthMin, _newWidthMax;
        bool _resizeStarted;
        /// <summary>
        /// Set when the update manager asks the trainer to close. Closing then skips the temp-file
        /// prompt, and cleanup only saves the profile.
        /// </summary>
        bool _IsBootStrap;
        /// <summary>
        /// Answer from the delete warning shown in TT_Closing, read later by DoCleanup once the
        /// window has closed.
        /// </summary>
        bool _deleteTempFiles;

        /// <summary>
        /// One-shot delay timer; its Tick handler disables it on the first tick.
        /// </summary>
        System.Windows.Forms.Timer _tmTimer;

        public TTMain()
        {
            InitializeComponent();
            // Runs in the constructor because WPF allows AllowsTransparency to change only before
            // the window is shown.
            SetTransparency();
            // Make sure TrainerWindowState is actually in sync with ResizeMode
            this.ResizeMode = ResizeMode.CanMinimize;
            // Hook up our preview's activated event
            codePreview.CodePreviewActivated += new EventHandler(codePreview_CodePreviewActivated);

            // Every unhandled dispatcher exception is routed to an error dialog and marked
            // handled, so the application keeps running.
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
            codeEdit.DataContext = Singleton<AuthoringManager>.Instance;
        }
        #region Dependency properties
        /// <summary>
        /// Assigned only by InitAnimationProperties, so the DiscreteValue accessors work only after
        /// Main_Loaded has called it.
        /// </summary>
        static DependencyProperty DiscreteValueProperty;

        [Browsable(true),
        Description("DiscreteValue"),
        Category("DiscreteValue Category"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double DiscreteValue
        {
            get
            {
                return (double)GetValue(DiscreteValueProperty);
            }
            set
            {
                SetValue(DiscreteValueProperty, value);
            }
        }
        #endregion
        #region Helper properties

        /// <summary>
        /// Also false before CreateManagers assigns _sm, so the command checks that use it report
        /// false instead of failing during startup.
        /// </summary>
        bool SessionLoaded
        {
            get
            {
                return _sm != null && _sm.IsSessionLoaded;
            }
        }

        /// <summary>
        /// Full screen is judged from the maximized state alone, so a window maximized by any other
        /// means also counts as full screen.
        /// </summary>
        bool IsFullScreen
        {
            get
            {
                return this.WindowState == WindowState.Maximized;
            }
        }

        /// <summary>
        /// The TOC control exists only inside tviTOC's applied template. The lookup is cached once
        /// it succeeds, and is retried on the next access if it returned null.
        /// </summary>
        TOC ucTOC
        {
            get
            {
                //Find named element if invalid
                if (_ucTOC == null)
                {
                    _ucTOC = (TOC)tviTOC.Template.FindName("ucTOC", tviTOC);
                }

                return _ucTOC;
            }
        }

        Canvas cvNoContent
        {
            get
            {
                //Find named element if invalid
                if (_cvNoContent == null)
                {
                    _cvNoContent = (Canvas)tviTOC.Template.FindName("cvNoContent", tviTOC);
                }

                return _cvNoContent;
            }

        }

        Info ucInfo
        {
            get
            {
                //Find named element if invalid
                if (_ucInfo == null)
                {
                    _ucInfo = (Info)tviInfo.Template.FindName("ucInfo", tviInfo);
                }

                return _ucInfo;
            }
        }

        Preferences ucPrefs
        {
            get
            {
                //Find named element if invalid
                if (_ucPreferences == null)
                {
                    _ucPreferences = (Preferences)tviPreferences.Template.FindName("ucPreferences", tviPreferences);
                }

                return _ucPreferences;
            }
        }

        RecentFiles ucRecentFiles
        {
            get
            {
                //Find named element if invalid
                if (_ucRecentFiles == null)
                {
                    _ucRecentFiles = (RecentFiles)tviRecent.Template.FindName("ucRecentFiles", tviRecent);
                }

                return _ucRecentFiles;
            }

        }

        public Slider timelineSlider
        {
            get { return timelineControl.Slider; }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Must run before CreateBindings, which reads _sm and _sbm. The "keySB" storyboard is
        /// fetched first because StoryBoardManager takes it and VideoManager takes its first child,
        /// which must be a MediaTimeline.
        /// </summary>
        void CreateManagers()
        {
            _sb = this.FindResource("keySB") as Storyboard;
            _pm = Singleton<ProgressManager>.Instance;
            _pm.Init(prgProgress);
            _vsm = Singleton<CodeManager>.Instance;
            _vsm.Init(btnShowCode, codePreview);
            _sbm = Singleton<StoryBoardManager>.Instance;
            _sbm.Init(tbCurrentTime, timelineSlider, mediaGrid, _sb, this, mediaControls.Play, mediaControls.Pause, mediaControls.Stop, meMedia);
            _tocMgr = Singleton<TOCManager>.Instance;
            _tocMgr.Init(ucTOC, cvNoContent);

            // The editable timeline is built only when authoring is allowed, and CreateBindings
            // adds its slider bindings under the same condition.
            if (Singleton<AuthoringManager>.Instance.CanAuthor)
            {
                timelineControl.CreateTimelineControl();
            }

            Singleton<HighlightManager>.Instance.Init(hiHighlights.lbHighlights);
            _sm = Singleton<SessionManager>.Instance;
            _sm.Init(ucInfo);
            // Keeps the duration text in sync: each change to the session's duration is formatted
            // by SetDuration.
            _sm.Header.Duration.ValueChanged += new DependencyPropertyChangedEventHandler(Duration_ValueChanged);
            _vm = Singleton<VideoManager>.Instance;
            _vm.Init(_sb.Children[0] as MediaTimeline);
            Singleton<RecentFileManager>.Instance.Init(this, ucRecentFiles);
            // Update-check results come back to this window through _aum_NotifyTrainer.
            Singleton<AUManager>.Instance._TTUpdateNotification = new NotifyEventHandler(_aum_NotifyTrainer);
        }

        /// <summary>
        /// Each AddBinding call names a source property, a source object, a mode, a target object
        /// and a target property, with an optional converter; every binding here is one-way.
        /// </summary>
        void CreateBindings()
        {
            if (Singleton<AuthoringManager>.Instance.CanAuthor)
            {
                // STORYBOARD TO SLIDER BINDINGS
                DependencyPropertyHelper<double>.AddBinding("Value", timelineSlider, BindingMode.OneWay, Singleton<HighlightManager>.Instance.CurrentPlayerOffset, DependencyPropertyHelper<double>.ValueProperty);
                // The slider's Value is copied one way into each manager's player offset, so the
                // TOC, highlight and code managers all follow the playhead.
                DependencyPropertyHelper<double>.AddBinding("Value", timelineSlider, BindingMode.OneWay, Singleton<TOCManager>.Instance.CurrentPlayerOffset, DependencyPropertyHelper<double>.ValueProperty);
                DependencyPropertyHelper<double>.AddBinding("Value", timelineSlider, BindingMode.OneWay, Singleton<CodeManager>.Instance.CurrentPlayerOffset, DependencyPropertyHelper<double>.ValueProperty);
            }

            // SESSION MANAGER TO MAIN BINDINGS
            DependencyPropertyHelper<TimeSpan>.AddBinding("Value", _sm.Header.Duration, BindingMode.OneWay, ucInfo.Duration, DependencyPropertyHelper<TimeSpan>.ValueProperty);
            // The session's duration sets the slider's Maximum, converted to a double, and the
            // storyboard manager's duration, converted to a Duration.
            DependencyPropertyHelper<Duration>.AddBinding("Value", _sm.Header.Duration, BindingMode.OneWay, timelineSlider, RangeBase.MaximumProperty, new Converters.TimeSpanToDoubleConverter());
            DependencyPropertyHelper<Duration>.AddBinding("Value", _sm.Header.Duration, BindingMode.OneWay, _sbm.Duration, DependencyPropertyHelper<Duration>.ValueProperty, new Converters.TimeSpanToDurationConverter());
        }

        /// <summary>
        /// Gives every top-level nav item handlers that make the bar act as an accordion. Items
        /// without a generated container yield null from ContainerFromItem and are skipped by the
        /// type check.
        /// </summary>
        void HookNavBarItemsExpanded()
        {
            DependencyObject depObj = null;

            foreach (object item in tvNavBar.Items)
            {
                depObj = tvNavBar.ItemContainerGenerator.ContainerFromItem(item);
                if (depObj is TreeViewItem)
                {
                    var tvi = (TreeViewItem)depObj;
                    tvi.Expanded += new RoutedEventHandler(tvi_Expanded);
                    tvi.Selected += new RoutedEventHandler(tvi_Selected);
                }
            }
        }

        void SetTransparency()
        {
            UserProfile up = Singleton<UserProfileManager>.Instance.Profile;
            if( up.TransparentMode )
            {
               this.AllowsTransparency = true;
               this.Background = Brushes.Transparent;               
            }
        }

        /// <summary>
        /// DependencyProperty.Register rejects a second registration of the same name for the same
        /// owner type, so this must run only once per process. Afterwards _sbm can animate
        /// DiscreteValue on this named window, and every change is reported to
        /// DiscreteValueChanged.
        /// </summary>
        void InitAnimationProperties()
        {
            PropertyMetadata metaDataDouble = new PropertyMetadata(new PropertyChangedCallback(DiscreteValueChanged));
            DiscreteValueProperty = DependencyProperty.Register("DiscreteValue", typeof(double), typeof(TTMain), metaDataDouble);
            _sbm.RegisterAnimationProperty(this.Name, new PropertyPath("DiscreteValue"));
        }

        /// <summary>
        /// Resets the title, clears the session and shows a zero duration.
        /// </summary>
        void CloseSession()
        {
            this.Title = Properties.Resources.AppName;
            _sm.Clear();
            SetDuration(new TimeSpan(0));
        }

        /// <summary>
        /// Called from the Closed event. When the update manager asked for the close, only the
        /// profile is saved.
        /// </summary>
        void DoCleanup()
        {
            if (!_IsBootStrap)
            {
                this.CloseSession();

                // Save profile
                UserProfile up = Singleton<UserProfileManager>.Instance.Profile;
                // A full-screen layout is not stored; the profile keeps the size that
                // LaunchFullScreenMode saved before maximizing.
                if (this._state != TrainerWindowState.FullScreen)
                {
                    up.WindowState = _state;
                    up.SaveWindowState(this);
                }
                Singleton<UserProfileManager>.Instance.SaveProfile();

                // VS temp file cleanup
                if (up.CloseVSOnShutdown)
                {
                    // Dispose is used when the profile asks to close the code instances; otherwise
                    // only Sweep runs and the instances are left open.
                    _vsm.Dispose();
                }
                else
                {
                    // these are wiped up on next dispatcher execution, don't bother waiting
                    _vsm.Sweep();
                }

                // if VS is closed, then delete temp files, or if the user has gone back into the suite and closed VS
                if ((up.DeleteTempFilesOnShutdown) &&                       // THIS USER PROFILE SAYS WE SHOULD
                    (up.CloseVSOnShutdown || !_vsm.HasRunningInstances) &&  // VS AINT RUNNIN'
                    (_vsm.HasTempFiles()) &&                                // WE GOT SHIT TO CLEAN UP
                    (!up.WarnBeforeDeletingTempFiles || _deleteTempFiles))  // USER DOESN'T CARE OR SAID TO DO IT
                {
                    // Reached only when all four conditions hold. For example, with deletion
                    // enabled, closing not enabled and an instance still running, the second
                    // condition fails and nothing is deleted. With warnings on, deletion also
                    // needs the user's yes from TT_Closing.
                    _vsm.DeleteTempFiles();
                }
            }
            else
            {
                Singleton<UserProfileManager>.Instance.SaveProfile();
            }
        }

        /// <summary>
        /// Returns the dialog's result. If the checkbox is checked, WarnBeforeDeletingTempFiles is
        /// turned off so later closes no longer ask.
        /// </summary>
        private bool ShowDeleteWarning()
        {
            var profile = Singleton<UserProfileManager>.Instance.Profile;
            MessageDialog md = new MessageDialog(Properties.Resources.DeleteFilesWarningTitle, Properties.Resources.DeleteFilesWarningMessage, Properties.Resources.CheckboxDeleteTempFiles);
            md.Owner = Window.GetWindow(this);
            bool retval = (bool)md.ShowDialog();
            profile.WarnBeforeDeletingTempFiles = !(bool)md.cb.IsChecked;

            return retval;
        }

        void SetDuration(TimeSpan ts)
        {
            // Shows the hours, minutes and seconds components with two digits each; for example,
            // 3725 seconds is shown as "01:02:05".
            tbDuration.Text = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
        }

        void EnsureStopped()
        {
            // A paused player is stopped too, so that the next session starts from the beginning.
            if (_sbm.IsPlaying || _sbm.IsPaused)
            {
                _sbm.Stop();
            }
        }

        void OpenSession()
        {
            // Does nothing while a load is running. An empty name from ChooseFile means no file
            // was picked, so nothing is loaded.
            if (!_sm.CheckIsLoading())
            {
                EnsureStopped();
                string fileName = _sm.ChooseFile();
                if (fileName != string.Empty)
                {
                    this.LoadSession(fileName);
                }
            }
        }

        void CheckVersion(bool condition, string message)
        {
            // Shows a warning only when the prerequisite check fails; startup continues either
            // way.
            if (!condition)
            {
                Singleton<FeedbackManager>.Instance.ShowWarningMessage(Properties.Resources.MissingPrerequisitesTitle, message);
            }
        }

        void CheckVersions()
        {
            if (!_versionsChecked)
            {
                CheckVersion(VersionDetector.IsNetfx35Installed(), Properties.Resources.DotnetFwk35Required);
                CheckVersion(VersionDetector.IsNetfx30WPFInstalled(), Properties.Resources.WPFRequired);
                CheckVersion(VersionDetector.IsMediaPlayer10Installed(), Properties.Resources.WMP10OrLaterRequired);
                // This check passes if either of the two detector calls returns true.
                CheckVersion(VersionDetector.IsVS2005Installed() || VersionDetector.IsVS2008Installed(), Properties.Resources.VS2005Or2008Required);
                _versionsChecked = true;
            }
        }

        void ExitFullScreenMode()
        {
            if (IsFullScreen)
            {
                var profile = Singleton<UserProfileManager>.Instance.Profile;
                // Restores the size that was saved on entering full screen before the layout
                // elements are put back.
                profile.RestoreWindowState(this);
                _state = _previousstate;
                _previousstate = _state;

                this.WindowState = WindowState.Normal;
                gripResize.Visibility = Visibility.Visible;
                background.Margin = new Thickness(0, 36, 0, 30.85);
                TopPanel.Visibility = Visibility.Visible;
                RightPanel.Visibility = Visibility.Visible;
                btnOpenFile.Visibility = Visibility.Visible;
                mediaFullBackGround.Visibility = Visibility.Hidden;
                mediaBackGround.Visibility = Visibility.Visible;
                toggleButtonExpand.Visibility = Visibility.Visible;
                LeftPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                LeftPanel.Width = Double.NaN;
                MainPanel.SetValue(Grid.RowProperty, 1);
                MainPanel.SetValue(Grid.RowSpanProperty, 1);
                MainPanel.Margin = new Thickness(0, -2, 0, 0);
                telerikFullScreenButton.ToolTip = Properties.Resources.LaunchFullscreenMode;
                // A collapsed layout keeps the right panel at width 0, so the full width is
                // restored only for other layouts.
                if (_state != TrainerWindowState.Collapsed)
                {
                    RightPanel.Width = RIGHT_PANEL_WIDTH;
                }
            }
        }

        void ShowWelcomeVideo()
        {
            // Resources are found next to the executable (the first command-line argument), not
            // under the current directory.
            string workingPath = System.IO.Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
            string filePath = System.IO.Path.Combine(workingPath, WELCOME_VIDEO);
            var culture = Thread.CurrentThread.CurrentUICulture;
            // For a UI culture of "de-DE" this looks in Videos\de-DE, then Videos\en-US. If
            // neither file exists, an error is shown and nothing is loaded.
            var fullPath = string.Format(filePath, culture.Name);
            if (!File.Exists(fullPath))
            {
                fullPath = string.Format(filePath, DEFAULT_CULTURE);
                if (!File.Exists(fullPath))
                {
                    Singleton<FeedbackManager>.Instance.ShowErrorMessage(Properties.Resources.ErrorLaunchingWelcomeVideo, Properties.Resources.WelcomeVideoCouldNotBeFound);
                    return;
                }
            }
            this.LoadSession(fullPath);
        }

        void LaunchHelp()
        {
            string workingPath = System.IO.Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
            string filePath = System.IO.Path.Combine(workingPath, HELP_FILE);
            var culture = Thread.CurrentThread.CurrentUICulture;
            var fullPath = string.Format(filePath, culture.Name);
            if (!File.Exists(fullPath))
            {
                fullPath = string.Format(filePath, DEFAULT_CULTURE);
                if (!File.Exists(fullPath))
                {
                    Singleton<FeedbackManager>.Instance.ShowErrorMessage(Properties.Resources.ErrorLaunchingHelp, Properties.Resources.CouldNotLocateHelpFile);
                    return;
                }
            }
            _sbm.LaunchWebSite(string.Format("file://{0}", fullPath));
        }

        void RestoreState()
        {
            var up = Singleton<UserProfileManager>.Instance.Profile;
            // Opens the Recent list when the profile has recent files; otherwise it opens the TOC.
            if (up.RecentFiles.Count > 0)
            {
                tviRecent.IsExpanded = true;
                tviRecent.IsSelected = true;
            }
            else
            {
                tviTOC.IsExpanded = true;
                tviTOC.IsSelected = true;
            }
            _state = up.WindowState;
            switch (_state)
            { 
                case TrainerWindowState.FullScreen:
                    // Have to reset the state to the default value or the ExitFullScreenMode() call will snap back to the wrong size
                    _state = TrainerWindowState.Normal;
                    LaunchFullScreenMode();
                    break;

                case TrainerWindowState.Collapsed:
                    // Have to expaned the form before collapsing it if we are collapsed
                    up.FormWidth = up.FormWidth + RIGHT_PANEL_WIDTH;
                    InitToggleButtonStoryboards(up);
                    CollapseNavbar();
                    break;
                
                case TrainerWindowState.Normal:
                    break;
            }
            // Applies the saved size to the window, then rebuilds the storyboard targets from the
            // profile width.
            up.RestoreWindowState(this);
            InitToggleButtonStoryboards(up);
        }

        void CollapseNavbar()
        {
            // Only checks the toggle button; _state and the panel width are not changed here.
            toggleButtonExpand.IsChecked = true;
        }

        void LaunchFullScreenMode()
        {
            if (IsFullScreen == false)
            {
                var profile = Singleton<UserProfileManager>.Instance.Profile;
                // Saves the current size first so ExitFullScreenMode can return to it.
                profile.SaveWindowState(this);
                _previousstate = _state;
                _state = TrainerWindowState.FullScreen;

                this.WindowState = WindowState.Maximized;
                gripResize.Visibility = Visibility.Hidden;
                background.Margin = new Thickness(0, 0, 0, 0);
                TopPanel.Visibility = Visibility.Hidden;
                RightPanel.Visibility = Visibility.Hidden;
                btnOpenFile.Visibility = Visibility.Hidden;
                mediaFullBackGround.Visibility = Visibility.Visible;
                mediaBackGround.Visibility = Visibility.Hidden;
                toggleButtonExpand.Visibility = Visibility.Hidden;
                LeftPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                LeftPanel.Width = Double.NaN;
                meMedia.Width = Double.NaN;
                meMedia.Height = Double.NaN;
                RightPanel.Width = 0;
                MainPanel.Margin = new Thickness(0, 0, 0, 0);
                // Moves the main panel to row 0 with a span of 2, so it covers the area that the
                // hidden top panel used.
                MainPanel.SetValue(Grid.RowProperty, 0);
                MainPanel.SetValue(Grid.RowSpanProperty, 2);
                telerikFullScreenButton.ToolTip = Properties.Resources.ExitFullscreenMode;
            }
        }

        /// <summary>
        /// Recomputes the collapse and expand targets from the window's current ActualWidth; for
        /// 1024 they are 642 and 1406. Each storyboard's Children[1] must be a
        /// DoubleAnimationUsingKeyFrames whose first key frame is a SplineDoubleKeyFrame.
        /// </summary>
        void UpdateToggleButtonStoryboards()
        {
            Storyboard OnClickMin = this.FindResource("OnClickMin") as Storyboard;
            DoubleAnimationUsingKeyFrames animateWidthMin = OnClickMin.Children[1] as DoubleAnimationUsingKeyFrames;
            DoubleKeyFrameCollection keyFrameCollection = animateWidthMin.KeyFrames;
            SplineDoubleKeyFrame splineDoubleKeyFrame = keyFrameCollection[0] as SplineDoubleKeyFrame;
            _newWidthMin = (this.ActualWidth) - RIGHT_PANEL_WIDTH;
            splineDoubleKeyFrame.Value = _newWidthMin;

            Storyboard OnClickMax = this.FindResource("OnClickMax") as Storyboard;
            DoubleAnimationUsingKeyFrames animateWidthMax = OnClickMax.Children[1] as DoubleAnimationUsingKeyFrames;
            DoubleKeyFrameCollection keyFrameCollectionMax = animateWidthMax.KeyFrames;
            SplineDoubleKeyFrame splineDoubleKeyFrameMax = keyFrameCollectionMax[0] as SplineDoubleKeyFrame;
            _newWidthMax = (this.ActualWidth) + RIGHT_PANEL_WIDTH;
            splineDoubleKeyFrameMax.Value = _newWidthMax;
        }

        /// <summary>
        /// Same as UpdateToggleButtonStoryboards, but starts from the profile's saved width instead
        /// of ActualWidth, so it can run before the restored size has been laid out.
        /// </summary>
        void InitToggleButtonStoryboards(UserProfile profile)
        {
            Storyboard OnClickMin = this.FindResource("OnClickMin") as Storyboard;
            DoubleAnimationUsingKeyFrames animateWidthMin = OnClickMin.Children[1] as DoubleAnimationUsingKeyFrames;
            DoubleKeyFrameCollection keyFrameCollection = animateWidthMin.KeyFrames;
            SplineDoubleKeyFrame splineDoubleKeyFrame = keyFrameCollection[0] as SplineDoubleKeyFrame;
            _newWidthMin = (profile.FormWidth) - RIGHT_PANEL_WIDTH;
            splineDoubleKeyFrame.Value = _newWidthMin;

            Storyboard OnClickMax = this.FindResource("OnClickMax") as Storyboard;
            DoubleAnimationUsingKeyFrames animateWidthMax = OnClickMax.Children[1] as DoubleAnimationUsingKeyFrames;
            DoubleKeyFrameCollection keyFrameCollectionMax = animateWidthMax.KeyFrames;
            SplineDoubleKeyFrame splineDoubleKeyFrameMax = keyFrameCollectionMax[0] as SplineDoubleKeyFrame;
            _newWidthMax = (profile.FormWidth) + RIGHT_PANEL_WIDTH;
            splineDoubleKeyFrameMax.Value = _newWidthMax;
        }

        void CheckForUpdates()
        {
            _IsBootStrap = false;
            _aum = Singleton<AUManager>.Instance;
            // Playback is paused during the check. The result arrives later through
            // _aum_NotifyTrainer, which either starts the delay timer or closes the window.
            _sbm.Pause();
            _aum.StartUpdateCheck();
        }

        /// <summary>
        /// When it returns true it also stores today's value in the profile, so later launches on
        /// the same day return false.
        /// </summary>
        bool TimeToCheckForUpdates()
        {
            string todayDate;
            string lastUpdate;

            // The date is built from two-digit month, two-digit day and year with no separators. It
            // is compared only as a string, so a match means a check has already been recorded today.
            todayDate = DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + DateTime.Now.Year.ToString();
            lastUpdate = Singleton<UserProfileManager>.Instance.Profile.LastUpdate;

            if (todayDate == lastUpdate)
            {
                return false;
            }
            else
            {
                Singleton<UserProfileManager>.Instance.Profile.LastUpdate = todayDate;
                return true;
            }
        }

        void SetWaitTime()
        {
            _tmTimer = new System.Windows.Forms.Timer();
            // A 1000 ms interval; the Tick handler disables the timer, so startup work runs once,
            // about a second after this call.
            _tmTimer.Interval = 1000;
            _tmTimer.Tick += new EventHandler(_tmTimer_Tick);
            _tmTimer.Enabled = true;
        }

        void SetLogos()
        {
            StackPanel_MS.Visibility = System.Windows.Visibility.Collapsed;
            StackPanel_TL.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion
        #region Public Methods (For Command Manager)
        public void LoadSession(string fileName)
        {
            // A missing file produces an error and is removed from the recent list, so stale
            // entries disappear as they are tried.
            if (!File.Exists(fileName))
            {
                Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(Properties.Resources.SessionFileDoesNotExistTitle, Properties.Resources.SessionFileDoesNotExistFormatString, fileName);
                Singleton<RecentFileManager>.Instance.RemoveRecentFile(fileName);
                return;
            }
            if (!_sm.CheckIsLoading())
            {
                // Any playing or paused session is stopped, and a loaded one is closed, before the
                // new file is loaded.
                EnsureStopped();
                if (SessionLoaded)
                {
                    CloseSession();
                }
                _sm.Load(fileName);
            }
        }

        public void SessionLoadComplete(bool success)
        {
            // The title becomes the application name, a dash, and the session header's title.
            this.Title = string.Format("{0} - {1}", Properties.Resources.AppName, _sm.Header.Title);

            // Need manual poll here
            CommandManager.InvalidateRequerySuggested();
            // Each successful completion records the session in the recent list, using the
            // header's title and description and the current file name.
            Singleton<RecentFileManager>.Instance.AddRecentFile(new RecentFile(_sm.Header.Title, _sm.Header.Description, _sm.CurrentFileName));

            tviTOC.Focus();
            tviTOC.IsExpanded = true;

            if (Singleton<AuthoringManager>.Instance.IsAuthoring == true)
            {
                _pm.HideMessage();
            }
        }
        #endregion
        #region Command Event Handlers
        void CanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        void IsSessionLoaded(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SessionLoaded;
        }

        void CanPlay(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SessionLoaded && _sbm.CanPlay;
        }

        void CanStop(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SessionLoaded && _sbm.CanStop;
        }

        void CanNext(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SessionLoaded && _tocMgr.CanNext;
        }

        void CanPrev(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SessionLoaded && _tocMgr.CanPrev;
        }

        /// <summary>
        /// In viewing mode a start point must be selected; in authoring mode a current code element
        /// must exist instead.
        /// </summary>
        void CanLoadSolution(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Singleton<AuthoringManager>.Instance.IsAuthoring == false)
            {
                e.CanExecute = SessionLoaded && _vsm.CurrentStartpoint != null;
            }
            else
            {
                e.CanExecute = SessionLoaded && Singleton<CodeManager>.Instance.CurrentElement != null;
            }
        }

        public void CanPublish(object sender, CanExecuteRoutedEventArgs e)
        {
            // Compressed sessions can only be unpacked. Publish, author and save are enabled only
            // for uncompressed sessions, and unpack only for compressed ones.
            e.CanExecute = _sm.IsSessionLoaded && !_sm.IsCompressed;
        }

        public void CanUnpack(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _sm.IsSessionLoaded && _sm.IsCompressed;
        }

        public void CanAuthor(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _sm.IsSessionLoaded && !_sm.IsCompressed;
        }

        public void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _sm.IsSessionLoaded && !_sm.IsCompressed;
        }

        public void OnFileOpen(object sender, RoutedEventArgs e)
        {
            OpenSession();
        }

        public void OnFileClose(object sender, RoutedEventArgs e)
        {
            // The prompt appears only when the session is loaded, uncompressed, authorable and
            // changed. Yes saves and closes, No closes without saving, and any other result leaves
            // the session open.
            if (_sm.IsSessionLoaded && !_sm.IsCompressed && Singleton<AuthoringManager>.Instance.CanAuthor && _sm.HasSessionChanged())
            {
                switch (Singleton<FeedbackManager>.Instance.ConfirmCancelFmt(Properties.Resources.UnsavedChangesTitle, Properties.Resources.UnsavedChanges, _sm.CurrentFileName))
                {
                    case MessageBoxResult.No:
                        CloseSession();
                        break;
                    case MessageBoxResult.Yes:
                        _sm.Save();
                        CloseSession();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                CloseSession();
            }
        }

        public void OnPlay(object sender, RoutedEventArgs e)
        {
            _sbm.Play();
        }

        public void OnPause(object sender, RoutedEventArgs e)
        {
            _sbm.Pause();
        }

        public void OnStop(object sender, RoutedEventArgs e)
        {
            _sbm.Stop();
        }

        public void OnNext(object sender, RoutedEventArgs e)
        {
            _tocMgr.MoveNext();
        }

        public void OnPrev(object sender, RoutedEventArgs e)
        {
            _tocMgr.MovePrevious();
        }

        public void OnFileExit(object sender, RoutedEventArgs e)
        {
            // Same confirmation as OnFileClose, except that the window is closed instead of the
            // session; cancelling keeps the application running.
            if (_sm.IsSessionLoaded && !_sm.IsCompressed && Singleton<AuthoringManager>.Instance.CanAuthor && _sm.HasSessionChanged())
            {
                switch (Singleton<FeedbackManager>.Instance.ConfirmCancelFmt(Properties.Resources.UnsavedChangesTitle, Properties.Resources.UnsavedChanges, _sm.CurrentFileName))
                {
                    case MessageBoxResult.No:
                        Close();
                        break;
                    case MessageBoxResult.Yes:
                        _sm.Save();
                        Close();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                Close();
            }
        }

        public void OnMinimize(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        public void OnShowCode(object sender, RoutedEventArgs e)
        {
            // In viewing mode the code is shown through the storyboard manager. In authoring mode
            // the current element's code examples are opened for editing, owned by the main
            // window.
            if (!Singleton<AuthoringManager>.Instance.IsAuthoring)
            {
                _sbm.ShowCode();
            }
            else
            {
                Singleton<AuthoringManager>.Instance.EditCodeExamples(System.Windows.Application.Current.MainWindow, Singleton<CodeManager>.Instance.CurrentElement);
            }
        }

        public void OnHelp(object sender, RoutedEventArgs e)
        {
            LaunchHelp();
        }

        void OnFullScreen(object sender, RoutedEventArgs e)
        {
            if( IsFullScreen )
            {
                ExitFullScreenMode();
            }
            else
            {
               LaunchFullScreenMode();
            }
        }

        public void OnToggleMode(object sender, RoutedEventArgs e)
        {
            EnsureStopped();
            // One handler serves both mode commands: authoring is on only when the executed
            // command is AuthorMode. The cast requires that this handler be invoked for a command
            // execution.
            Singleton<AuthoringManager>.Instance.IsAuthoring = ((ExecutedRoutedEventArgs)e).Command == TTCommands.AuthorMode;
            // Forces the CanExecute handlers to run again, because the mode change affects
            // CanLoadSolution and others.
            CommandManager.InvalidateRequerySuggested();
        }

        public void OnPublish(object sender, RoutedEventArgs e)
        {
            EnsureStopped();
            Singleton<AuthoringManager>.Instance.Publish();
        }

        public void OnValidate(object sender, RoutedEventArgs e)
        {
            EnsureStopped();
            if (_sm.ValidateSession())
            {
                Singleton<FeedbackManager>.Instance.ShowInfoMessage(Properties.Resources.ValidationTitle, Properties.Resources.ValidationText);
            }
        }

        public void OnUnpack(object sender, RoutedEventArgs e)
        {
            EnsureStopped();
            _sm.UnpackSession();
        }

        public void OnNew(object sender, RoutedEventArgs e)
        {
            EnsureStopped();
            this.CloseSession();
            // Only a session that was actually created is loaded, and then the window switches to
            // authoring mode.
            if (_sm.NewSession())
            {
                this.LoadSession(_sm.CurrentFileName);
                Singleton<AuthoringManager>.Instance.IsAuthoring = true;
            }
        }

        public void OnSave(object sender, RoutedEventArgs e)
        {
            _sm.Save();
            new MessageDialog(Properties.Resources.SessionSavedTitle, Properties.Resources.SessionSavedMessage)
            {
                Owner = Window.GetWindow(this)
            }.ShowDialog();
        }
        #endregion
        #region Event handlers
        void Duration_ValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetDuration((TimeSpan)e.NewValue);
        }

        private void DiscreteValueChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            // Every animated change of DiscreteValue is passed to the storyboard manager.
            _sbm.CallEventHandler(property, args);
        }
        #endregion

        /// <summary>
        /// The order matters: the managers must exist before the bindings and before the state
        /// restore, and InitAnimationProperties needs _sbm. The nav items get their handlers only
        /// after RestoreState has expanded and selected one.
        /// </summary>
        private void Main_Loaded(object sender, RoutedEventArgs e)
        {
            this.CreateManagers();
            this.CreateBindings();
            Singleton<DatabaseManager>.Instance.RefreshDataSources(null);
            this.RestoreState();
            SetLogos();

            ucTOC.tvTOC.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(tvTOC_SelectedItemChanged);

            TopPanel.mnuMain.Visibility = (Singleton<AuthoringManager>.Instance.CanAuthor ? Visibility.Visible : Visibility.Hidden);
            InitAnimationProperties();
            HookNavBarItemsExpanded();
            CheckVersions();
            
            // With a check due and auto-update on, the update check runs and the timer waits for
            // its answer. In every other case the timer starts right away.
            if (TimeToCheckForUpdates() == true)
            {
                if (Singleton<UserProfileManager>.Instance.Profile.AutoUpdate == true)
                {
                    CheckForUpdates();
                }
                else
                {
                    SetWaitTime();
                }
            }
            else
            {
                SetWaitTime();
            }
        }
        
       /// <summary>
       /// This can be called from a non-UI thread, so work on the window goes through
       /// Dispatcher.Invoke.
       /// </summary>
       public void _aum_NotifyTrainer(object sender, NotifyEventArgs nea)
        {
            if (nea.OpenTrainer == true)
            {
                Singleton<ProgressManager>.Instance.HideMessage();
                // The timer must be made on the UI thread, whose message loop makes it tick.
                this.Dispatcher.Invoke(new Action(SetWaitTime));
                return;
            }

            //Bootstrap issue only if nea.OpenTrainer is false
            _IsBootStrap = true;
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
            {
                this.Close();
            }
            )
            );
          
        }


        private void _tmTimer_Tick(object sender, EventArgs e)
        {
            _tmTimer.Enabled = false;
            var up = Singleton<UserProfileManager>.Instance.Profile;
            // LaunchCount is raised on every launch that reaches this tick, so the welcome video
            // plays only on the first one.
            up.LaunchCount++;
            if (up.LaunchCount == 1)
            {
                ShowWelcomeVideo();
            }
            else
            {
                string[] cmdLineArgs = Environment.GetCommandLineArgs();
                // Length 2 means the program path plus exactly one argument, which is taken as a
                // session file; any other count loads nothing.
                if (cmdLineArgs != null && cmdLineArgs.Length == 2)
                {
                    this.LoadSession(cmdLineArgs[1]);
                }
            }
        }

        void tvTOC_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Scrolls the newly selected TOC entry into view.
            TreeViewHelper.BringItemIntoView(ucTOC.tvTOC, e.NewValue);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;

            if (source != null)
            {
                IntPtr handle = source.Handle;
            }
        }

        private void codePreview_CodePreviewActivated(object sender, EventArgs e)
        {
            // Activating the preview shows the code the same way the show-code command does in
            // viewing mode.
            _sbm.ShowCode();
        }

        private void TopPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing on the top panel drags the whole window.
            this.DragMove();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // The two key checks are independent: Escape leaves full screen and Return enters it,
            // and each call does nothing if the window is already in that state.
            if (e.Key == Key.Escape)
            {
               ExitFullScreenMode();
            }
            if (e.Key == Key.Return)
            {
                LaunchFullScreenMode();
            }
        }

        private void btnShowCode_MouseEnter(object sender, MouseEventArgs e)
        {
            // In viewing mode hovering expands the code preview, and the tooltip is turned off
            // while the preview is open.
            if (!Singleton<AuthoringManager>.Instance.IsAuthoring)
            {
                codePreview.Maximize();

                // Disable tooltip 
                ToolTipService.SetIsEnabled(sender as Button, false);
            }
            else
            {
                // Reenable tooltip
                ToolTipService.SetIsEnabled(sender as Button, true);
                // Rebind data context since its lost this.DataContext;
                (sender as Button).DataContext = Singleton<CodeManager>.Instance.CurrentElement;
            }
        }

        private void btnShowCode_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!Singleton<AuthoringManager>.Instance.IsAuthoring)
            {
                codePreview.Minimize();
            }
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The dialog shows the exception's type name, message and stack trace; marking it
            // handled stops the dispatcher from ending the application.
            Singleton<FeedbackManager>.Instance.ShowErrorMessageFmt(Properties.Resources.UnhandledExceptionTitle, Properties.Resources.UnhandledExceptionTitleFormatString, e.Exception.GetType().Name, e.Exception.Message, e.Exception.StackTrace);
            e.Handled = true;
        }

        private void tvi_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem ourTVI = (TreeViewItem)sender;
            // Makes the nav bar an accordion: when one top-level item expands, every other
            // expanded one collapses.
            if (ourTVI.IsExpanded)
            {
                DependencyObject depObj = null;
                TreeViewItem otherTVI;

                foreach (object item in tvNavBar.Items)
                {
                    depObj = tvNavBar.ItemContainerGenerator.ContainerFromItem(item);
                    if (depObj is TreeViewItem)
                    {
                        otherTVI = (TreeViewItem)depObj;
                        //collapse if exanded and not sender
                        if ((otherTVI != ourTVI) && otherTVI.IsExpanded)
                        {
                            otherTVI.IsExpanded = false;
                        }
                    }
                }
            }

        }

        private void tvi_Selected(object sender, RoutedEventArgs e)
        {
            // Selected bubbles up from nested items, so only a selection of the nav item itself
            // expands it, which in turn collapses its siblings through tvi_Expanded.
            if (e.OriginalSource == sender)
            {
                TreeViewItem tvi = (TreeViewItem)sender;
                if (!tvi.IsExpanded)
                    tvi.IsExpanded = true;
            }
        }

        private void TT_Closed(object sender, EventArgs e)
        {
            // Cleanup runs only after closing has finished, so it can use the answer TT_Closing
            // stored in _deleteTempFiles.
            this.DoCleanup();
        }

        private void Collapse_Completed(object sender, EventArgs e)
        {
            // Fixes the final layout after the collapse animation and records it; Expand_Completed
            // is the mirror image.
            RightPanel.Width = 0;
            _state = TrainerWindowState.Collapsed;
        }

        private void Expand_Completed(object sender, EventArgs e)
        {
            RightPanel.Width = RIGHT_PANEL_WIDTH;
            _state = TrainerWindowState.Normal;
        }
       
        private void ResizeGrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A single press starts a drag: it captures the mouse so moves keep arriving outside
            // the grip, and records the start point in screen coordinates.
            if (e.ClickCount == 1)
            {
                (sender as FrameworkElement).CaptureMouse();
                _ptOriginalPoint = Mouse.GetPosition(sender as FrameworkElement);
                _ptOriginalPoint = (sender as FrameworkElement).PointToScreen(_ptOriginalPoint);
                _originalWidth = this.ActualWidth;
                _originalHeight = this.ActualHeight;
                _resizeStarted = true;
                e.Handled = true;
            }
            if (e.ClickCount == 2)
            {
                // A double click resets the size: 642 wide when collapsed or 1024 otherwise, and
                // 736 high, then refreshes the toggle targets.
                if (_state == TrainerWindowState.Collapsed)
                    this.Width = DEFAULT_WINDOW_WIDTH - RIGHT_PANEL_WIDTH;
                else
                    this.Width = DEFAULT_WINDOW_WIDTH;
                this.Height = DEFAULT_WINDOW_HEIGHT;
                UpdateToggleButtonStoryboards();
            }
        }

        private void ResizeGrip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement elt = sender as FrameworkElement;
            // A drag ends only if this element held the capture; the toggle targets are then
            // recomputed from the new width.
            if (elt.IsMouseCaptured)
            {
                _resizeStarted = false;
                elt.ReleaseMouseCapture();
                UpdateToggleButtonStoryboards();
            }
            e.Handled = true;
        }

        private void ResizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            Point ptCurrent;
            double deltaHorizontal = 0;
            double deltaVertical = 0;
            if (_resizeStarted)
            {
                if ((sender as FrameworkElement).IsMouseCaptured)
                {
                    ptCurrent = Mouse.GetPosition(sender as FrameworkElement);
                    ptCurrent = (sender as FrameworkElement).PointToScreen(ptCurrent);
                    // Deltas are measured in screen coordinates, because the grip moves with the
                    // window as it resizes.
                    deltaHorizontal = ptCurrent.X - _ptOriginalPoint.X;
                    deltaVertical = ptCurrent.Y - _ptOriginalPoint.Y;

                    // Each dimension is applied only while it stays in range. For example, an
                    // original height of 500 dragged up by 100 gives 400, below 420, so the height
                    // is left at its last accepted value.
                    if ((_originalHeight + deltaVertical) >= MIN_WINDOW_HEIGHT)
                        this.Height = _originalHeight + deltaVertical;
                    // The width changes only while the part left of the right panel stays at least
                    // as wide as LeftPanel.MinWidth.
                    if ((_originalWidth + deltaHorizontal - RightPanel.Width) >= LeftPanel.MinWidth)
                        this.Width = _originalWidth + deltaHorizontal;
                }
            }
            e.Handled = true;
        }


        private void AnimateRightPanelMin_Completed(object sender, EventArgs e)
        {
            // Applies the target width computed before the animation, then recomputes the targets
            // for the next toggle.
            this.Width = _newWidthMin;
            UpdateToggleButtonStoryboards();
        }

        private void AnimateRightPanelMax_Completed(object sender, EventArgs e)
        {
            this.Width = _newWidthMax;
            UpdateToggleButtonStoryboards();
        }

        private void tbCurrentTime_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each click switches the current-time display to its next mode.
            _sbm.CycleTimeMode();
        }

        private void tviPreferences_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the preferences as a modal dialog owned by this window.
            new PreferencesDialog() { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void TT_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_IsBootStrap)
            {
                UserProfile up = Singleton<UserProfileManager>.Instance.Profile;
                // Mirrors DoCleanup's conditions but asks only when warnings are on. The answer is
                // kept for DoCleanup, which runs after the window has closed.
                if (up.DeleteTempFilesOnShutdown && // THIS USER PROFILE SAYS WE SHOULD
                   (up.CloseVSOnShutdown || !_vsm.HasRunningInstances) && // VS AINT RUNNIN'
                   (_vsm.HasTempFiles()) && // WE GOT SHIT TO CLEAN UP
                   (up.WarnBeforeDeletingTempFiles)) // USER CARES
                {
                    _deleteTempFiles = ShowDeleteWarning();
                }
            }
        }

        private void tviAbout_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            new AboutDialog() { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void ImageVSExpress_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the click does not bubble further, then the linked site is opened.
            e.Handled = true;
            Singleton<StoryBoardManager>.Instance.LaunchWebSite(BrowserHelper.VSExpressUrl);
        }

        private void ImageTelerik_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            Singleton<StoryBoardManager>.Instance.LaunchWebSite(BrowserHelper.TelerikUrl);
        }
    }

}
