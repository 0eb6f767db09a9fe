/*
 * A user control that plays animations kept in its resources and reports activation to listeners.
 * Maximize, Minimize and Preview each look up a storyboard by key and start it on this control. A
 * left mouse button release on the tooltip element raises CodePreviewActivated. ToolTipText reads
 * and writes a text element defined in the markup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace TT
{
    public partial class CodePreviewPopup : UserControl
    {
        public CodePreviewPopup()
        {
            InitializeComponent();
        }

        public string ToolTipText
        {
            get { return this.toolTipText.Text; }
            set { toolTipText.Text = value; }
        }

        public void Maximize()
        {
            Storyboard sb = this.FindResource("OnMaximizing") as Storyboard;
            // Passing this control to Begin makes it the container in which the storyboard
            // resolves its named targets.
            sb.Begin(this);
        }

        public void Minimize()
        {
            Storyboard sb = this.FindResource("OnMinimizing") as Storyboard;
            sb.Begin(this);
        }

        public void Preview()
        {
            Storyboard sb = this.FindResource("OnPreview") as Storyboard;
            sb.Begin(this);
        }

        public event EventHandler CodePreviewActivated;
        private void tooltip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The null check keeps the event from being raised when nothing has subscribed.
            if (this.CodePreviewActivated != null)
            {
                CodePreviewActivated(this, new EventArgs());
            }
        }
    }
}
