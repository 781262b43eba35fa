/*
 * Converts between a fraction and a percent string for WPF bindings.
 */
using System;
using System.Windows.Data;

namespace PrilaLor
{
    [ValueConversion(typeof(double), typeof(String))]
    public class PercentConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Multiplies by 100 and truncates, so 0.756 becomes "75%".
            return (((int)((double)value * 100)).ToString() + "%");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                String stringvalue = (String)value;
                // A trailing percent sign is optional: "75%" and "75" both give 0.75.
                if (stringvalue.Length > 0 && stringvalue[stringvalue.Length - 1] == '%')
                {
                    stringvalue = stringvalue.Substring(0, stringvalue.Length - 1);
                }
                return (double.Parse(stringvalue) / 100);
            }
            catch (Exception)
            {
                // Any failure, such as a non-string or unparsable value, yields the integer 1.
                return (1);
            }
        }

        #endregion
    }
}
