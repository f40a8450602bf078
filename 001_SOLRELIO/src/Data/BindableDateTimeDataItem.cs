/*
 * Shows a bindable item's value as a date. A DateTime value shows its date part, and a number is
 * read as seconds after 1 January 1996 and passed through the format string taken from the item's
 * definition.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Dynamic;

using NLog;
using SOLRELIO.Client;
using SOLRELIO.Network;
using SOLRELIO.Localization;

#endregion

namespace SOLRELIO.Data
{
    /// <summary>
    /// Class to Bindable date time data item
    /// </summary>
    public class BindableDateTimeDataItem : DataItem
    {
        #region Private Fields

        private string _Format = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor to intialize the object
        /// </summary>
        /// <param name="dataItemDefinition">definition of data item</param>
        /// <param name="device">FDADevice</param>
        /// <param name="stringProvider">resource provider reference</param>
        public BindableDateTimeDataItem(SOLRELIO.Common.VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
            _Format = dataItemDefinition.FormatString;

        }
        #endregion

        #region Public Members
        public override string GetFormatedText()
        {
            try
            {
                // This branch ignores the format string and returns the date with a midnight time
                // in the current culture's default form.
                if (Value is DateTime)
                {
                    DateTime date = Convert.ToDateTime(Value);
                    return date.Date.ToString();
                }

                TimeSpan timediff = TimeSpan.FromSeconds(Convert.ToDouble(Value));

                // Zero seconds means no date and shows as None; 86400 would give 2 January 1996.
                if (Convert.ToInt32(Value) == 0)
                {
                    return "None";
                }
                DateTime finUnixEpocTime = new DateTime(1996, 1, 1);
                DateTime utcDateTime = new DateTime(timediff.Ticks);
                utcDateTime = finUnixEpocTime + timediff;
                // Without a format string, nothing is shown.
                if (string.IsNullOrEmpty(_Format))
                {
                    return "";
                }
                else
                {
                    // The date is passed as argument 0, so the format string refers to it as {0}.
                    return string.Format(_Format, utcDateTime);
                }
            }
            catch (Exception exp)
            {
                // A value that cannot be converted is logged and shown as an empty string.
                Log.Error("Unable to Set Formatted Date Time", exp);
            }
            return string.Empty;
        }
        
        #endregion
    }
}
