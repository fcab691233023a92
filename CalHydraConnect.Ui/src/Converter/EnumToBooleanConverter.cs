/*
 * Lets several check-style controls share one enum property. Convert reports whether the bound
 * value equals the control's parameter, and ConvertBack writes the parameter back only when the
 * control becomes checked.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CalHydraConnect.Ui.Converter
{
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
            {
                return parameter;
            }

            // Unchecking leaves the source alone, so it keeps the value written by the control
            // that was checked.
            return Binding.DoNothing;
        }
    }
}
