/*
 * Shows a string list as newline-separated text and splits edited text back on '\n'; values that
 * are not a List<string> show as empty.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace DravoTec.Helpers;

public class ListConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not List<string> list)
        {
            return string.Empty;
        }

        return string.Join("\n", list);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is string text)
        {
            // Empty text yields a list with one empty entry, not an empty list.
            return text.Split('\n').ToList();
        }

        return new List<string>();
    }
}
