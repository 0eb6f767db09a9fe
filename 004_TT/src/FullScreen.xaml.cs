/*
 * A WPF user control whose constructor only builds the content declared in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace TT
{
    /// <summary>
    /// Interaction logic for FullScreen.xaml
    /// </summary>

    public partial class FullScreen : UserControl
    {

        public FullScreen()
        {
            // Builds the XAML-declared elements; named elements are null until this call runs.
            InitializeComponent();
        }

    }
}
