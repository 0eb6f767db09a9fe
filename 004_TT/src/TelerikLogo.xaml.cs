/*
 * A user control whose click handler passes BrowserHelper.TelerikUrl to the StoryBoardManager
 * instance returned by Singleton so that it launches that web site.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
namespace TT
{
    /// <summary>
    /// Interaction logic for TelerikLogo.xaml
    /// </summary>
    public partial class TelerikLogo : UserControl
    {
        public TelerikLogo()
        {
            InitializeComponent();       
        }

        private void Logo_Click(object sender, RoutedEventArgs e)
        {
            Singleton<StoryBoardManager>.Instance.LaunchWebSite(BrowserHelper.TelerikUrl);
        }
    }
}
