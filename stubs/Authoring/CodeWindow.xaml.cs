// Stand-in for the code example editor of Authoring.dll, TT's authoring component, which cannot be
// had: it edits a copy of one codeexample element and its startpoint elements.
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using TT;

namespace Authoring
{
    /// <summary>
    /// Save writes the copy back into the element and hands it to the code manager, as a new code
    /// example or as a changed one.
    /// </summary>
    public partial class CodeWindow : Window, ICodeWindow
    {
        private XElement _loadedElement;
        private XElement _copy;

        public CodeWindow()
        {
            InitializeComponent();
        }

        public ICodeManager CodeManager { get; set; }

        public ISessionManager SessionManager { get; set; }

        public XElement LoadedElement
        {
            get { return _loadedElement; }
            set
            {
                _loadedElement = value;
                _copy = new XElement(value);
                spExample.DataContext = _copy;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            XElement startPoint = new XElement("startpoint", new XAttribute("folder", string.Empty), new XAttribute("solution", string.Empty),
                new XAttribute("file", string.Empty), new XAttribute("line", 1), new XAttribute("preview", string.Empty),
                new XAttribute("language", "C#"), new XAttribute("vsversion", 2008));
            _copy.Add(startPoint);
            lbStartPoints.SelectedItem = startPoint;
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            XElement selected = lbStartPoints.SelectedItem as XElement;
            if (selected != null)
            {
                selected.Remove();
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Enter presses this default button without moving the focus, so the text box being
            // typed in is committed by taking the focus from it.
            ((UIElement)sender).Focus();
            if (_copy.Elements("startpoint").Any(s => string.IsNullOrEmpty((string)s.Attribute("folder")) ||
                string.IsNullOrEmpty((string)s.Attribute("solution")) || string.IsNullOrEmpty((string)s.Attribute("file"))))
            {
                Singleton<FeedbackManager>.Instance.ShowErrorMessage(TT.Properties.Resources.ErrorIncompleteStartpointTitle, TT.Properties.Resources.ErrorIncompleteStartpoint);
                return;
            }
            _loadedElement.ReplaceAll(_copy.Attributes().ToList(), _copy.Nodes().ToList());
            bool saved = CodeManager.IsNewCode ? CodeManager.SaveNewCode(_loadedElement) : CodeManager.UpdateCodeCommand(_loadedElement);
            if (saved)
            {
                DialogResult = true;
            }
        }
    }
}
