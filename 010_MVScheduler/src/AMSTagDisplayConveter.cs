/*
 * Turns a bound AMS tag into display text by looking it up in the device list that is fetched from
 * the service proxy again on every call.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace MVScheduler
{
    /// <summary>
    /// Converter to Display Device Group in right double click item.
    /// </summary>
    public class AMSTagDisplayConveter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                var amsDeviceInfoList = MVScheduler.Global.WCFConnection._ChannelProxy.GetAvailableDeviceList();
                var amsDeviceInfo = amsDeviceInfoList.Where(I => I.AMSTag == value.ToString()).FirstOrDefault();

                if (amsDeviceInfo != null)
                {
                    // For protocol "hart" and tag "FT1" this gives "HART--FT1". A null value, or a
                    // tag with no matching device, falls through and is shown as it came in.
                    var amstag = amsDeviceInfo.Protocol.ToUpper() + "--" + value.ToString();
                    return amstag;
                }
            }

            return value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException("Method is not implemented");
        }
    }
}
