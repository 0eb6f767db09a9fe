using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TT.Converters
{
    /// <summary>
    /// A TimeSpan (or a Duration that has one) as its total seconds, and back.
    /// </summary>
    public class TimeSpanToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Duration)
            {
                return ((Duration)value).HasTimeSpan ? ((Duration)value).TimeSpan.TotalSeconds : 0D;
            }
            return value is TimeSpan ? ((TimeSpan)value).TotalSeconds : 0D;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TimeSpan.FromSeconds(System.Convert.ToDouble(value, culture));
        }
    }

    /// <summary>
    /// A TimeSpan as the Duration of an animation, and back.
    /// </summary>
    public class TimeSpanToDurationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is TimeSpan ? new Duration((TimeSpan)value) : Duration.Automatic;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Duration && ((Duration)value).HasTimeSpan ? ((Duration)value).TimeSpan : TimeSpan.Zero;
        }
    }

    /// <summary>
    /// A TimeSpan as hours, minutes and seconds, such as 01:02:03.
    /// </summary>
    public class TimeSpanToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan ts = value is TimeSpan ? (TimeSpan)value : TimeSpan.Zero;
            return string.Format("{0:00}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan ts;
            return TimeSpan.TryParse(value as string, out ts) ? ts : TimeSpan.Zero;
        }
    }

    /// <summary>
    /// Where along a slider its value lies: values are the slider's Value, ActualWidth and
    /// Maximum, and the parameter is the width of its thumb, which the track leaves out.
    /// </summary>
    public class SliderValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double value = System.Convert.ToDouble(values[0], culture);
            double width = System.Convert.ToDouble(values[1], culture);
            double maximum = System.Convert.ToDouble(values[2], culture);
            double thumb = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            return maximum > 0 ? value / maximum * (width - thumb) : 0D;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// How far the authoring timeline is shifted so that the playback position (values: the
    /// slider's Value in seconds, the timeline's Scale and its ZoomLevel) stands at its left edge.
    /// </summary>
    public class AuthoringTimelineControlTranslationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return -System.Convert.ToDouble(values[0], culture) * System.Convert.ToDouble(values[1], culture) * System.Convert.ToDouble(values[2], culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
