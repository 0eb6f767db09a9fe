/*
 * Code-behind for a WPF user control that only builds its XAML-defined layout.
 */
using System.Windows.Controls;

namespace TT
{
    public partial class RecentFiles : UserControl
    {
        public RecentFiles()
        {
            InitializeComponent();
        }
    }
}
