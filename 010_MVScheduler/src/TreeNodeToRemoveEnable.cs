/*
 * Returns true only for nodes whose text is Device, DeviceUnderGroup or Group. The bound value is
 * compared by its ToString text, exactly and case-sensitively, so "group" gives false. A null
 * value or any other text gives false, and converting back throws.
 */
using System;
using System.Windows.Data;

namespace MVScheduler
{
    /// <summary>
    /// Converter to provide bool value to SelectedItem in order to enable/disable remove context menu item.
    /// </summary>
    public class TreeNodeToRemoveEnable : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (value.ToString() == "Device" || value.ToString() == "DeviceUnderGroup" || value.ToString() == "Group")
                {
                    return true;
                }

            }
            return false;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException("Method is not implemented");
        }
    }
}
