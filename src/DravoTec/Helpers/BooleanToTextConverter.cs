/*
 * Binding converter that turns a bool into "Tak" or "Nie"; any other value, null included, yields
 * null, and converting back throws.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace DravoTec.Helpers;

public class BooleanToTextConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not bool val)
        {
            return null;
        }

        return val ? "Tak" : "Nie";
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
