using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace FM26Studio;

/// <summary>
/// Picks a tier brush for an attribute value held as text; each threshold is an inclusive lower
/// bound.
/// </summary>
public class AttributeColorConverter : IValueConverter
{
    public static readonly SolidColorBrush Excellent = new(Color.FromRgb(52, 230, 38));
    public static readonly SolidColorBrush Good = new(Color.FromRgb(4, 143, 212));
    public static readonly SolidColorBrush Average = new(Color.FromRgb(227, 132, 21));
    public static readonly SolidColorBrush Poor = new(Color.FromRgb(125, 141, 161));

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only strings that parse as a byte qualify, so "12" gives Good while "300", "-1" or a
        // boxed int fall through to White.
        if (value is string s && byte.TryParse(s, out var n))
        {
            if (n >= 16) return Excellent;
            if (n >= 11) return Good;
            if (n >= 6) return Average;
            return Poor;
        }

        return Brushes.White;
    }

    /// <summary>
    /// Throws, so bindings using this converter must be one-way.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
