/*
 * Formats byte counts with decimal, 1000-based units for display and parses such text back into
 * bytes.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace DravoTec.Helpers
{
    public class CapacityConverter : IValueConverter
    {
        private static readonly string[] _units = { "B", "KB", "MB", "GB", "TB" };

        private static string formatCapacity(long bytes)
        {
            var index = 0;
            var size = (double)bytes;
            // Divides by 1000 until the size is below 1000 or the unit is TB, e.g. 1,536,000 →
            // 1536 KB → 1.536 MB, printed as "1.54 MB"; larger sizes stay in TB.
            while (size >= 1000 && index < _units.Length - 1)
            {
                size /= 1000;
                index++;
            }
            return $"{size:0.##} {_units[index]}";
        }

        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Null becomes "0" and shows as "0 B"; text that is not a whole number gives "N/A".
            var valueStr = value?.ToString() ?? "0";
            if (long.TryParse(valueStr, out long bytes))
            {
                return formatCapacity(bytes);
            }
            return "N/A";
        }
        
        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not string input)
            {
                return 0;
            }

            // Expects exactly "number unit" with one space and a listed unit, otherwise returns 0;
            // "1.5 GB" gives 1.5 × 1000³ = 1,500,000,000.
            var parts = input.Split(' ');
            if (parts.Length != 2)
            {
                return 0;
            }

            var unitIndex = Array.IndexOf(_units, parts[1]);
            if (unitIndex == -1)
            {
                return 0;
            }

            if (!float.TryParse(parts[0], out var size))
            {
                return 0;
            }
                
            var multiplier = (long)Math.Pow(1000, unitIndex);
            return (long)(size * multiplier);
        }
    }
}
