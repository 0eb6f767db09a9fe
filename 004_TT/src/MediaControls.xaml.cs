/*
 * User control that loads its XAML layout and exposes its play, pause and stop buttons as
 * read-only properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace TT
{
    public partial class MediaControls : UserControl
    {
        public MediaControls()
        {
            InitializeComponent();
        }


        #region Properties
        
		/// <summary>
		/// The getters return the XAML-named buttons themselves, so hosting code can attach Click
		/// handlers to them.
		/// </summary>
		public Button Play
        {
            get { return this.btnPlay; }
        }

        public Button Pause
        {
            get { return this.btnPause; }
        }

        public Button Stop
        {
            get { return this.btnStop; }
        }

        #endregion Properties
    }
}
