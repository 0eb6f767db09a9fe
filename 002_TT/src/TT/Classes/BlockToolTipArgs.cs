/*
 * Keeps ToolTip in step with Title and Offset, each a DependencyPropertyHelper created lazily on
 * first access. The constructor touches Title and Offset, creating both and attaching
 * ValueChanged, so every later change event they raise rebuilds ToolTip from StringFormat.
 */
using System;

namespace TT.Classes
{
    public class BlockToolTipArgs
    {
        public BlockToolTipArgs(string stringFormat)
        {
            // StringFormat is only read inside ValueChanged, so assigning a new format later
            // leaves ToolTip unchanged until Title or Offset changes again.
            StringFormat = stringFormat;
            Title.ValueChanged += new System.Windows.DependencyPropertyChangedEventHandler(ValueChanged);
            Offset.ValueChanged += new System.Windows.DependencyPropertyChangedEventHandler(ValueChanged);
        }
        /// <summary>
        /// The format receives the offset's time span (zero while Offset holds no time span) as
        /// argument 0 and the title as argument 1; ToolTip stays unset until either changes.
        /// </summary>
        private void ValueChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            TimeSpan offset = Offset.Value.Type == System.Windows.Media.Animation.KeyTimeType.TimeSpan ? Offset.Value.TimeSpan : TimeSpan.Zero;
            // TimeSpan.ToString gives the constant hh:mm:ss form, so a 90-second offset becomes
            // 00:01:30.
            ToolTip.Value = String.Format(StringFormat, offset.ToString(), Title.Value);
        }

        public string StringFormat { get; set; }
        private DependencyPropertyHelper<string> _Title;
        public DependencyPropertyHelper<string> Title { get { if (_Title == null) _Title = new DependencyPropertyHelper<string>(); return _Title; } }
        private DependencyPropertyHelper<System.Windows.Media.Animation.KeyTime> _Offset;
        public DependencyPropertyHelper<System.Windows.Media.Animation.KeyTime> Offset { get { if (_Offset == null) _Offset = new DependencyPropertyHelper<System.Windows.Media.Animation.KeyTime>(); return _Offset; } }
        private DependencyPropertyHelper<string> _ToolTip;
        public DependencyPropertyHelper<string> ToolTip { get { if (_ToolTip == null) _ToolTip = new DependencyPropertyHelper<string>(); return _ToolTip; } }
    }
}
