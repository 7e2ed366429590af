/*
 * Maps any value's text to one of four brushes using inclusive tiers at 16, 11 and 6. The colours
 * match AttributeColorConverter's, and null or non-integer input gives black. The brushes are
 * built once and shared by every call.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;

namespace FM26Studio;

public class GlobalAttrColorConverter : IValueConverter
{
    private static readonly SolidColorBrush GreenBrush  = new((Color)System.Windows.Media.ColorConverter.ConvertFromString("#34E626"));
    private static readonly SolidColorBrush OrangeBrush = new((Color)System.Windows.Media.ColorConverter.ConvertFromString("#048FD4"));
    private static readonly SolidColorBrush GreyBrush   = new((Color)System.Windows.Media.ColorConverter.ConvertFromString("#E38415"));
    private static readonly SolidColorBrush RedBrush    = new((Color)System.Windows.Media.ColorConverter.ConvertFromString("#7D8DA1"));

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Any object is read through ToString into an int, so 7 or "7" gives GreyBrush and -3
        // gives RedBrush.
        if (value != null && int.TryParse(value.ToString(), out int attrScore))
        {
            if (attrScore >= 16)
                return GreenBrush;
            if (attrScore >= 11)
                return OrangeBrush;
            if (attrScore >= 6)
                return GreyBrush;
            return RedBrush;
        }
        return System.Windows.Media.Brushes.Black;
    }

    /// <summary>
    /// Throws, so bindings using it must be one-way.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
