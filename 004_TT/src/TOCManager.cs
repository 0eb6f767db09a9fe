using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using TT.Properties;

namespace TT
{
    /// <summary>
    /// Keeps the table of contents (the manifest's toc element with its nested tocitem elements)
    /// in step with playback: one TTTOCCommand per item fires at its offset, playback selects the
    /// current item, and picking an item seeks playback to it. In authoring mode the items are
    /// edited in memory here; saving them is the session's.
    /// </summary>
    public class TOCManager
    {
        private TOC _toc;
        private Canvas _cvNoContent;
        private XElement _tocNode;
        private XElement _editingNode;
        private bool _selecting;
        private List<TTTOCCommand> _commands = new List<TTTOCCommand>();
        private DependencyPropertyHelper<double> _currentPlayerOffset;

        public List<TTTOCCommand> TOCCommands { get { return _commands; } }

        /// <summary>
        /// The toc element of the loaded manifest; the TOC control's tree shows its items.
        /// </summary>
        public XElement TOCNode { get { return _tocNode; } }

        /// <summary>
        /// The playback position in seconds, bound to the timeline slider in authoring mode; new
        /// items start there.
        /// </summary>
        public DependencyPropertyHelper<double> CurrentPlayerOffset
        {
            get
            {
                if (_currentPlayerOffset == null)
                {
                    _currentPlayerOffset = new DependencyPropertyHelper<double>();
                }
                return _currentPlayerOffset;
            }
        }

        public bool IsEditing { get { return _editingNode != null; } }

        public bool HasItems { get { return _commands.Count > 0; } }

        public XElement SelectedTOCNode { get { return _toc == null ? null : _toc.tvTOC.SelectedItem as XElement; } }

        private TTTOCCommand Current { get { XElement selected = SelectedTOCNode; return _commands.FirstOrDefault(c => c.Node == selected); } }

        /// <summary>
        /// The offset of the selected item; setting it selects the item in effect at that offset.
        /// </summary>
        public double CurrentOffset
        {
            get { TTTOCCommand current = Current; return current == null ? 0 : current.KeyTime.TimeSpan.TotalSeconds; }
            set { Select(CommandUtils.LastCommandBeforeOrAtTime(_commands, value)); }
        }

        public bool CanNext { get { return _commands.IndexOf(Current) < _commands.Count - 1; } }

        public bool CanPrev { get { return _commands.IndexOf(Current) > 0; } }

        public void Init(TOC toc, Canvas cvNoContent)
        {
            _toc = toc;
            _cvNoContent = cvNoContent;
            _toc.tvTOC.SelectedItemChanged += tvTOC_SelectedItemChanged;
            ShowNoContent();
        }

        public void Load(XElement toc)
        {
            _tocNode = toc;
            _editingNode = null;
            BuildCommands();
            Singleton<AuthoringManager>.Instance.OnPropertyChanged("TOC");
            ShowNoContent();
        }

        public void Clear()
        {
            Load(null);
        }

        public void MoveNext()
        {
            SelectAndSeek(_commands[_commands.IndexOf(Current) + 1]);
        }

        public void MovePrevious()
        {
            SelectAndSeek(_commands[_commands.IndexOf(Current) - 1]);
        }

        public void EnsureFirstSelected()
        {
            if (SelectedTOCNode == null && HasItems)
            {
                Select(_commands[0]);
            }
        }

        #region Authoring

        /// <summary>
        /// Adds an untitled item at the playback position after the selected one, or at the end,
        /// placed among its siblings by that offset, and opens it for editing.
        /// </summary>
        public void AddItemAfterSelectedItem()
        {
            if (_tocNode == null)
            {
                return;
            }
            XElement item = new XElement("tocitem", new XAttribute("title", Resources.TitleNoTitleFound), new XAttribute("offset", CurrentPlayerOffset.Value));
            XElement selected = SelectedTOCNode;
            if (selected != null)
            {
                selected.AddAfterSelf(item);
            }
            else
            {
                _tocNode.Add(item);
            }
            CommandUtils.PlaceInTimeOrder(item);
            UpdateTOC(item);
            EditTOCItem(item);
        }

        public void DeleteNode(XElement node)
        {
            node.Remove();
            UpdateTOC(null);
        }

        /// <summary>
        /// The editing attribute switches the item's template to a text box; items are edited in
        /// authoring mode only.
        /// </summary>
        public void EditTOCItem(XElement node)
        {
            if (node != null && Singleton<AuthoringManager>.Instance.IsAuthoring)
            {
                _editingNode = node;
                node.SetAttributeValue("editing", "true");
            }
        }

        public void SaveTOCItem(TextBox textBox)
        {
            XElement node = _editingNode;
            node.SetAttributeValue("title", textBox.Text);
            CancelEditing();
            UpdateTOC(node);
        }

        public void CancelEditing()
        {
            _editingNode.SetAttributeValue("editing", null);
            _editingNode = null;
        }

        /// <summary>
        /// After the items were added, moved or removed: the commands, the playback schedule and
        /// the authoring timeline are made anew, and current is selected.
        /// </summary>
        public void UpdateTOC(XElement current)
        {
            BuildCommands();
            CommandUtils.Reschedule();
            ShowNoContent();
            if (current != null)
            {
                Select(_commands.FirstOrDefault(c => c.Node == current));
            }
        }

        /// <summary>
        /// Moves an item to an offset in seconds; its command writes the offset into the manifest.
        /// </summary>
        public void SetTOCItemOffset(XElement node, double seconds)
        {
            CommandUtils.SetOffset(_commands, node, seconds);
        }

        #endregion

        private void BuildCommands()
        {
            _commands = _tocNode == null ? new List<TTTOCCommand>() : _tocNode.Descendants("tocitem")
                .Select(node => new TTTOCCommand()
                {
                    Node = node,
                    Title = (string)node.Attribute("title"),
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(Math.Max(0, NodeHelper.OffsetFromElement(node))))
                })
                .OrderBy(c => c.KeyTime.TimeSpan).ToList();
        }

        private void ShowNoContent()
        {
            if (_cvNoContent != null)
            {
                _cvNoContent.Visibility = HasItems ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Selects the command's item without seeking.
        /// </summary>
        private void Select(TTTOCCommand command)
        {
            if (command != null && _toc != null)
            {
                _selecting = true;
                try
                {
                    TreeViewHelper.SetSelectedItem(_toc.tvTOC, command.Node);
                }
                finally
                {
                    _selecting = false;
                }
            }
        }

        private void SelectAndSeek(TTTOCCommand command)
        {
            Select(command);
            CommandUtils.Seek(command);
        }

        /// <summary>
        /// An item the user picks is played from its offset.
        /// </summary>
        private void tvTOC_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!_selecting && !IsEditing)
            {
                TTTOCCommand command = _commands.FirstOrDefault(c => c.Node == e.NewValue);
                if (command != null)
                {
                    CommandUtils.Seek(command);
                }
            }
        }
    }
}
