using System;
using System.Windows.Data;

namespace MVScheduler
{
    /// <summary>
    /// Converter to provide bool value to SelectedItem in order to enable/disable right move context menu item.
    /// </summary>
    public class TreeNodeToEnableRightMove : IValueConverter
    {

        /// <summary>
        /// Has the opposite sense to the other converters. Returns false only for "Device" or
        /// "DeviceUnderGroup", and returns true for null and every other value.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (value.ToString() == "Device" || value.ToString() == "DeviceUnderGroup")
                {
                    return false;
                }

            }
            return true;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException("Method is not implemented");
        }

    }
}
