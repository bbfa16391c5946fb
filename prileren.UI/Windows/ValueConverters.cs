/*
 * Used in bindings to show an element only while the bound value is null and hide it otherwise. It
 * works one way only, because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace prileren.UI.Windows
{
    /// <summary>
    /// Конвертер, преобразующий null в Visible, а не null в Collapsed
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any two-way binding that tries to write back through this converter fails here.
            throw new NotSupportedException();
        }
    }
}
