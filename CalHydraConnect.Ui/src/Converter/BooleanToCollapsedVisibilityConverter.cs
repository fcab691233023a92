/*
 * Turns a boolean-like value into Visible or Collapsed for a WPF binding, and turns it back.
 * IsReversed flips the mapping in both directions. A value that cannot be parsed or cast falls
 * back to Visible on the way in and to false on the way out.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CalHydraConnect.Ui.Converter;

public class BooleanToCollapsedVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var result = Visibility.Visible;
        try
        {
            // The value is parsed from its text, so the string "true" works as well as a bool. A
            // null value throws here, and the catch leaves the result Visible.
            var val = bool.Parse(value.ToString() ?? string.Empty);
            if (IsReversed)
            {
                val = !val;
            }

            result = val ? Visibility.Visible : Visibility.Collapsed;
        }
        catch (Exception)
        {
        }

        return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var result = false;

        try
        {
            // If the value is not a Visibility, the cast throws before the reversal step, so the
            // result stays false even when IsReversed is set.
            var val = (Visibility)value;
            result = val == Visibility.Visible;
            if (IsReversed)
            {
                result = !result;
            }
        }
        catch (Exception)
        {
        }

        return result;
    }

    public bool IsReversed { get; set; }
}
