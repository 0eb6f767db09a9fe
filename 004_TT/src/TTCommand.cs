/*
 * Represents a timed command tied to an XML element of the session manifest. Its onset time and
 * title are dependency properties that can be read or written from any thread. Off the UI thread,
 * reads go synchronously through the dispatcher and writes are queued on it. A change of onset
 * time is written back into the element's offset attribute. Executing the command calls a virtual
 * step that subclasses override.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace TT
{
    public class TTCommand : DependencyObject, ICommand
    {
        #region KeyTime
        /// <summary>
        /// This property links to the Story Node offset attribute 
        /// </summary>
        public static readonly DependencyProperty KeyTimeProperty = DependencyProperty.Register("KeyTime", typeof(KeyTime), typeof(TTCommand), new PropertyMetadata(KeyTime.FromTimeSpan(TimeSpan.Zero), new PropertyChangedCallback(KeyTimeChanged)));

        /// <summary>
        /// Free-form payload that subclasses cast to the type they expect, so it must hold that
        /// type, or null, before they read it.
        /// </summary>
        public object Parameters { get; set; }

        /// <summary>
        /// Gets/sets the the onset time
        /// </summary>
        public KeyTime KeyTime
        {
            get
            {
                // Off the UI thread the read runs synchronously on the dispatcher at Background
                // priority, so the caller waits for the UI thread. Any exception yields the
                // registered default, a time of zero.
                try
                {
                    //This will be triggered from a different thread, so need this check
                    if (!this.Dispatcher.CheckAccess())
                        return (KeyTime)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback((obj) => { return this.GetValue(KeyTimeProperty); }), KeyTimeProperty);
                    else
                        return (KeyTime)this.GetValue(KeyTimeProperty);
                }
                catch
                {
                    return (KeyTime)KeyTimeProperty.DefaultMetadata.DefaultValue;
                }
            }
            set
            {
                // From another thread the write is only queued, so it lands later and the change
                // callback runs on the UI thread. A read straight after it on the same worker
                // thread can still return the previous time.
                if (!this.Dispatcher.CheckAccess())
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.SendOrPostCallback(delegate { this.SetValue(KeyTimeProperty, value); }), value);
                else
                    this.SetValue(KeyTimeProperty, value);
            }
        }
        #endregion

        #region Title
        /// <summary>
        /// Links to the Node title attribute
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(String), typeof(TTCommand), new PropertyMetadata(""));
        /// <summary>
        /// Thread safe version 
        /// </summary>
        public String Title
        {
            get
            {
                // Same pattern as KeyTime; any failure yields the empty-string default.
                try
                {
                    if (!this.Dispatcher.CheckAccess())
                        return (String)this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback((obj) => { return this.GetValue(TitleProperty); }), TitleProperty);
                    else
                        return (String)this.GetValue(TitleProperty);
                }
                catch
                {
                    return (String)TitleProperty.DefaultMetadata.DefaultValue;
                }
            }
            set
            {
                if (!this.Dispatcher.CheckAccess())
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.SendOrPostCallback(delegate { this.SetValue(TitleProperty, value); }), value);
                else
                    this.SetValue(TitleProperty, value);
            }
        }
        #endregion

        #region Node
        /// <summary>
        /// Holds a reference to the  Xelement
        /// </summary>
        public XElement Node { get; set; }
        #endregion
 
        public TTCommand()
        {
            CanExecuteChanged += new EventHandler(TTCommand_CanExecuteChanged);
        }

        private void TTCommand_CanExecuteChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When KeyTime is changed, sync back to XAML
        /// </summary>
        private static void KeyTimeChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Keeps the XML node's offset attribute in step with KeyTime, written in seconds in the
            // invariant culture, so 1.5 s becomes "1.5" everywhere.
            if (sender is TTCommand)
            {
                XElement node = (sender as TTCommand).Node;
                // Read back through the property; the callback runs on the owning thread, so this
                // returns the new value without marshalling.
                KeyTime time = (sender as TTCommand).KeyTime;
                // A command with no element only changes its own time.
                if (node != null)
                    node.SetAttributeValue("offset", time.TimeSpan.TotalSeconds);
            }
        }

        public bool CanExecute(object parameter)
        {
            // Always true, so a control bound to the command is not disabled through it.
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Public entry point that forwards to the virtual step, so a subclass changes
            // behaviour by overriding DoExecute alone.
            DoExecute(parameter);
        }

        /// <summary>
        /// Does nothing in the base class.
        /// </summary>
        protected virtual void DoExecute(object parameter)
        {
        }
    }
}
