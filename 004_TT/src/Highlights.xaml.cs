/*
 * Code-behind for a WPF control that lists highlights and lets an author add, edit, delete, step
 * through and save them, and edit each highlight's link and time offset in popups. Each
 * RoutedCommand has an Executed handler that calls the shared HighlightManager singleton. Each
 * also has a CanExecute handler, which mostly checks the manager's IsEditing and IsNewHL flags and
 * whether the list has items. The URL and offset popups share _activePopup and _activeTextBox, so
 * only one popup is handled at a time. The text captured when a popup opens is what its Cancel
 * command restores.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using TT.Classes;
using TT.Properties;
using System.Windows.Controls.Primitives;

namespace TT
{
    /// <summary>
    /// Interaction logic for Highlights.xaml
    /// </summary>
    public partial class Highlights : UserControl
    {
        #region Commands

        /// <summary>
        /// These are bound through the control's CommandBindings. Bd_MouseLeftButtonDown and
        /// popup_Closed run bindings by position, so reordering those bindings changes which
        /// commands they fire.
        /// </summary>
        public static RoutedCommand EditHL = new RoutedCommand();
        public static RoutedCommand AddHL = new RoutedCommand();
        public static RoutedCommand DeleteHL = new RoutedCommand();
        public static RoutedCommand CancelHL = new RoutedCommand();
        public static RoutedCommand SaveHL = new RoutedCommand();
        public static RoutedCommand SaveLink = new RoutedCommand();
        public static RoutedCommand CancelLink = new RoutedCommand();
        public static RoutedCommand OpenURLPopup = new RoutedCommand();
        public static RoutedCommand SaveOffset = new RoutedCommand();
        public static RoutedCommand CancelOffset = new RoutedCommand();
        public static RoutedCommand OpenOffsetPopup = new RoutedCommand();
        public static RoutedCommand NextHL = new RoutedCommand();
        public static RoutedCommand PrevHL = new RoutedCommand();

        #endregion

        HighlightManager _hlMgr;

        /// <summary>
        /// Holds whichever popup is open, URL or offset. The Open handlers set it, the Save and
        /// Cancel handlers read it, and popup_Closed clears it.
        /// </summary>
        private Popup _activePopup;
        private TextBox _activeTextBox;
        /// <summary>
        /// Text the URL and offset boxes held when their popup opened, restored by CancelLink and
        /// CancelOffset; SaveLink also resets _originalURL to the saved text.
        /// </summary>
        private string _originalURL;
        private string _originalOffset;
        
        bool _isFocusSet; // Needed to make sure tiny method isn't called multiple times

        public Highlights()
        {
            InitializeComponent();

            // The list and the authoring controls bind to AuthoringManager, not to _hlMgr.
            _hlMgr = Singleton<HighlightManager>.Instance;
            spAuthoringControls.DataContext = Singleton<AuthoringManager>.Instance;
            lbHighlights.DataContext = Singleton<AuthoringManager>.Instance;
        }

        void LinkLabel_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the clicked link's URI, as a string, to StoryBoardManager.LaunchWebSite.
            Singleton<StoryBoardManager>.Instance.LaunchWebSite(e.Uri.ToString());
        }

        private void ClosePopup()
        {
            // Callers check _activePopup for null first. Resetting the flag lets
            // hlGrid_Initialized focus the first highlight's text box again after _hlMgr.ReBind
            // runs.
            _activePopup.IsOpen = false;
            _isFocusSet = false;
            _hlMgr.ReBind();
        }

        #region Command handlers

        private void EditHL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Tooltips on the list stay off for the whole edit; CancelHL and SaveHL turn them back
            // on.
            ToolTipService.SetIsEnabled(lbHighlights, false);
            _hlMgr.StartEditing();
            _isFocusSet = false;
        }

        private void EditHL_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = lbHighlights.HasItems
            && !_hlMgr.IsEditing;
        }

        private void AddHL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _hlMgr.AddHighlight();
            _isFocusSet = false;
        }

        private void AddHL_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _hlMgr != null && !_hlMgr.IsEditing;
        }

        private void DeleteHL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _hlMgr.DeleteHighlight();
        }

        private void DeleteHL_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _hlMgr != null && !_hlMgr.IsEditing && lbHighlights.HasItems;
        }

        private void CancelHL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _hlMgr.CancelEditing();
            ToolTipService.SetIsEnabled(lbHighlights, true);
        }

        private void CancelHL_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _hlMgr.IsEditing;
        }

        private void SaveHL_Executed(object sender, ExecutedRoutedEventArgs e)
        {

            // Moving focus to the list takes it off any highlight text box first, so a
            // TextBox.Text binding that updates on LostFocus, the WPF default, pushes its value
            // before the save reads it.
            this.lbHighlights.Focus();
            if (_hlMgr.IsNewHL)
            {
                _hlMgr.SaveNewHighlights();
            }
            else
            {
                _hlMgr.SaveHighlights(); 
            }
            ToolTipService.SetIsEnabled(lbHighlights, true);
        }

        private void SaveHL_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _hlMgr != null && _hlMgr.IsEditing;
        }

        private void SaveLink_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_activePopup != null)
            {
                // Reads the edited URL and makes it the new baseline, so a later cancel restores
                // this saved value rather than the pre-edit one.
                _activeTextBox = (TextBox)_activePopup.FindName("txtURL");
                _originalURL = _activeTextBox.Text;

                ClosePopup();

                // Outside an edit the link goes into the manifest at once; during one, Save
                // writes it with the text.
                if (!_hlMgr.IsEditing)
                    _hlMgr.SaveHighlights();
            }
        }

        private void SaveLink_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CancelLink_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_activePopup != null)
            {
                _activeTextBox.Text = _originalURL;

                ClosePopup();
                this.lbHighlights.Focus();
            }
        }

        private void CancelLink_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenURLPopup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The popup arrives as the command's original source, so the command must be raised
            // from the Popup itself; any other source opens nothing.
            _activePopup = e.OriginalSource as Popup;

            if (_activePopup != null)
            {
                _activePopup.IsOpen = true;
                _activeTextBox = (TextBox)_activePopup.FindName("txtURL");
                _activeTextBox.Focus();

                _originalURL = _activeTextBox.Text;
            }
        }

        private void OpenURLPopup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true; // URLs can be edited while other edits are taking place.
        }


        private void SaveOffset_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_activePopup != null)
            {
                _activeTextBox = (TextBox)_activePopup.FindName("txtOffset");

                double dblOffset;
                // A plain number such as 12.5 is taken as seconds and closes the popup. Text with
                // a colon never parses as a double and falls to the TimeSpan branch below.
                if (double.TryParse(_activeTextBox.Text, out dblOffset))
                {
                    _hlMgr.SetHLItemOffset(_hlMgr.CurrentHLNode, dblOffset);
                    ClosePopup();
                }

                // If neither parse succeeds, the popup stays open with the text as it now stands,
                // including any 00: prefix added below.
                if(_activeTextBox.Text.Contains(':'))
                {
                    // With a single colon, as in 1:30, TimeSpan.TryParse would read hours and
                    // minutes, so 00: is prepended to give 00:1:30, which is 90 seconds. 1:02:03
                    // already has two colons and becomes 3723 seconds.
                    if(_activeTextBox.Text.Split(':').Length - 1 < 2)
                    {
                        _activeTextBox.Text = "00:" + _activeTextBox.Text;
                    }
                    TimeSpan ts;
                    if (TimeSpan.TryParse(_activeTextBox.Text, out ts))
                    {
                        _hlMgr.SetHLItemOffset(_hlMgr.CurrentHLNode, ts.TotalSeconds);
                        ClosePopup();
                    }
                }

            }

        }

        private void SaveOffset_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Offsets, like the offset popup itself, are unavailable while the current highlight
            // is still new.
            e.CanExecute = !_hlMgr.IsNewHL;
        }

        private void CancelOffset_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (_activePopup != null)
            {
                _activeTextBox.Text = _originalOffset;

                ClosePopup();
            }

        }

        private void CancelOffset_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_hlMgr.IsNewHL;
        }

        private void OpenOffsetPopup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Unlike the URL popup, this one is the named popupOffset element, shifted 150 units
            // left and 30 down relative to the highlight list.
            _activePopup = popupOffset;
            if (_activePopup != null)
            {
                _activePopup.PlacementTarget = lbHighlights;
                _activePopup.HorizontalOffset = -150;
                _activePopup.VerticalOffset = 30;
                _activePopup.IsOpen = true;
                _activeTextBox = (TextBox)_activePopup.FindName("txtOffset");
                // The box starts with the manager's current offset as text, and that text is what
                // CancelOffset restores.
                _activeTextBox.Text = _hlMgr.CurrOffset.ToString();
                _activeTextBox.Focus();
                _originalOffset = _activeTextBox.Text;
                _isFocusSet = false;
            }
        }

        private void OpenOffsetPopup_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_hlMgr.IsNewHL;
        }

        private void NextHL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // With an empty list, Next starts at the first highlight instead of stepping from a
            // current one.
            if (!lbHighlights.HasItems)
            {
                _hlMgr.MoveFirstHighlight();
            }
            else
            {
                _hlMgr.MoveNextHighlight();
            }
        }

        private void NextHL_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!lbHighlights.HasItems)
            {
                // In that case the command is enabled as soon as the manager holds any highlight
                // commands.
                e.CanExecute = _hlMgr != null && _hlMgr.HighlightCommands.Count > 0;
            }
            else
            {
                e.CanExecute = _hlMgr != null && lbHighlights.HasItems
                && _hlMgr.CurrentHLNode != null && _hlMgr.HasNext && !_hlMgr.IsEditing;
            }
        }

        private void PrevHL_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _hlMgr.MovePrevHighlight();
        }

        private void PrevHL_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _hlMgr != null && lbHighlights.HasItems
            && _hlMgr.CurrentHLNode != null && _hlMgr.HasPrev && !_hlMgr.IsEditing;
        }

        #endregion

        private void Bd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click runs the first command binding with the list as parameter. Marking
            // the event handled stops it from going further.
            if (e.ClickCount == 2)
            {
                //Fire Command
                this.CommandBindings[0].Command.Execute(lbHighlights);
                e.Handled = true;
            }
        }

        private void popup_Closed(object sender, EventArgs e)
        {
            if (_activePopup != null)
            {
                // When a popup closes while _activePopup is still set, the seventh command binding
                // runs. Clearing the field afterwards makes the Save and Cancel handlers treat
                // later calls as having no popup.
                this.CommandBindings[6].Command.Execute(lbHighlights);
                _activePopup = null;
            }
        }

        // Focuses the highlight text box of the first item when its grid is initialized
        // The focus is only set once until the flag is reset
        private void hlGrid_Initialized(object sender, EventArgs e)
        {
            // Set focus on the first container in the ListBox
            ListBoxItem container = (ListBoxItem)lbHighlights.ItemContainerGenerator.ContainerFromItem(lbHighlights.Items[0]);            
            

            if (lbHighlights.HasItems && !_isFocusSet)
            {


            // Walks from the first item's container to its ContentPresenter, then through
            // hlDataTemplate to hlContent and through that control's template to tbHighlight. All
            // these names must match the XAML.
            ContentPresenter myContent =
            TreeViewHelper.FindVisualChild<ContentPresenter>(container);

            DataTemplate myDataTemplate = (DataTemplate)this.Resources["hlDataTemplate"];
            ContentControl myContentControl = (ContentControl)myDataTemplate.FindName("hlContent", myContent);

            ControlTemplate myControlTemplate = myContentControl.Template;
            TextBox tb = (TextBox)myControlTemplate.FindName("tbHighlight", myContentControl);

                tb.Focus();
                _isFocusSet = true;

            }
        }

        private void tbHighlight_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = e.Source as TextBox;
            if(tb != null)
            {

                // Once the end of the text comes within 10 units of MaxWidth, MaxLength is capped
                // at the current length so the box takes no more characters. For example, with
                // MaxWidth 200, text ending at 191 freezes the length.
                if (tb.GetRectFromCharacterIndex(tb.Text.Length).Right >= tb.MaxWidth - 10)
                {
                    tb.MaxLength = tb.Text.Length;
                }
            }
        }
        private void tb_GotFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).SelectAll();
            // Selecting everything on focus means typing replaces the whole entry. Marking the
            // event handled stops it from routing further.
            e.Handled = true;
        }
    }
}
