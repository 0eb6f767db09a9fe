/*
 * Title bar control that wires its minimize and close buttons to TTCommands.Minimize and Exit, and
 * binds its playback and author menus to the shared authoring manager.
 */
using System.Windows;
using System.Windows.Controls;

namespace TT
{
    /// <summary>
    /// Interaction logic for TitleBar.xaml
    /// </summary>
    public partial class TitleBar : UserControl
    {
        AuthoringManager _am;

        public TitleBar()
        {
            InitializeComponent();

            buttonMinimize.Command = TTCommands.Minimize;
            buttonClose.Command = TTCommands.Exit;

            _am = Singleton<AuthoringManager>.Instance;

            mnuPlayback.DataContext = _am;
            mnuAuthor.DataContext = _am;
        }
    }
}
