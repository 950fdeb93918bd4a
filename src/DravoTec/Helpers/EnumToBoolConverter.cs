/*
 * Reports whether a bound enum value equals the member named by the converter parameter; a null
 * value or parameter gives false.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace DravoTec.Helpers
{
    public class EnumToBoolConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }
            // Enum.Parse throws if the parameter names no member of the value's enum type.
            return value.Equals(Enum.Parse(value.GetType(), parameter.ToString()!));
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
