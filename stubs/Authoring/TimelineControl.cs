// Stand-in for the authoring timeline of Authoring.dll, TT's authoring component, which cannot be
// had: one draggable block per TOC item, highlight and code example, placed by its offset.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TT;
using TT.Classes;

namespace Authoring
{
    /// <summary>
    /// Blocks stand Scale * ZoomLevel pixels apart per second, in one row per kind, shifted by
    /// Translate; TT.exe places the playback slider below the rows. A block raises
    /// BlockElementClicked when pressed and BlockElementDropped, with its new Offset, when let go
    /// after a drag.
    /// </summary>
    public class TimelineControl : UserControl, ITimelineControl
    {
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(double), typeof(TimelineControl), new PropertyMetadata(0D));
        public static readonly DependencyProperty TranslateProperty = DependencyProperty.Register("Translate", typeof(double), typeof(TimelineControl),
            new PropertyMetadata(0D, (d, e) => ((TimelineControl)d)._shift.X = (double)e.NewValue));
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(TimelineControl), new PropertyMetadata(10D));
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register("ZoomLevel", typeof(double), typeof(TimelineControl), new PropertyMetadata(1D));

        private readonly Canvas _canvas = new Canvas() { Height = 66 };
        private readonly TranslateTransform _shift = new TranslateTransform();
        private BlockElement _dragged;
        private Point _dragStart;
        private double _dragStartX;

        public event BlockElementEventHandler BlockElementClicked;
        public event BlockElementDroppedHandler BlockElementDropped;

        public TimelineControl()
        {
            _canvas.RenderTransform = _shift;
            _canvas.Background = Brushes.Transparent;
            // The border clips the visible window; only the blocks' canvas is shifted.
            Content = new Border() { ClipToBounds = true, Child = _canvas };
            VerticalAlignment = VerticalAlignment.Top;
        }

        public double Duration { get { return (double)GetValue(DurationProperty); } set { SetValue(DurationProperty, value); } }
        public double Translate { get { return (double)GetValue(TranslateProperty); } set { SetValue(TranslateProperty, value); } }
        public double Scale { get { return (double)GetValue(ScaleProperty); } set { SetValue(ScaleProperty, value); } }
        public double ZoomLevel { get { return (double)GetValue(ZoomLevelProperty); } set { SetValue(ZoomLevelProperty, value); } }

        private double PixelsPerSecond { get { return Scale * ZoomLevel; } }

        public IBlockElement AddBlockElement(BlockElementType elementType, string name, double value)
        {
            string format = elementType == BlockElementType.TOC ? TT.Properties.Resources.Blockelement_TOCFormat
                : elementType == BlockElementType.Highlight ? TT.Properties.Resources.Blockelement_HighlightFormat : TT.Properties.Resources.Blockelement_CodeFormat;
            BlockElement block = new BlockElement(format) { Name = name, BlockElementType = elementType, PixelsPerSecond = PixelsPerSecond };
            block.Offset = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(value));
            block.Y = 22 * (int)elementType;
            block.MouseLeftButtonDown += Block_MouseLeftButtonDown;
            block.MouseMove += Block_MouseMove;
            block.MouseLeftButtonUp += Block_MouseLeftButtonUp;
            _canvas.Children.Add(block);
            return block;
        }

        public void Clear()
        {
            _canvas.Children.Clear();
        }

        private void Block_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragged = (BlockElement)sender;
            _dragStart = e.GetPosition(_canvas);
            _dragStartX = _dragged.X;
            _dragged.CaptureMouse();
            if (BlockElementClicked != null)
            {
                BlockElementClicked(this, new BlockElementEventArgs(_dragged));
            }
            e.Handled = true;
        }

        private void Block_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragged == sender)
            {
                _dragged.X = Math.Max(0, _dragStartX + e.GetPosition(_canvas).X - _dragStart.X);
            }
        }

        private void Block_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BlockElement block = _dragged;
            if (block != sender)
            {
                return;
            }
            _dragged = null;
            block.ReleaseMouseCapture();
            if (block.X != _dragStartX)
            {
                block.Offset = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(Math.Round(block.X / PixelsPerSecond, 1)));
                if (BlockElementDropped != null)
                {
                    BlockElementDropped(this, new BlockElementDroppedArgs(block));
                }
            }
            e.Handled = true;
        }
    }

    /// <summary>
    /// One block of the timeline: its Offset (a dependency property, so that it can be bound to
    /// the command's KeyTime) sets its place, and its tooltip shows the offset and title.
    /// </summary>
    public class BlockElement : Border, IBlockElement
    {
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(KeyTime), typeof(BlockElement),
            new PropertyMetadata(KeyTime.FromTimeSpan(TimeSpan.Zero), (d, e) => ((BlockElement)d).OnOffsetChanged()));

        private readonly BlockToolTipArgs _blockToolTip;

        public BlockElement(string toolTipFormat)
        {
            _blockToolTip = new BlockToolTipArgs(toolTipFormat);
            Width = 12;
            Height = 18;
            Background = Brushes.SteelBlue;
            Cursor = Cursors.SizeWE;
            SetBinding(ToolTipProperty, new System.Windows.Data.Binding("Value") { Source = _blockToolTip.ToolTip });
            // An offset of 0 equals the property's default and raises no change, so the block is
            // placed and its tooltip's offset set here.
            OnOffsetChanged();
        }

        public double PixelsPerSecond { get; set; }

        public KeyTime Offset { get { return (KeyTime)GetValue(OffsetProperty); } set { SetValue(OffsetProperty, value); } }

        public double X { get { return Canvas.GetLeft(this); } set { Canvas.SetLeft(this, value); } }

        public double Y { get { return Canvas.GetTop(this); } set { Canvas.SetTop(this, value); } }

        public BlockToolTipArgs BlockToolTip { get { return _blockToolTip; } }

        public Point DesiredLocation { get; set; }

        public bool IsNew { get; set; }

        public BlockElementType BlockElementType { get; set; }

        public void SyncXYDesiredLocation()
        {
            X = DesiredLocation.X;
            Y = DesiredLocation.Y;
        }

        private void OnOffsetChanged()
        {
            X = Offset.TimeSpan.TotalSeconds * PixelsPerSecond;
            _blockToolTip.Offset.Value = Offset;
        }
    }
}
