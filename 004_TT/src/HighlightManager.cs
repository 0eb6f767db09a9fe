using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace TT
{
    /// <summary>
    /// Shows the highlights of the moment: the manifest's highlights element holds highlight
    /// elements with an offset, each with item elements (the text, and an optional url). One
    /// TTHighlightCommand per highlight fires at its offset with its List&lt;Highlight&gt;. In
    /// authoring mode the highlights are edited in memory here; saving them is the session's.
    /// </summary>
    public class HighlightManager
    {
        private ListBox _lbHighlights;
        private XElement _root;
        private TTHighlightCommand _current;
        private List<TTHighlightCommand> _commands = new List<TTHighlightCommand>();
        private DependencyPropertyHelper<double> _currentPlayerOffset;

        public List<TTHighlightCommand> HighlightCommands { get { return _commands; } }

        /// <summary>
        /// The playback position in seconds, bound to the timeline slider in authoring mode; new
        /// highlights start there.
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

        public XElement CurrentHLNode { get { return _current == null ? null : _current.Node; } }

        public double CurrOffset { get { return _current == null ? 0 : _current.KeyTime.TimeSpan.TotalSeconds; } }

        public bool HasNext { get { return _commands.IndexOf(_current) < _commands.Count - 1; } }

        public bool HasPrev { get { return _commands.IndexOf(_current) > 0; } }

        public bool IsEditing { get; private set; }

        /// <summary>
        /// True while the highlight being edited was added and is not in the manifest yet.
        /// </summary>
        public bool IsNewHL { get; private set; }

        public void Init(ListBox lbHighlights)
        {
            _lbHighlights = lbHighlights;
        }

        public void Load(XElement highlights)
        {
            _root = highlights;
            _current = null;
            IsEditing = IsNewHL = false;
            BuildCommands();
            SetContent(null);
        }

        public void Clear()
        {
            Load(null);
        }

        /// <summary>
        /// Shows these highlights in the list; the command they belong to becomes the current one.
        /// While a highlight is being edited, the list and the current one stay.
        /// </summary>
        public void SetContent(List<Highlight> items)
        {
            if (IsEditing)
            {
                return;
            }
            _current = items == null ? null : _commands.FirstOrDefault(c => c.Parameters == items);
            if (_lbHighlights != null)
            {
                _lbHighlights.Dispatcher.Invoke(new Action(() => _lbHighlights.ItemsSource = items));
            }
        }

        /// <summary>
        /// After a seek: the highlights in effect at the offset in seconds.
        /// </summary>
        public void SetHighlightForTimeOffset(double offset)
        {
            TTHighlightCommand command = CommandUtils.LastCommandBeforeOrAtTime(_commands, offset);
            SetContent(command == null ? null : (List<Highlight>)command.Parameters);
        }

        public void MoveFirstHighlight()
        {
            Seek(_commands[0]);
        }

        public void MoveNextHighlight()
        {
            Seek(_commands[_commands.IndexOf(_current) + 1]);
        }

        public void MovePrevHighlight()
        {
            Seek(_commands[_commands.IndexOf(_current) - 1]);
        }

        public void ReBind()
        {
            System.Collections.IEnumerable items = _lbHighlights.ItemsSource;
            _lbHighlights.ItemsSource = null;
            _lbHighlights.ItemsSource = items;
        }

        #region Authoring

        public void StartEditing()
        {
            IsEditing = true;
        }

        /// <summary>
        /// Adds an empty highlight line: to the highlight at the playback position, or to a new
        /// highlight there.
        /// </summary>
        public void AddHighlight()
        {
            double offset = CurrentPlayerOffset.Value;
            List<Highlight> items;
            if (_current != null && _current.KeyTime.TimeSpan.TotalSeconds == offset)
            {
                items = (List<Highlight>)_current.Parameters;
            }
            else
            {
                items = new List<Highlight>();
                _current = new TTHighlightCommand()
                {
                    Node = new XElement("highlight", new XAttribute("offset", offset)),
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(offset)),
                    Parameters = items
                };
                IsNewHL = true;
            }
            items.Add(new Highlight(string.Empty, null) { isEdit = true });
            IsEditing = true;
            _lbHighlights.ItemsSource = items;
            ReBind();
        }

        /// <summary>
        /// Removes the selected line; a highlight left without lines goes from the manifest.
        /// </summary>
        public void DeleteHighlight()
        {
            List<Highlight> items = _lbHighlights.ItemsSource as List<Highlight>;
            Highlight selected = (_lbHighlights.SelectedItem ?? _lbHighlights.Items[0]) as Highlight;
            if (items == null || selected == null || _current == null)
            {
                return;
            }
            items.Remove(selected);
            if (items.Count == 0)
            {
                _current.Node.Remove();
                BuildCommands();
                CommandUtils.Reschedule();
                SetContent(null);
            }
            else
            {
                WriteItems(_current);
                ReBind();
            }
        }

        /// <summary>
        /// Drops the changes: the lines are read again from the manifest, and the highlight in
        /// effect is shown.
        /// </summary>
        public void CancelEditing()
        {
            IsEditing = false;
            if (!IsNewHL && _current != null)
            {
                _current.Parameters = ReadItems(_current.Node);
            }
            IsNewHL = false;
            ShowHighlightInEffect();
        }

        public void SaveHighlights()
        {
            IsEditing = false;
            if (_current != null)
            {
                WriteItems(_current);
                _current.Title = Title(_current.Node);
                ShowHighlightInEffect();
                ReBind();
            }
        }

        /// <summary>
        /// Puts the added highlight into the manifest, in the order of the offsets.
        /// </summary>
        public void SaveNewHighlights()
        {
            TTHighlightCommand added = _current;
            WriteItems(added);
            _root.Add(added.Node);
            CommandUtils.PlaceInTimeOrder(added.Node);
            IsEditing = IsNewHL = false;
            BuildCommands();
            CommandUtils.Reschedule();
            ShowHighlightInEffect();
        }

        /// <summary>
        /// Moves a highlight to an offset in seconds; its command writes the offset into the
        /// manifest.
        /// </summary>
        public void SetHLItemOffset(XElement node, double seconds)
        {
            CommandUtils.SetOffset(_commands, node, seconds);
        }

        #endregion

        private void BuildCommands()
        {
            _commands = _root == null ? new List<TTHighlightCommand>() : _root.Elements("highlight")
                .Select(node => new TTHighlightCommand()
                {
                    Node = node,
                    Title = Title(node),
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(Math.Max(0, NodeHelper.OffsetFromElement(node)))),
                    Parameters = ReadItems(node)
                })
                .OrderBy(c => c.KeyTime.TimeSpan).ToList();
        }

        private static List<Highlight> ReadItems(XElement node)
        {
            return node.Elements("item").Select(item => new Highlight(item.Value, (string)item.Attribute("url"))).ToList();
        }

        private static void WriteItems(TTHighlightCommand command)
        {
            command.Node.Elements("item").Remove();
            foreach (Highlight highlight in (List<Highlight>)command.Parameters)
            {
                highlight.isEdit = false;
                command.Node.Add(new XElement("item", string.IsNullOrEmpty(highlight.URL) ? null : new XAttribute("url", highlight.URL), highlight.Content));
            }
        }

        private static string Title(XElement node)
        {
            return (string)node.Element("item") ?? string.Empty;
        }

        /// <summary>
        /// After an edit: the highlights in effect at the playback position.
        /// </summary>
        private void ShowHighlightInEffect()
        {
            SetHighlightForTimeOffset(Singleton<StoryBoardManager>.Instance.CurrentOffset);
        }

        /// <summary>
        /// Plays from the highlight's offset and shows it.
        /// </summary>
        private void Seek(TTHighlightCommand command)
        {
            CommandUtils.Seek(command);
            Singleton<TOCManager>.Instance.CurrentOffset = command.KeyTime.TimeSpan.TotalSeconds;
            SetContent((List<Highlight>)command.Parameters);
        }
    }
}
