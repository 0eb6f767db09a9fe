/*
 * Fills a timeline control with one block per table-of-contents, highlight and code command, taken
 * from their manager singletons, and writes block moves back to those managers. Init must run
 * first: it creates the name-to-command table, subscribes to the control's click and drop events,
 * and binds the session duration onto the control. Load stores the XML root and rebuilds all
 * blocks on the control's UI thread. Each block's offset is two-way bound to its command's key
 * time, and its tooltip title is one-way bound to the command. Dropping a block updates the owning
 * manager and the storyboard's current offset.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using TT.Converters;
using System.Xml.Linq;
using TT.Classes;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TT
{
    public class TimelineManager
    {
        #region Member Variables

        private ITimelineControl _timelineControl;
        XElement _root;

        /// <summary>
        /// Maps each generated block name, such as TOCBlock1, to the command it stands for; filled
        /// by the Add methods, emptied by LoadElements and read when a block is dropped.
        /// </summary>
        private Hashtable _nodes;

        #endregion

        #region Methods

        public void Init(ITimelineControl timelineControl)
        {
            _nodes = new Hashtable();

            _timelineControl = timelineControl;

            if (_timelineControl != null)
            {
                _timelineControl.BlockElementClicked += new BlockElementEventHandler(_timelineControl_BlockElementClicked);
                _timelineControl.BlockElementDropped += new BlockElementDroppedHandler(_timelineControl_BlockElementDropped);
            }

            // Binds the session header duration's Value one-way to the control's Duration
            // property, converting the TimeSpan to a double.
            DependencyPropertyHelper<TimeSpan>.AddBinding("Value",
                                                          Singleton<SessionManager>.Instance.Header.Duration,
                                                          BindingMode.OneWay,
                                                          _timelineControl as UserControl,
                                                          "Duration",
                                                          new TimeSpanToDoubleConverter());
        }

        void _timelineControl_BlockElementClicked(object sender, BlockElementEventArgs e)
        {
            // Clicking a block pauses playback if it is running; when playback is stopped or
            // already paused nothing happens.
            if (Singleton<StoryBoardManager>.Instance.IsPlaying)
            {
                Singleton<StoryBoardManager>.Instance.Pause();
            }
        }

        void _timelineControl_BlockElementDropped(object sender, BlockElementDroppedArgs e)
        {
            // The Hashtable indexer returns null for a name it does not hold, so drops of blocks
            // not registered here are ignored below.
            TTCommand cmd = (TTCommand)_nodes[e.BlockElement.Name];

            if (cmd != null)
            {
                // The offset is passed in seconds; a block dropped at 1 minute 5.5 seconds gives
                // 65.5. Types other than the three listed update no manager but still move the
                // playback position.
                switch (e.BlockElement.BlockElementType)
                {
                    case BlockElementType.TOC:
                        Singleton<TOCManager>.Instance.SetTOCItemOffset(cmd.Node, e.BlockElement.Offset.TimeSpan.TotalSeconds); 
                        break;

                    case BlockElementType.Highlight:
                        Singleton<HighlightManager>.Instance.SetHLItemOffset(cmd.Node, e.BlockElement.Offset.TimeSpan.TotalSeconds);  
                        break;

                    case BlockElementType.Code:
                        Singleton<CodeManager>.Instance.SetCodeItemOffset(cmd.Node, e.BlockElement.Offset.TimeSpan.TotalSeconds); 
                        break;
                }
                
                // The storyboard offset is set before ConfigureFrameManager runs, so the frame
                // manager is configured for the dropped block's position.
                Singleton<StoryBoardManager>.Instance.CurrentOffset = e.BlockElement.Offset.TimeSpan.TotalSeconds;
                Singleton<StoryBoardManager>.Instance.ConfigureFrameManager();
            }
        }

        public void Load(XElement root)
        {
            _root = root;

            // The timeline control belongs to a UI thread; when Load is called from another
            // thread, Dispatcher.Invoke runs LoadElements there and waits for it to finish.
            if (!(_timelineControl as UserControl).Dispatcher.CheckAccess())
            {
                (_timelineControl as UserControl).Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate() { LoadElements(); });
            }
            else
            {
                LoadElements();
            }
        }

        public void LoadElements()
        {
            // Both the control and the name table are emptied first; otherwise rebuilt blocks
            // would reuse names like TOCBlock1 and Hashtable.Add would throw on the duplicate key.
            _timelineControl.Clear();
            _nodes.Clear();

            AddElements(_root);
        }

        private void AddElements(XElement root)
        {
            // Blocks are added in a fixed order: TOC entries first, then highlights, then code
            // examples.
            AddTOCElements(root.Element("toc"));
            AddHighlightElements(root.Element("highlights"));
            AddCodeElements(root.Element("codeexamples"));
        }

        private void AddTOCElements(XElement root)
        {
            List<TTTOCCommand> toc = Singleton<TOCManager>.Instance.TOCCommands;

            int n = 0;

            foreach (TTTOCCommand cmd in toc)
            {
                // Incremented before formatting, so ids start at 1: the third TOC command gets
                // TOCBlock3.
                n++;

                string id = string.Format("TOCBlock{0}", n);

                // The block is placed at the command's key time in seconds and registered under
                // its id before the bindings are made.
                var blockElement = _timelineControl.AddBlockElement(BlockElementType.TOC, id, cmd.KeyTime.TimeSpan.TotalSeconds);
                _nodes.Add(id, cmd);

                // Two-way, so dragging the block updates the command's key time and a changed key
                // time moves the block.
                DependencyPropertyHelper<KeyTime>.AddBinding("Offset",
                                                             blockElement,
                                                             BindingMode.TwoWay,
                                                             cmd,
                                                             TTCommand.KeyTimeProperty);
                // One-way, so the tooltip shows the command's Title and follows its changes.
                DependencyPropertyHelper<string>.AddBinding("Title",
                                                             cmd,
                                                             BindingMode.OneWay,
                                                             blockElement.BlockToolTip.Title,
                                                             DependencyPropertyHelper<string>.ValueProperty);
            }
        }

        private void AddHighlightElements(XElement root)
        {
            List<TTHighlightCommand> hl = Singleton<HighlightManager>.Instance.HighlightCommands;

            int n = 0;

            foreach (TTHighlightCommand cmd in hl)
            {
                n++;

                // Highlight ids use their own prefix and counter, so HighlightBlock1 can coexist
                // with TOCBlock1 in the table.
                string id = string.Format("HighlightBlock{0}", n);
                 
                var blockElement = _timelineControl.AddBlockElement(BlockElementType.Highlight, id, cmd.KeyTime.TimeSpan.TotalSeconds);
                _nodes.Add(id, cmd);

                DependencyPropertyHelper<KeyTime>.AddBinding("Offset",
                                                             blockElement,
                                                             BindingMode.TwoWay,
                                                             cmd,
                                                             TTCommand.KeyTimeProperty);

                DependencyPropertyHelper<string>.AddBinding("Title",
                                                             cmd,
                                                             BindingMode.OneWay,
                                                             blockElement.BlockToolTip.Title,
                                                             DependencyPropertyHelper<string>.ValueProperty);
            }
        }

        private void AddCodeElements(XElement root)
        {
            List<TTSourceCommand> codeCommands = Singleton<CodeManager>.Instance.SourceCommands;

            int n = 0;

            foreach (TTSourceCommand cmd in codeCommands)
            {
                var startPoints = cmd.Parameters as List<StartPoint>;

                // Commands without start points get no block and do not advance n, so ids stay
                // contiguous: with start-point counts 0, 2 and 1, the second and third commands
                // become CodeBlock1 and CodeBlock2.
                if (startPoints.Count > 0)
                {
                    n++;

                    string id = string.Format("CodeBlock{0}", n);
                    var blockElement = _timelineControl.AddBlockElement(BlockElementType.Code, id, cmd.KeyTime.TimeSpan.TotalSeconds);
                    _nodes.Add(id, cmd);

                    DependencyPropertyHelper<KeyTime>.AddBinding("Offset",
                                                                 blockElement,
                                                                 BindingMode.TwoWay,
                                                                 cmd,
                                                                 TTCommand.KeyTimeProperty);

                    DependencyPropertyHelper<string>.AddBinding("Title",
                                                                 cmd,
                                                                 BindingMode.OneWay,
                                                                 blockElement.BlockToolTip.Title,
                                                                 DependencyPropertyHelper<string>.ValueProperty);
                }
            }
        }

        public void Clear()
        {
            // Only the control is cleared; the name table keeps its entries until the next
            // LoadElements.
            if (_timelineControl != null)
            {
                _timelineControl.Clear();
            }
        }

        #endregion
    }
}
