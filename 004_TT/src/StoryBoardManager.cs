/*
 * Drives playback of a storyboard whose first child is a MediaTimeline. It keeps the timeline
 * slider, the status-bar time text, the TOC, the code view and the highlights aligned with one
 * time offset. Every offset change goes through SetCurrentTimeOffset, under a static lock and the
 * _isChanging flag. The Initiator property names the source of the change, and that source is not
 * written back to, which keeps the views from bouncing updates between each other. Init must run
 * first because every other member uses the controls it stores. Load subscribes to storyboard time
 * updates and Clear unsubscribes and resets the state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;

namespace TT
{
    /// <summary>
    /// Marks where an offset change started: User is the resting value, BG covers storyboard ticks
    /// and command callbacks, TOC the table of contents, and Storyboard a slider drag.
    /// </summary>
    public enum Initiator { User, BG, TOC, Storyboard }
    /// <summary>
    /// The four status-bar formats, stepped through in declaration order by CycleTimeMode.
    /// </summary>
    enum TimeMode { TimeElapsed, SecondsElapsed, TimeRemaining, SecondsRemaining }

    public class StoryBoardManager
    {
        /// <summary>
        /// Static, so one lock is shared by every instance. C# lock is reentrant on one thread, so
        /// nested calls reach the _isChanging check instead of deadlocking.
        /// </summary>
        static object syncRoot = new object();

        //fires every second
        System.Windows.Forms.Timer _tmTimer = new System.Windows.Forms.Timer();
        bool _isPlaying = false;
        bool _isPaused = false;
        /// <summary>
        /// Offset to seek to on the next Resume; Pause records it, and SetCurrentTimeOffset stores
        /// it while not playing.
        /// </summary>
        TimeSpan? _resumeFromTime = null;

        Run _tbCurrentTime = null;
        Slider _sldTimeLine = null;
        DiscreteKeyFrameManager _frameManager = null;
        Storyboard _sb = null;
        MediaTimeline _mt = null;

        System.Windows.Controls.Grid _mediaGrid = null;

        /// <summary>
        /// True while SetCurrentTimeOffset is fanning out an offset; nested offset changes and
        /// storyboard tick updates return early while it is set.
        /// </summary>
        bool _isChanging = false;
        Initiator _initiator;

        Window _mainWindow = null;

        Button _btnPlay = null;
        Button _btnPause = null;
        Button _btnStop = null;
        MediaElement _meMedia = null;

        ProgressManager _pm = null;
        AuthoringManager _am = null;
        TOCManager _tocm = null;
        /// <summary>
        /// Volume remembered by Mute for UnMute to restore.
        /// </summary>
        double _oldVolume = 0;

        TimeMode _timeMode = TimeMode.TimeElapsed;

        /// <summary>
        /// Fetches the shared managers; the control fields stay null until Init.
        /// </summary>
        public StoryBoardManager()
        {
            _pm = Singleton<ProgressManager>.Instance;
            _am = Singleton<AuthoringManager>.Instance;
            _tocm = Singleton<TOCManager>.Instance;
        }

        //initiator makes sure, the sync routines don't recursively call one another
        public Initiator Initiator
        {
            get { return _initiator; }
            set { _initiator = value; }
        }

        public double Volume
        {
            get { return _meMedia == null ? 0 : _meMedia.Volume; }
            set
            {
                if (_meMedia != null)
                    _meMedia.Volume = value;
            }
        }

        /// <summary>
        /// Play is allowed when stopped or paused, but not while already running; Stop while
        /// running or paused.
        /// </summary>
        public bool CanPlay { get { return !_isPlaying || _isPaused; } }
        /// <summary>
        /// Stop is also allowed while paused, since a paused run still holds a resume point.
        /// </summary>
        public bool CanStop { get { return _isPlaying || _isPaused; } }

        public bool IsPlaying { get { return _isPlaying; } }
        public bool IsPaused { get { return _isPaused; } }

        /// <summary>
        /// Reads the storyboard clock in seconds and writes through SetCurrentTimeOffset, so one
        /// assignment updates every view.
        /// </summary>
        public double CurrentOffset
        {
            get
            {
                return GetCurrentOffset().Value.TotalSeconds;
            }
            set
            {
                SetCurrentTimeOffset(value);
            }
        }

        /// <summary>
        /// Play and pause buttons are never both visible: paused or stopped shows Play and playing
        /// shows Pause. Stop is not touched.
        /// </summary>
        private void UpdateButtonVisibilities()
        {
            if (_btnPlay != null)
                _btnPlay.Visibility = _isPlaying ? Visibility.Hidden : Visibility.Visible;
            if (_btnPause != null)
                _btnPause.Visibility = _isPlaying ? Visibility.Visible : Visibility.Hidden;
        }

        private void SetHighlight(List<Highlight> highlightItems)
        {
            Singleton<HighlightManager>.Instance.SetContent(highlightItems);
        }

        #region Init Playback
        /// <summary>
        /// Rebuilds the key-frame schedule from scratch, registering each TOC, source and highlight
        /// command at its KeyTime so the frame manager can fire them as playback passes.
        /// </summary>
        public void ConfigureFrameManager()
        {
            _frameManager.Clear();

            foreach (TTTOCCommand tc in _tocm.TOCCommands)
                _frameManager.AddEventHandler(tc.KeyTime, tc);

            foreach (TTSourceCommand tc in Singleton<CodeManager>.Instance.SourceCommands)
                _frameManager.AddEventHandler(tc.KeyTime, tc);

            foreach (TTHighlightCommand tc in Singleton<HighlightManager>.Instance.HighlightCommands)
                _frameManager.AddEventHandler(tc.KeyTime, tc);
        }

        #endregion

        #region Play Slider
        /// <summary>
        /// Example with a duration of 00:05:00 and ts 90.7 s: TimeElapsed gives 00:01:30,
        /// SecondsElapsed gives 91 (f0 rounds), TimeRemaining gives 00:03:29 and SecondsRemaining
        /// gives 209. Nothing changes when the duration has no TimeSpan.
        /// </summary>
        void SetTimeInStatusBar(System.TimeSpan ts)
        {
            string strTime = string.Empty;
            System.TimeSpan reverse;
            if (Duration.Value.HasTimeSpan)
            {
                reverse = Duration.Value.TimeSpan - ts;

                switch (_timeMode)
                {
                    case TimeMode.TimeElapsed: strTime = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds); break;
                    case TimeMode.SecondsElapsed: strTime = string.Format("{0:f0}", ts.TotalSeconds); break;
                    case TimeMode.TimeRemaining: strTime = string.Format("{0:00}:{1:00}:{2:00}", reverse.Hours, reverse.Minutes, reverse.Seconds); break;
                    case TimeMode.SecondsRemaining: strTime = string.Format("{0:f0}", reverse.TotalSeconds); break;
                }

                _tbCurrentTime.Text = strTime;
            }
        }

        /// <summary>
        /// Cycle order is TimeElapsed, SecondsElapsed, TimeRemaining, SecondsRemaining, then back.
        /// The tooltip follows the mode and the text is redrawn from the slider position.
        /// </summary>
        public void CycleTimeMode()
        {
            switch (_timeMode)
            {
                case TimeMode.TimeElapsed: _timeMode = TimeMode.SecondsElapsed; break;
                case TimeMode.SecondsElapsed: _timeMode = TimeMode.TimeRemaining; break;
                case TimeMode.TimeRemaining: _timeMode = TimeMode.SecondsRemaining; break;
                case TimeMode.SecondsRemaining: _timeMode = TimeMode.TimeElapsed; break;
            }

            switch (_timeMode)
            {
                case TimeMode.TimeElapsed:
                case TimeMode.SecondsElapsed:
                    _tbCurrentTime.ToolTip = "Elapsed time"; break;
                case TimeMode.TimeRemaining:
                case TimeMode.SecondsRemaining:
                    _tbCurrentTime.ToolTip = "Remaining time"; break;
            }

            SetTimeInStatusBar(TimeSpan.FromSeconds(_sldTimeLine.Value));
        }

        /// <summary>
        /// Only whole seconds reach the slider. With the slider at 10, a ts of 10.8 s changes
        /// nothing, while 11.1 s sets it to 11. Fewer writes mean fewer ValueChanged events.
        /// </summary>
        private void SetTimeOnSlider(System.TimeSpan ts, bool syncStatusbar)
        {
            double seconds = Math.Floor(ts.TotalSeconds);

            if (Math.Floor(_sldTimeLine.Value) != seconds)
            {
                _sldTimeLine.Value = seconds;
                if (syncStatusbar)
                    SetTimeInStatusBar(ts);
            }
        }

        /// <summary>
        /// The tick handler disables the timer before playing, so each enable yields exactly one
        /// Play about one second later.
        /// </summary>
        private void InitTimer()
        {
            _tmTimer.Enabled = false;
            _tmTimer.Interval = 1000;
            _tmTimer.Tick += new EventHandler(_tmTimer_Tick);
        }

        /// <summary>
        /// Falls back to the stored resume point, or zero, when the storyboard cannot report its
        /// time.
        /// </summary>
        private TimeSpan? GetCurrentOffset()
        {
            TimeSpan? ts;

            try { ts = _sb.GetCurrentTime(_mediaGrid); }
            catch { ts = _resumeFromTime != null ? _resumeFromTime : TimeSpan.FromSeconds(0); }

            return ts;
        }

        /// <summary>
        /// Each target is skipped when it started the change. A slider drag (Storyboard) does not
        /// move the slider. TOC does not rewrite the TOC. BG (a storyboard tick or a command
        /// callback) does not seek the storyboard or reset code and highlights, because they are
        /// already there.
        /// </summary>
        private void SetCurrentTimeOffset(double newOffset)
        {
            lock (syncRoot)
            {
                if (!_isChanging)
                {
                    try
                    {
                        _isChanging = true;

                        TimeSpan ts = TimeSpan.FromSeconds(newOffset);
                        SetTimeInStatusBar(ts);

                        if (Initiator != Initiator.Storyboard)
                            SetTimeOnSlider(ts, false);

                        if (Initiator != Initiator.TOC)
                        {
                            if (_tocm != null)
                                _tocm.CurrentOffset = newOffset;
                        }

                        if (Initiator != Initiator.BG)
                        {
                            if (IsPlaying)
                            {
                                // Seeking only makes sense on a running storyboard; when stopped
                                // or paused, the offset is kept for Resume instead.
                                _sb.SeekAlignedToLastTick(_mediaGrid, ts, TimeSeekOrigin.BeginTime);
                                _mediaGrid.InvalidateVisual();
                            }
                            else
                                _resumeFromTime = ts;
                        }
                        
                        if (Initiator != Initiator.BG)
                            Singleton<CodeManager>.Instance.SetCodeForTimeOffset(newOffset);

                        if (Initiator != Initiator.BG)
                            Singleton<HighlightManager>.Instance.SetHighlightForTimeOffset(newOffset);

                        // A TOC jump or slider drag while paused starts the one-shot timer, so
                        // playback resumes from the new point after about a second.
                        if (Initiator != Initiator.BG && Initiator != Initiator.User && IsPaused)
                            _tmTimer.Enabled = true;

                        UpdateButtonVisibilities();
                        // The playback state may have changed, so WPF is asked to re-evaluate
                        // command CanExecute states.
                        CommandManager.InvalidateRequerySuggested();
                    }
                    finally
                    {
                        // Reset in finally so an exception in any update still lets later changes
                        // through.
                        _isChanging = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs as the storyboard clock advances. The while ends in break, so it acts as an if over
        /// a non-null time. Times of 10 ms or less are ignored. The first real tick hides the
        /// progress message and selects the first TOC entry. Only the slider and status bar are
        /// moved here.
        /// </summary>
        void _sb_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            TimeSpan? ts;

            lock (syncRoot)
            {
                if (!_isChanging)
                {
                    try { ts = _sb.GetCurrentTime(_mediaGrid); }
                    catch { ts = null; }

                    while (ts != null)
                    {
                        if (ts.Value.TotalMilliseconds > 10)
                        {
                            if (_pm.IsShowing)
                            {
                                _pm.HideMessage();
                                _tocm.EnsureFirstSelected();
                            }

                            // BG makes the slider handler ignore the resulting ValueChanged, so a
                            // tick cannot pause and reseek playback.
                            Initiator = TT.Initiator.BG;
                            try { SetTimeOnSlider(ts.Value, true); }
                            finally { Initiator = TT.Initiator.User; }
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only drags made while Initiator is User are acted on. The value is rounded to tenths
        /// (42.37 becomes 42.4). Setting Storyboard first keeps SetCurrentTimeOffset from writing
        /// the slider back.
        /// </summary>
        void _sldTimeLine_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (Initiator == TT.Initiator.User)
            {
                Initiator = TT.Initiator.Storyboard;
                try
                {
                    Pause();
                    CurrentOffset = Math.Round(e.NewValue, 1);
                    Pause();
                }
                finally { Initiator = TT.Initiator.User; }
            }
        }

        /// <summary>
        /// Removes itself so LaunchSolution runs once, after the state change that ShowCode's Pause
        /// causes.
        /// </summary>
        void _sb_CurrentStateInvalidated(object sender, EventArgs e)
        {
            _sb.CurrentStateInvalidated -= new EventHandler(_sb_CurrentStateInvalidated);
            Singleton<CodeManager>.Instance.LaunchSolution();
        }

        void _tmTimer_Tick(object sender, EventArgs e)
        {
            _tmTimer.Enabled = false;
            Play();
        }
        #endregion

        /// <summary>
        /// Init casts the storyboard's first child to MediaTimeline, so that child must be one.
        /// Offset zero is applied before the timer is wired and before any Play.
        /// </summary>
        public void Init(Run tb, Slider sld, Grid grid, Storyboard sb, Window mainWindow, Button btnPlay, Button btnPause, Button btnStop, MediaElement meMedia)
        {
            _mainWindow = mainWindow;

            _tbCurrentTime = tb;
            _sldTimeLine = sld;
            _sldTimeLine.ValueChanged += new RoutedPropertyChangedEventHandler<double>(_sldTimeLine_ValueChanged);

            _mediaGrid = grid;
            _sb = sb;
            _mt = (MediaTimeline)sb.Children[0];

            _frameManager = new DiscreteKeyFrameManager(_sb.Children);

            _btnPlay = btnPlay;
            _btnPause = btnPause;
            _btnStop = btnStop;
            _meMedia = meMedia;

            CurrentOffset = 0;
            InitTimer();
            UpdateButtonVisibilities();
        }

        /// <summary>
        /// Points the frame manager's key-frame animation at the named element and property.
        /// </summary>
        public void RegisterAnimationProperty(string name, PropertyPath propertyPath)
        {
            Storyboard.SetTargetName(_frameManager.Frames, name);
            Storyboard.SetTargetProperty(_frameManager.Frames, propertyPath);
        }

        /// <summary>
        /// When called off the UI thread, it re-enters itself on the application dispatcher and
        /// blocks until done. The body enables the slider, rebuilds the key-frame schedule and
        /// starts listening for storyboard time changes.
        /// </summary>
        public void Load(XElement root)
        {
            if (!_sldTimeLine.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new ThreadStart(delegate
                    {
                        Load(root);
                    }));
            }
            else
            {
                _sldTimeLine.IsEnabled = true;
                ConfigureFrameManager();
                _sb.CurrentTimeInvalidated += new EventHandler(_sb_CurrentTimeInvalidated);
                _meMedia.Visibility = Visibility.Visible;
                _meMedia.InvalidateVisual();
            }
        }

        public DependencyPropertyHelper<Duration> Duration
        {
            get { return _frameManager.Duration; }
        }

        #region Initiate User Commands
        /// <summary>
        /// Marshals to the UI thread like Load. A paused run resumes. A stopped one restarts from
        /// zero, begun as controllable so the later Seek, Stop and GetCurrentTime calls work. An
        /// already playing storyboard is left alone.
        /// </summary>
        public void Play()
        {
            if (!_sb.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new ThreadStart(delegate
                    {
                        Play();
                    }));
            }
            else
            {
                if (_isPaused)
                    Resume();
                else
                {
                    if (!_isPlaying)
                    {
                        _resumeFromTime = null;
                        CurrentOffset = 0;
                        _sb.Begin(_mediaGrid, true);

                        _isPlaying = true;
                        _isPaused = false;
                    }
                }
                UpdateButtonVisibilities();
            }
        }

        /// <summary>
        /// Pausing stops the storyboard and saves its offset rather than freezing it, and Resume
        /// seeks back to that offset. The pending resume timer is cancelled.
        /// </summary>
        public void Pause()
        {
            if (_isPlaying)
            {
                _isPlaying = false;
                _isPaused = true;
                _resumeFromTime = GetCurrentOffset();
                _sb.Stop(_mediaGrid);

                _tmTimer.Enabled = false;
            }
            UpdateButtonVisibilities();
        }

        public void Resume()
        {
            if (_isPaused)
            {
                _isPlaying = true;
                _isPaused = false;

                if (_resumeFromTime != null)
                {
                    _sb.SeekAlignedToLastTick(_mediaGrid, _resumeFromTime.Value, TimeSeekOrigin.BeginTime);
                    _resumeFromTime = null;
                }

            }
            UpdateButtonVisibilities();
        }

        /// <summary>
        /// Resetting the slider raises ValueChanged while Initiator is User when it was not already
        /// zero. That reset goes through the drag handler and SetCurrentTimeOffset, so the other
        /// views also move to zero.
        /// </summary>
        public void Stop()
        {
            if (_isPlaying)
            {
                _resumeFromTime = null;
                _sb.Stop(_mediaGrid);

                _isPlaying = false;
                _isPaused = false;

                _tmTimer.Enabled = false;
            }
            else if (_isPaused)
            {
                _resumeFromTime = null;
                _isPaused = false;

                _tmTimer.Enabled = false;
            }
            _sldTimeLine.Value = 0;
            UpdateButtonVisibilities();
        }
        #endregion

        #region Clear
        public void CallEventHandler(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            //only if not paused, then the active slide will be triggered when changing the value
            if (!IsPaused)
                _frameManager.CallEventHandler(property, args);
        }

        /// <summary>
        /// Tears playback down: the timer is stopped, time updates are unsubscribed, the schedule
        /// and code and video state are cleared, and the storyboard is removed from the grid. The
        /// status bar reads zero.
        /// </summary>
        public void Clear()
        {
            _tmTimer.Enabled = false;
            _sb.CurrentTimeInvalidated -= new EventHandler(_sb_CurrentTimeInvalidated);
            _resumeFromTime = null;
            _mediaGrid.CommandBindings.Clear();

            _frameManager.Clear();

            Singleton<VideoManager>.Instance.Clear();

            _sldTimeLine.IsEnabled = false;
            _sb.Remove(_mediaGrid);
            _meMedia.Visibility = Visibility.Hidden;
            _meMedia.InvalidateVisual();

            Singleton<CodeManager>.Instance.Clear();
            SetTimeInStatusBar(default(TimeSpan));
            // The storyboard is gone, so the next Play begins it again.
            _isPlaying = false;
            _isPaused = false;
            UpdateButtonVisibilities();
        }
        #endregion

        /// <summary>
        /// While playing, launching waits on a one-shot CurrentStateInvalidated hook that Pause's
        /// Stop triggers. Otherwise the solution launches at once. The cursor is restored in
        /// finally either way.
        /// </summary>
        public void ShowCode()
        {
            Cursor c = _mainWindow.Cursor;
            try
            {
                _mainWindow.Cursor = Cursors.Wait;
                if (IsPlaying)
                {
                    _sb.CurrentStateInvalidated += new EventHandler(_sb_CurrentStateInvalidated);
                    Pause();
                }
                else
                    Singleton<CodeManager>.Instance.LaunchSolution();
            }
            finally
            {
                _mainWindow.Cursor = c;
            }
        }

        /// <summary>
        /// The name is registered on the main window so SetTargetName can resolve it. A separate
        /// storyboard runs there, outside the main playback timeline.
        /// </summary>
        public void AddAnimation(DoubleAnimation da, string targetName, DependencyObject target, PropertyPath propertyPath, EventHandler completedHandler)
        {
            _mainWindow.RegisterName(targetName, target);

            Storyboard sb = new Storyboard();
            sb.Children.Add(da);

            Storyboard.SetTargetName(da, targetName);
            Storyboard.SetTargetProperty(da, propertyPath);

            if (completedHandler != null)
                sb.Completed += completedHandler;

            sb.Begin(_mainWindow);
        }

        /// <summary>
        /// BG here updates the status bar, slider and TOC to the command's time without seeking the
        /// storyboard that fired it.
        /// </summary>
        public void SetTOCForCommand(TTTOCCommand cmd)
        {
            Initiator = TT.Initiator.BG;
            try
            {
                CurrentOffset = cmd.KeyTime.TimeSpan.TotalSeconds;
            }
            finally
            {
                Initiator = TT.Initiator.User;
            }
        }

        public void SetCodeForCommand(TTSourceCommand cmd)
        {
            Initiator = TT.Initiator.BG;
            try
            {
                Singleton<CodeManager>.Instance.SelectStartpoint(cmd);
                CommandManager.InvalidateRequerySuggested();
            }
            finally
            {
                Initiator = TT.Initiator.User;
            }
        }

        public void SetHighlightForCommand(TTHighlightCommand cmd)
        {
            Initiator = TT.Initiator.BG;
            try
            {
                SetHighlight((List<Highlight>)cmd.Parameters);
            }
            finally
            {
                Initiator = TT.Initiator.User;
            }
        }

        /// <summary>
        /// Mute and UnMute are meant as a pair; each Mute overwrites the saved volume with the
        /// current one.
        /// </summary>
        public void Mute()
        {
            _oldVolume = _meMedia.Volume;
            _meMedia.Volume = 0;
        }

        public void UnMute()
        {
            _meMedia.Volume = _oldVolume;
        }

        /// <summary>
        /// Playback is paused before the browser opens.
        /// </summary>
        public void LaunchWebSite(string url)
        {
            Pause();
            BrowserHelper.GotoURL(url);
        }
    }
}
