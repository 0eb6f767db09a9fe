using System.Reflection;
using System.Windows;

namespace TT
{
    /// <summary>
    /// The About window, opened from the navigation bar.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            tbVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
