/*
 * Code-behind for a tree of XML items with time offsets, driven by routed commands that each have
 * an Executed and a CanExecute handler here. Handlers take their target from the command parameter
 * and otherwise use the shared TOCManager's selected node. Most are enabled only while no edit is
 * open. Add, delete, edit and save go through the manager, while moves and indents rewrite the
 * XElement tree directly and then hand the moved element to UpdateTOC. Opening the offset popup
 * stores the popup, its text box and the starting text in fields that the save and cancel handlers
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;

namespace TT
{
    public partial class TOC : UserControl
    {
        #region Add TOC Items

        /// <summary>
        /// Static, so the same command objects can be referenced from markup and other classes;
        /// each is handled by the matching Executed and CanExecute pair in this class.
        /// </summary>
        public static RoutedCommand AddTOC = new RoutedCommand();
        public static RoutedCommand DeleteTOC = new RoutedCommand();
        public static RoutedCommand MoveDownTOC = new RoutedCommand();
        public static RoutedCommand MoveUpTOC = new RoutedCommand();
        public static RoutedCommand IndentTOC = new RoutedCommand();
        public static RoutedCommand UnindentTOC = new RoutedCommand();
        public static RoutedCommand CancelTOC = new RoutedCommand();
        public static RoutedCommand SaveTOC = new RoutedCommand();
        public static RoutedCommand EditTOC = new RoutedCommand();
        public static RoutedCommand SaveOffset = new RoutedCommand();
        public static RoutedCommand CancelOffset = new RoutedCommand();
        public static RoutedCommand OpenOffsetPopup = new RoutedCommand();


        #endregion


        private TOCManager _tocMgr;
        /// <summary>
        /// Set by OpenOffsetPopup_Executed and read by the save and cancel offset handlers; they
        /// are not cleared when the popup closes.
        /// </summary>
        private TextBox _activeTextBox;
        private Popup _activePopup;
        private string _originalOffset;

        public TOC()
        {
            InitializeComponent();

            // Every instance shares one TOCManager, which holds selection and edit state, while
            // these three elements bind to the shared AuthoringManager.
            _tocMgr = Singleton<TOCManager>.Instance;
            Add.DataContext = Singleton<AuthoringManager>.Instance;
            Delete.DataContext = Singleton<AuthoringManager>.Instance;
            tvTOC.DataContext = Singleton<AuthoringManager>.Instance;
        }

        private void AddTOC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // When raised from a specific item, its tree entry is selected first, since the new
            // item is inserted after the selected one.
            if (e.Parameter != null)
            {
                TreeViewItem selectedTVI = TreeViewHelper.ReturnItem(tvTOC, (XElement)e.Parameter);
                if (selectedTVI != null)
                    selectedTVI.IsSelected = true;
            }
            _tocMgr.AddItemAfterSelectedItem();
        }

        private void AddTOC_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_tocMgr != null) && !_tocMgr.IsEditing;
        }

        private void DeleteTOC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _tocMgr.DeleteNode((XElement)e.Parameter ?? _tocMgr.SelectedTOCNode);
        }

        private void DeleteTOC_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enablement checks the selected node even when the parameter names another item.
            e.CanExecute = (_tocMgr != null) && _tocMgr.HasItems && !_tocMgr.IsEditing &&
                            (_tocMgr.SelectedTOCNode != null);
        }

        private void MoveDownTOC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
           // Worked case: siblings A, B, C with A current. Adding A after B while A is still
           // attached makes LINQ to XML insert a copy, giving A, B, A', C. Removing B's previous
           // node drops the original A, and B's next node is then the copy A', which is why
           // curItem is reassigned before UpdateTOC.
           XElement curItem = (XElement)e.Parameter ?? _tocMgr.SelectedTOCNode;

           XElement nextNode = (XElement)curItem.NextNode;

            //add it after selected item
            nextNode.AddAfterSelf(curItem);        

            //delete from original position
            nextNode.PreviousNode.Remove();

            //where did I end up moving the element?
            curItem = (XElement)nextNode.NextNode;

            _tocMgr.UpdateTOC(curItem); 
        }

        /// <summary>
        /// Enabled only when a node is selected and a following sibling exists, so the cast in the
        /// handler has a node to work with.
        /// </summary>
        private void MoveDownTOC_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_tocMgr != null) && !_tocMgr.IsEditing && 
                           ((XElement)e.Parameter ?? _tocMgr.SelectedTOCNode)?.NextNode != null;
        }

        private void MoveUpTOC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Mirror of moving down: for A, B, C with C current, AddBeforeSelf inserts a copy C',
            // giving A, C', B, C. B's next node, the original C, is removed, and curItem becomes
            // the copy before B.
            XElement curItem = (XElement)e.Parameter ?? _tocMgr.SelectedTOCNode;
            XElement previousNode = (XElement)curItem.PreviousNode;

            //add it before the selected item
            previousNode.AddBeforeSelf(curItem);


            //delete from original position
            previousNode.NextNode.Remove();

            //where did I end up moving the element?
            curItem = (XElement)previousNode.PreviousNode;

            _tocMgr.UpdateTOC(curItem);
        }

        private void MoveUpTOC_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_tocMgr != null) && !_tocMgr.IsEditing &&
                           ((XElement)e.Parameter ?? _tocMgr.SelectedTOCNode)?.PreviousNode != null;
        }

        private void IndentTOC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            XElement curItem = (XElement)e.Parameter ?? _tocMgr.SelectedTOCNode;
            // Read before Remove, because a detached element has no previous node.
            XElement previousNode = (XElement)curItem.PreviousNode;

            if (curItem != null)
            {
                // Detaching first makes Add move this element instead of copying it, so it becomes
                // the last child of its former previous sibling; A, B with B current gives A
                // holding B.
                curItem.Remove();
                previousNode.Add(curItem);
                _tocMgr.UpdateTOC(curItem);
            }
        }

        private void IndentTOC_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_tocMgr != null) && !_tocMgr.IsEditing &&
                           ((XElement)e.Parameter ?? _tocMgr.SelectedTOCNode)?.PreviousNode != null;
        }

        private void UnindentTOC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            XElement curItem = (XElement)e.Parameter ?? _tocMgr.SelectedTOCNode;
            XElement originalParent;
            // Snapshot of the following siblings. The loop below adds each one to curItem while it
            // is still attached, which makes a copy, so the originals are removed afterwards.
            List<XElement> children = curItem.ElementsAfterSelf().ToList();

            // Captured before Remove, after which Parent is null.
            originalParent = curItem.Parent;

            //move all sibling items after curItem to children of curItem
            foreach (XElement child in children)
            {
                curItem.Add(child);
            }

            //delete all nextnodes (children moved to curItem)
            while (curItem.NextNode != null)
            {
                curItem.NextNode.Remove();
            }

            // Worked case: P holding A, B, C with B current. C is copied under B and the original
            // removed, then B is detached and re-added after P, leaving P with A and, as P's next
            // sibling, B holding C.
            curItem.Remove();

            //place curItem after it's original parent
            originalParent.AddAfterSelf(curItem);

            _tocMgr.UpdateTOC(curItem);
        }

        private void UnindentTOC_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when the node's parent element is named tocitem; items with any other
            // parent cannot be moved up a level.
            e.CanExecute = ((_tocMgr != null) && !_tocMgr.IsEditing &&
                           ((XElement)e.Parameter ?? _tocMgr.SelectedTOCNode)?.Parent.Name == "tocitem");
        }

        private void CancelTOC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_tocMgr.IsEditing)
                _tocMgr.CancelEditing();
        }

        private void CancelTOC_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_tocMgr != null) && _tocMgr.IsEditing;
        }

        private void SaveTOC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command must come from the edit text box itself, since its original source is
            // cast to TextBox and handed to the manager.
            if (_tocMgr.IsEditing)
                _tocMgr.SaveTOCItem((TextBox)e.OriginalSource);
        }

        private void SaveTOC_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_tocMgr != null) && _tocMgr.IsEditing;
        }

        private void EditTOC_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _tocMgr.EditTOCItem((XElement)e.Parameter ?? _tocMgr.SelectedTOCNode);
        }

        private void EditTOC_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_tocMgr != null) && !_tocMgr.IsEditing;
        }

        private void SaveOffset_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //if there's an active popup
            if (_activePopup != null)
            {
                _activeTextBox = (TextBox)_activePopup.FindName("txtOffset");

                //close the popup, if they entered a valid double
                double offsetChanged;

                // A plain number, parsed in the current culture, is taken as seconds; 90 sets the
                // offset to 90 and closes the popup. Text such as 1:30 fails this parse and falls
                // through to the time span branch.
                if (double.TryParse(_activeTextBox.Text, out offsetChanged))
                {
                    _tocMgr.SetTOCItemOffset(_tocMgr.SelectedTOCNode,offsetChanged);
                    _activePopup.IsOpen = false;
                }

                //or a timespan--
                //prefix 00: when only minutes and seconds were given
                if (_activeTextBox.Text.Contains(':'))
                {
                    // Split length minus one counts the colons. With a single colon, 1:30 becomes
                    // 00:1:30, read as one minute thirty seconds (90 s); without the prefix
                    // TimeSpan would read it as one hour thirty minutes. Text with two or more
                    // colons is parsed as is.
                    if ((_activeTextBox.Text.Split(':').Length - 1) < 2)
                        _activeTextBox.Text = "00:" + _activeTextBox.Text;


                    TimeSpan timeSpanChanged;

                    // If neither parse succeeds, the popup stays open with the text as typed,
                    // including any added 00: prefix.
                    if (TimeSpan.TryParse(_activeTextBox.Text, out timeSpanChanged))
                    {
                        _tocMgr.SetTOCItemOffset(_tocMgr.SelectedTOCNode, timeSpanChanged.TotalSeconds);
                        _activePopup.IsOpen = false;
                    }
                }

                //reselect the text for editing (when popup opens, current offset is selected)
                TreeViewItem selectedItem = TreeViewHelper.ReturnItem(tvTOC, _tocMgr.SelectedTOCNode);

                // Once the popup has closed, toggling IsSelected re-raises selection so the item's
                // text block takes focus back; a popup left open keeps its input box focused.
                if (selectedItem != null && !_activePopup.IsOpen)
                {
                    selectedItem.IsSelected = false;
                    selectedItem.IsSelected = true;
                }

            }
        }

        private void SaveOffset_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_tocMgr != null) && !_tocMgr.IsEditing;
        }

        private void CancelOffset_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Puts back the text captured when the popup opened; no offset is written to the
            // manager.
            if (_activePopup != null)
            {
                _activeTextBox.Text = _originalOffset;
                _activePopup.IsOpen = false;
            }

            //reselect the text for editing (when popup opens, current offset is selected)
            TreeViewItem selectedItem = TreeViewHelper.ReturnItem(tvTOC, _tocMgr.SelectedTOCNode);

            // Runs even when no popup was open, toggling selection so the item's text block takes
            // focus again.
            if (selectedItem != null)
            {
                selectedItem.IsSelected = false;
                selectedItem.IsSelected = true;
            }
        }

        private void CancelOffset_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_tocMgr != null) && !_tocMgr.IsEditing;
        }

        private void OpenOffsetPopup_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            // If the node has no tree entry or its template has no popupOffset part, nothing opens
            // and the offset fields keep their previous values.
            TreeViewItem selectedItem = TreeViewHelper.ReturnItem(tvTOC, (XElement)e.Parameter ?? _tocMgr.SelectedTOCNode);

            if (selectedItem != null)
            {
                //select the item
                selectedItem.IsSelected = true;

                //get the label's template
                ControlTemplate template = selectedItem.Template;
                
                //locate the offset popup
                _activePopup = (Popup)template.FindName("popupOffset", selectedItem);
                
                //if it's there, set up and open it
                if (_activePopup != null)
                {
                    _activePopup.PlacementTarget = selectedItem;
                    
                    // Shifts the popup 150 device-independent units left of its default spot
                    // against the item.
                    _activePopup.HorizontalOffset = -150;

                    _activePopup.IsOpen = true;

                    //locate the text box in the popup and set focus to it
                    _activeTextBox = (TextBox)_activePopup.FindName("txtOffset");
                    // The starting text is the offset of the manager's selected node, read after
                    // the item has been selected above.
                    _activeTextBox.Text = NodeHelper.OffsetFromElement(_tocMgr.SelectedTOCNode).ToString();

                    _activeTextBox.Focus();

                    // Captured after the box is filled, so the cancel handler can restore exactly
                    // this text.
                    _originalOffset = _activeTextBox.Text;

                }
            }

        }

        private void OpenOffsetPopup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (_tocMgr != null) && !_tocMgr.IsEditing;
        }

        /// <summary>
        /// Focus plus SelectAll lets typing replace the whole item text as soon as the edit box
        /// appears.
        /// </summary>
        private void editbox_Initialized(object sender, EventArgs e)
        {
            ((TextBox)sender).Focus();
            ((TextBox)sender).SelectAll();
        }

        private void editbox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the edit box commits the text instead of discarding it.
            if (_tocMgr.IsEditing)
                _tocMgr.SaveTOCItem((TextBox)e.OriginalSource);
        }

        /// <summary>
        /// Outside authoring mode the click reaches the tree, which selects the item and so seeks
        /// to it. In authoring mode it is marked handled so it does not bubble to the tree; a click
        /// opens the clicked node for editing unless an edit is already open.
        /// </summary>
        private void Bd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!Singleton<AuthoringManager>.Instance.IsAuthoring)
                return;

            e.Handled = true;

            if (!_tocMgr.IsEditing)
                _tocMgr.EditTOCItem(((FrameworkElement)sender).DataContext as XElement);
        }

        private void tbTOCItem_Initialized(object sender, EventArgs e)
        {
            ((TextBlock)sender).Focus();
        }

        private void tbTOCItem_Selected(object sender, RoutedEventArgs e)
        {
            // The text block is a named part of this container's template. Marking Selected as
            // handled stops it bubbling further, so enclosing items do not also react.
            ControlTemplate template = ((ContentControl)sender).Template;
            TextBlock tb = (TextBlock)template.FindName("tbTOCItem", (ContentControl)sender);

            if (tb != null)
                tb.Focus();

            e.Handled = true;
        }

        private void subItemBorder_Selected(object sender, RoutedEventArgs e)
        {
            // Same as the item handler, for containers whose template names the text block
            // tbTOCSubItem.
            ControlTemplate template = ((ContentControl)sender).Template;
            
            TextBlock tb = (TextBlock)template.FindName("tbTOCSubItem", (ContentControl)sender);

            if (tb != null)
                tb.Focus();

            e.Handled = true;
        }
    }
}
