/*
 * User control whose constructor only loads its XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TT.Controls
{
    public partial class TimelineSlider : UserControl
    {
        public TimelineSlider()
        {
            InitializeComponent();
        }
    }
}
