/*
 * Two one-way WPF value converters turn bound values into display text through ResourceProvider,
 * which must be assigned before the first conversion. ResultConverter maps a boolean to the
 * localized "Pass" or "Fail" string. TestNameConverter shows the value's own text, or a localized
 * "notentered" string when there is none.
 */
using System;
using System.Text;
using System.Windows.Data;
using SOLRELIO.Localization;

namespace SOLRELIO.DortaTro
{
    public class ResultConverter : IValueConverter
    {
        public IResourceProvider ResourceProvider { get; set; }
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            // Unboxing needs a boxed bool: a null value throws NullReferenceException and any
            // other type throws InvalidCastException, so no text is produced.
            bool pass = (bool)value;
            string Text = pass ? ResourceProvider.GetString("Pass") : ResourceProvider.GetString("Fail");
            return Text;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Only source-to-target conversion is supported, so bindings that use this converter
            // must not write back.
            throw new NotImplementedException();
        }
        #endregion
    }

    public class TestNameConverter : IValueConverter
    {
        public IResourceProvider ResourceProvider { get; set; }
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            // Null values and values whose ToString is empty both show the "notentered" resource;
            // for example "" shows that text, while "Run 1" is shown unchanged.
            string Text = value != null ? string.IsNullOrEmpty(value.ToString()) ? ResourceProvider.GetString("notentered") : value.ToString() : ResourceProvider.GetString("notentered");
            return Text;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
