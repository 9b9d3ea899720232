/*
 * Converts a bool to an opacity: true gives 1.0, false gives the value supplied as the parameter
 * (a double or a numeric string, otherwise 0.0), and any non-bool gives 0.0.
 */
using System;
using System.Windows.Data;

namespace CyveNor.WindowsPhone.Controls.Converters
{
    public class BoolOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double no = 0.0;

            if (parameter is double)
                no = (double)parameter;
            if (parameter is string)
                double.TryParse((string)parameter, out no);

            if (value is bool)
                return (bool)value ? 1.0 : no;

            return 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is double && (double)value == 1.0;
        }
    }
}
