/*
 * Forwards the mute toggle and volume slider to the shared storyboard manager.
 */
using System.Windows;
using System.Windows.Controls;

namespace TT
{
    /// <summary>
    /// Interaction logic for VolumeControl.xaml
    /// </summary>
    public partial class VolumeControl : UserControl
    {
        StoryBoardManager _sbm = null;
        public VolumeControl()
        {
            InitializeComponent();
            _sbm = Singleton<StoryBoardManager>.Instance;
        }

        private void toggleButtonMute_Checked(object sender, RoutedEventArgs e)
        {
            if (toggleButtonMute.IsChecked.Value)
            {
                _sbm.Mute();
            }
            else
            {
                _sbm.UnMute();
            }
        }

        private void sldVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider can raise ValueChanged during InitializeComponent, before the manager is
            // fetched.
            if (_sbm != null)
            {
                // Divides the slider value by ten, so 7 sets a volume of 0.7.
                _sbm.Volume = e.NewValue / 10;
            }
        }
    }
}
