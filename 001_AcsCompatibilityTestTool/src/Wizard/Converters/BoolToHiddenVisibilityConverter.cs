/*
 * Converts a bool into Visible or Hidden for WPF bindings, keeping the element's layout space when
 * it is hidden; null or non-bool input gives Hidden.
 */
namespace AcsCompatibilityTestTool.Wizard.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class BoolToHiddenVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = value as bool?;
            return (val.HasValue == false) ? Visibility.Hidden : (val.Value ? Visibility.Visible : Visibility.Hidden);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = value as Visibility?;
            // Only Visible maps back to true; Hidden, Collapsed, null or any other object give
            // false.
            return (val.HasValue && val == Visibility.Visible);
        }
    }
}
