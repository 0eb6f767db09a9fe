/*
 * Each click is handed to the shared CodeManager; adding builds an untitled codeexample at the
 * current playback offset and opens it in the AuthoringManager's editor, which blocks until
 * closed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace TT
{
    /// <summary>
    /// The code example buttons of authoring mode: add one at the playback position, delete the
    /// current one, and go to the next or previous one.
    /// </summary>
    public partial class CodeEditingControl : UserControl
    {
        public CodeEditingControl()
        {
            InitializeComponent();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            CodeManager cm = Singleton<CodeManager>.Instance;
            // RootElement is null when no codeexamples element is loaded, and then nothing is
            // added.
            if (cm.RootElement != null)
            {
                // IsNewCode marks the example as not yet in the manifest while the modal editor is
                // open; it is cleared once the editor returns.
                cm.IsNewCode = true;
                XElement codeExample = new XElement("codeexample",
                    new XAttribute("offset", cm.CurrentPlayerOffset.Value), new XAttribute("title", Properties.Resources.TitleNoTitleFound));
                Singleton<AuthoringManager>.Instance.EditCodeExamples(Window.GetWindow(this), codeExample);
                cm.IsNewCode = false;
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Singleton<CodeManager>.Instance.DeleteCurrentCode();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // At the last example the index runs past the end and MoveCode does nothing.
            Singleton<CodeManager>.Instance.MoveCode(1);
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            Singleton<CodeManager>.Instance.MoveCode(-1);
        }
    }
}
