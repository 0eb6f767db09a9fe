/*
 * User control that shows session information: the executing assembly's version, the session
 * duration, and the current session header as the data context of its info panel. The duration
 * reaches the label through a one-way binding from a lazily created helper, converted to text. The
 * edit button is tied to the shared authoring manager. Callers must call Update after the session
 * header changes, because the panel's data context is set only there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Reflection;
using TT.Converters;

namespace TT
{
    /// <summary>
    /// Interaction logic for Info.xaml
    /// </summary>
    public partial class Info : UserControl
    {
        #region Member Variables

        private DependencyPropertyHelper<TimeSpan> _DurationDP;
        public DependencyPropertyHelper<TimeSpan> Duration
        {
            get
            {
                // Created on first access and reused afterwards, so the constructor's binding and
                // any later caller share one helper.
                if (_DurationDP == null)
                {
                    _DurationDP = new DependencyPropertyHelper<TimeSpan>();
                }

                return _DurationDP;
            }
        }

        #endregion

        public Info()
        {
            InitializeComponent();

            btnEdit.DataContext = Singleton<AuthoringManager>.Instance;
            lblTrainerVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            DependencyPropertyHelper<TimeSpan>.AddBinding("Value",
                                                          Duration,
                                                          BindingMode.OneWay,
                                                          lblDuration,
                                                          TextBlock.TextProperty,
                                                          new TimeSpanToStringConverter());
        }

        public void Update()
        {
            SessionHeader header = Singleton<SessionManager>.Instance.Header;

            // Clearing first makes the panel's bindings re-read even when the same header object
            // is assigned again, since WPF raises no change for an identical DataContext.
            spInfo.DataContext = null;
            spInfo.DataContext = header;
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            Singleton<AuthoringManager>.Instance.EditMetaData(Window.GetWindow(this));
        }
    }
}
