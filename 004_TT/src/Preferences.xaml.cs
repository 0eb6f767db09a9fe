/*
 * Hosts a button that opens the preferences dialog as a modal window.
 */
using System.Windows;
using System.Windows.Controls;


namespace TT
{
    /// <summary>
    /// Interaction logic for Preferences.xaml
    /// </summary>
    public partial class Preferences : UserControl
    {
        public Preferences()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PreferencesDialog pd = new PreferencesDialog();
            // The dialog is owned by this control's window, so it stays in front of it.
            pd.Owner = Window.GetWindow(this);
            pd.ShowDialog();
        }
    }
}
