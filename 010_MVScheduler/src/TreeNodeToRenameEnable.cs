/*
 * Returns true only when the bound value's ToString text is exactly "Group". A null value and
 * every other text give false, and converting back throws.
 */
using System;
using System.Windows.Data;

namespace MVScheduler
{
    public class TreeNodeToRenameEnable : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value.ToString() == "Group")
            {
                return true;
            }
            return false;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException("Method is not implemented");
        }
    }

}
