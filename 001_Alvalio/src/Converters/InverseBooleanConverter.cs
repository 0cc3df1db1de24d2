/*
 * Negates a bound boolean in both directions: true gives false, while false, null or any
 * non-boolean gives true.
 */
using System.Globalization;

namespace Alvalio.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is not true;
    }
}
