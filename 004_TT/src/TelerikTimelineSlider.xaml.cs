/*
 * Wraps a slider and, once loaded, recomputes the slider's Tag from its Value, ActualWidth and
 * Maximum through SliderValueConverter whenever any of them changes.
 */
using System.Windows;

namespace TT
{
    using System.Windows.Controls;
    using System.Windows.Data;

    using TT.Converters;
    using System;
using System.Windows.Controls.Primitives;
    public partial class TelerikTimelineSlider : UserControl
    {
        public TelerikTimelineSlider()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MultiBinding tooltipLocBinding = new MultiBinding();
            // OneWay keeps the converter's output from ever being pushed back into these slider
            // properties.
            tooltipLocBinding.Bindings.Add(new Binding("Value") { Source = this.slider, Mode = BindingMode.OneWay });
            tooltipLocBinding.Bindings.Add(new Binding("ActualWidth") { Source = this.slider, Mode = BindingMode.OneWay });
            tooltipLocBinding.Bindings.Add(new Binding("Maximum") { Source = this.slider, Mode = BindingMode.OneWay });
            tooltipLocBinding.Converter = new SliderValueConverter();
            tooltipLocBinding.ConverterParameter = 20.222;

            // The binding targets the slider's Tag, not this control's, so reading the result
            // requires TimelineSlider.Tag.
            slider.SetBinding(TagProperty, tooltipLocBinding);
        }
        /// <summary>
        /// Gives callers direct access to the slider's Value, Maximum and Tag.
        /// </summary>
        public Slider TimelineSlider { get { return slider; } }
	}
    
    
}
