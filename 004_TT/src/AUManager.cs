/*
 * Runs an update check and reports the outcome through events. StartUpdateCheck creates a
 * BackgroundWorker whose DoWork calls GetTheUpdates, so the Thread.Sleep pauses between status
 * messages block only the worker thread. GetTheUpdates chooses between the optional-component path
 * and a normal update check, queries the service, and, when updates exist, subscribes to the
 * service manager's progress and completion events before starting the download. The completion
 * handler unsubscribes and then either launches the bootstrap utility or cleans up. It then raises
 * NotifyTrainer and _TTUpdateNotification, or NotifyCodeManger, depending on the shared
 * _OnlyOptionalComponents flag.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using TT.Properties;

namespace TT
{
    public class NotifyEventArgs
    {
        /// <summary>
        /// Tells listeners whether to open; _um_UpdateComplete passes false when the bootstrap
        /// utility is being launched.
        /// </summary>
        public bool OpenTrainer { get; set; }
    }

    public delegate void NotifyEventHandler(object sender, NotifyEventArgs nea);

    class AUManager
    {
        public event NotifyEventHandler NotifyTrainer;
        public event NotifyEventHandler NotifyCodeManger;

        #region Properties

        /// <summary>
        /// OnNotifyTrainer invokes this together with NotifyTrainer, but because it is a settable
        /// property, assigning it replaces any earlier handler instead of adding one.
        /// </summary>
        public NotifyEventHandler _TTUpdateNotification { get; set; }

        #endregion

        #region Private Declarations

        private UpdateServiceManager _usm;
        private BackgroundWorker _bw;
        /// <summary>
        /// Set by SetupComponentDownload and cleared only in UpdateComplete's optional branch;
        /// DetermineUpdateSequence and UpdateComplete both branch on it.
        /// </summary>
        private bool _OnlyOptionalComponents;

        #endregion

        #region Public Methods

        public List<ClientComponent> OptionalClientList { get; set; }

        /// <summary>
        /// Must be called before StartUpdateCheck or GetTheUpdates for the optional-component
        /// request to be made instead of the normal update check.
        /// </summary>
        public void SetupComponentDownload(List<ClientComponent> componentList)
        {
            _OnlyOptionalComponents = true;
            OptionalClientList = componentList;
        }

        /// <summary>
        /// Blocking and sequential: each message is held with a sleep, so it is meant to run off
        /// the UI thread, as bw_DoWork does.
        /// </summary>
        public void GetTheUpdates()
        {
            _usm = Singleton<UpdateServiceManager>.Instance;

            DetermineUpdateSequence();

            MessageHoldTime(1000);

            if (_usm.CheckForService())
            {
                Singleton<ProgressManager>.Instance.ShowMessage(Resources.ConnectedToUpdateServer, false);
                MessageHoldTime(500);

                if (_usm.UpdatesAreAvailable())
                {
                    Singleton<ProgressManager>.Instance.ShowMessage(Resources.DownloadingAndInstalling, false);
                    MessageHoldTime(1000);
                    Singleton<ProgressManager>.Instance.SetPercent(0);
                    // Handlers are attached only on this path and detached in _um_UpdateComplete,
                    // so repeated runs do not accumulate duplicate subscriptions.
                    _usm.DownloadProgressChanged += (_um_DownloadProgressChanged);
                    _usm.UnpackProgressChanged  += (_um_UnpackProgressChanged);
                    _usm.UpdateComplete += (_um_UpdateComplete);
                    _usm.GetTheUpdates(null);
                }
                else
                    UpdateComplete();
            }
            else
                ServiceNotFound();
        }

        public void StartUpdateCheck()
        {
            // A fresh worker is built on each call; its handlers are removed again in
            // bw_RunWorkerCompleted.
            SetupBackgroundWorker();
            _bw.RunWorkerAsync();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs before CheckForService, so the service manager is already configured for the
        /// optional or authoring request when availability is checked.
        /// </summary>
        private void DetermineUpdateSequence()
        {
            if (_OnlyOptionalComponents)
            {
                _usm.OptionalComponentDownload(OptionalClientList, true);
                Singleton<ProgressManager>.Instance.ShowMessage(Resources.RequestOptionalComponents, false);
            }
            else
            {
                CheckForAuthoring();
                Singleton<ProgressManager>.Instance.ShowMessage(Resources.CheckingForUpdates, false);
            }
        }

        private void CheckForAuthoring()
        {
            if (Singleton<AuthoringManager>.Instance.Publisher != null)
                _usm.AuthoringMode();
        }

        /// <summary>
        /// Blocks the current thread for delay milliseconds so the last status message stays
        /// readable; for example, 1000 holds it for one second.
        /// </summary>
        private void MessageHoldTime(int delay)
        {
            Thread.Sleep(delay);
        }

        private void LaunchCode(bool launch)
        {
            NotifyEventArgs _nea = new NotifyEventArgs {OpenTrainer = launch};
            OnNotifyCodeManager(this, _nea);
        }

        protected void OnNotifyCodeManager(object sender, NotifyEventArgs nea)
        {
            if (NotifyCodeManger != null)
                NotifyCodeManger(sender, nea);
        }

        /// <summary>
        /// With bootstrap true, shows the closing message, waits two seconds, and starts the
        /// bootstrap utility before listeners are notified with the given open value.
        /// </summary>
        private void OpenTrainer(bool open, bool bootstrap)
        {
            NotifyEventArgs _nea = new NotifyEventArgs {OpenTrainer = open};

            if (bootstrap)
            { 
                Singleton<ProgressManager>.Instance.ShowMessage(Resources.ClosingTrainerToFinishInstall, false);
                MessageHoldTime(2000);
                _usm.LaunchBootStrapUtility();
            }

            OnNotifyTrainer(this, _nea);
        }

        /// <summary>
        /// Both listeners receive the same arguments, and either may be absent.
        /// </summary>
        protected void OnNotifyTrainer(object sender, NotifyEventArgs nea)
        {
            if (NotifyTrainer != null)
                NotifyTrainer(sender, nea);

            if (_TTUpdateNotification != null)
                _TTUpdateNotification(sender, nea);
        }

        /// <summary>
        /// Cleanup runs before the outcome is raised. A normal check then asks to open the trainer,
        /// while an optional-component run notifies the code manager instead.
        /// </summary>
        private void UpdateComplete()
        {
            Singleton<ProgressManager>.Instance.ShowMessage(Resources.UpdateComplete, false);
            MessageHoldTime(500);                

            _usm.ReplaceClientList();
            _usm.DeleteTempFiles();
            _usm.Clear();

            if (!_OnlyOptionalComponents)
                OpenTrainer(true, false);
            else
            {
                LaunchCode(true);
                // Reset so the next run performs a normal update check.
                _OnlyOptionalComponents = false;
            }
        }

        /// <summary>
        /// Even without a server, listeners are still told to open the trainer, so the application
        /// continues without updating.
        /// </summary>
        private void ServiceNotFound()
        {
            Singleton<ProgressManager>.Instance.ShowMessage(Resources.UpdateServerNotFound, false);
            MessageHoldTime(2000);
            OpenTrainer(true, false);
        }

        private void SetupBackgroundWorker()
        {
            _bw = new BackgroundWorker {WorkerSupportsCancellation = true};
            _bw.DoWork += bw_DoWork;
            _bw.RunWorkerCompleted += bw_RunWorkerCompleted;
        }

        #endregion

        #region Event Handlers

        private void _um_DownloadProgressChanged(object sender, UpdateEventArgs e)
        {
            if (e.UpdateMode == UpdateMode.DownloadStarting)
                Singleton<ProgressManager>.Instance.ShowMessage(string.Format(Resources.DownloadingFile, e.Filename), true);

            // The "download complete" message appears only when a download ends at exactly 100
            // percent.
            if (e.UpdateMode == UpdateMode.DownloadEnding)
            {
                if (e.PercentComplete == 100)
                    Singleton<ProgressManager>.Instance.ShowMessage(Resources.DownloadComplete, true);
            }

            // The bar is updated for every event, whatever its mode.
            Singleton<ProgressManager>.Instance.SetPercent(e.PercentComplete);
        }

        private void _um_UnpackProgressChanged(object sender, UpdateEventArgs e)
        {
            if (e.UpdateMode == UpdateMode.UnpackStarting)
                Singleton<ProgressManager>.Instance.ShowMessage(string.Format(Resources.InstallingFile, e.Filename), true);

            if (e.UpdateMode == UpdateMode.UnpackEnding)
                Singleton<ProgressManager>.Instance.ShowMessage(string.Format(Resources.InstallComplete, e.Filename), true);

            Singleton<ProgressManager>.Instance.SetPercent(e.PercentComplete);
        }

        private void _um_UpdateComplete(object sender, UpdateEventArgs e)
        {
            // The client list is updated before the handlers are detached and before the bootstrap
            // decision is made.
            _usm.UpdateClientList();
            _usm.DownloadProgressChanged -= (_um_DownloadProgressChanged);
            _usm.UnpackProgressChanged -= (_um_UnpackProgressChanged);
            _usm.UpdateComplete -= (_um_UpdateComplete);

            // The service manager decides whether the install must be finished by the bootstrap
            // utility. If it must, the trainer is told not to open.
            if (_usm.LaunchBootStrap)
                OpenTrainer(false, true);
            else
                UpdateComplete();
        }

        #endregion

        #region BackgroundWorker Event Handlers

        /// <summary>
        /// Exceptions thrown inside GetTheUpdates on the worker surface here as e.Error and are
        /// passed to the feedback manager.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _bw.DoWork -= bw_DoWork;
            _bw.RunWorkerCompleted -= bw_RunWorkerCompleted;

            if (e.Error != null)
                Singleton<FeedbackManager>.Instance.ShowException(e.Error);
        }
        
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            GetTheUpdates();
            e.Result = true;
        }

        #endregion
    }
}
