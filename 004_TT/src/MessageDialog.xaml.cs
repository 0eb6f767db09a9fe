/*
 * Dialog window whose three constructors pick one of three layouts. The layouts are a message with
 * a checkbox, two messages around a list of component names with a checkbox, or a single message
 * with one OK button. The Yes and No buttons set DialogResult to true or false, which closes a
 * dialog opened with ShowDialog.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace TT
{
    /// <summary>
    /// Interaction logic for MessageDialog.xaml
    /// </summary>
    public partial class MessageDialog : Window
    {
        public MessageDialog(string title, string messagetop, string cbmessage)
        {
            InitializeComponent();

            tbMessage1.Text = messagetop;
            tbTitle.Text = title;
            tbList.Visibility = Visibility.Collapsed;
            tbMessage2.Visibility = Visibility.Collapsed;
            cb.Content = cbmessage;
        }

        public MessageDialog(string title, string messagetop, string messagebottom, string cbmessage, List<ClientComponent> listItems)
        {
            InitializeComponent();

            tbMessage1.Text = messagetop;
            tbMessage2.Text = messagebottom;
            tbTitle.Text = title;
            cb.Content = cbmessage;
            // Each name is preceded by a line break, so items A and B give a list that starts with
            // an empty line, then A, then B.
            foreach (ClientComponent item in listItems)
                tbList.Text += ("\r\n" + item.Name);
        }

        public MessageDialog(string title, string message)
        {
            InitializeComponent();

            tbMessage1.Text = message;
            tbTitle.Text = title;
            cb.Visibility = Visibility.Collapsed;
            tbMessage2.Visibility = Visibility.Collapsed;
            tbList.Visibility = Visibility.Collapsed;
            // Only the No button stays visible, relabelled as OK, so dismissing this dialog yields
            // a false DialogResult.
            btnDownloadYes.Visibility = Visibility.Collapsed;
            btnDownloadNo.Content = TT.Properties.Resources.DB_OKBUTTON_TEXT;
        }

        private void bdDrag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by dragging this element; DragMove must be called
            // while the left mouse button is down.
            this.DragMove();
        }
        private void btnDownloadYes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnDownloadNo_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
