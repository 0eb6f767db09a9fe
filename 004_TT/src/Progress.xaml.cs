/*
 * A WPF status panel that shows a message with an optional percentage bar. Each public method
 * first checks whether it is on the dispatcher's thread. If it is not, the method re-invokes
 * itself through Dispatcher.Invoke, so a worker-thread caller waits until the UI change is done.
 * ShowMessage resets the panel and starts the sbMain storyboard, and SetPercent sizes rctComplete
 * as a fraction of rctProgress. HideMessage stops the storyboard and clears everything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Threading;

namespace TT
{
    /// <summary>
    /// Interaction logic for Progress.xaml
    /// </summary>
    public partial class Progress : UserControl
    {
        #region Private Declarations

        private Storyboard _sbMain;

        #endregion

        #region Constructor

        public Progress()
        {
            InitializeComponent();

            _sbMain = (Storyboard)FindResource("sbMain");
        }

        #endregion

        #region Public Methods

        public void ShowMessage(string message, bool showPercent)
        {
            // Invoke is synchronous; the re-entered call then takes the UI-thread branch below.
            if (Thread.CurrentThread != Dispatcher.Thread)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new ThreadStart(() => ShowMessage(message, showPercent)));
                return;
            }

            Visibility = Visibility.Visible;
            rctComplete.Visibility = showPercent ? Visibility.Visible : Visibility.Hidden;
            rctProgress.Visibility = showPercent ? Visibility.Visible : Visibility.Hidden;
            txtStatus.Text = message;
            txtPercent.Text = string.Empty;
            // Resets the bar so the previous message's progress does not linger.
            rctComplete.Width = 0;

            // Started as controllable so that HideMessage's Stop(this) can halt it.
            _sbMain.Begin(this, true);

            if (showPercent)
                SetPercent(0);
        }

        public void SetPercent(int percent)
        {
            if (Thread.CurrentThread != Dispatcher.Thread)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new ThreadStart(() => SetPercent(percent)));
                return;
            }

            // For example, 45 becomes 0.45, which formats with P0 as about "45%" (spacing depends
            // on culture) and, with a 200-wide track, makes the fill 90 wide.
            double dblPercent = (double)percent/100;
            txtPercent.Text = dblPercent.ToString("P0");
            rctComplete.Width = dblPercent*rctProgress.Width;
        }

        public void ChangeMessage(string message)
        {
            if (Thread.CurrentThread != Dispatcher.Thread)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new ThreadStart(() => ChangeMessage(message)));
                return;
            }

            txtStatus.Text = message;
        }

        public bool IsShowing
        {
            // True from ShowMessage until HideMessage runs.
            get { return (Visibility == Visibility.Visible); }
        }

        public void HideMessage()
        {
            if (Thread.CurrentThread != Dispatcher.Thread)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal,
                    new ThreadStart(() => HideMessage()));
                return;
            }

            // The storyboard is stopped before the panel is hidden.
            _sbMain.Stop(this);

            Visibility = Visibility.Hidden;
            rctComplete.Visibility = Visibility.Hidden;
            rctProgress.Visibility = Visibility.Hidden;
            txtPercent.Text = string.Empty;
            txtStatus.Text = string.Empty;
            rctComplete.Width = 0;
        }

        #endregion
    }
}
