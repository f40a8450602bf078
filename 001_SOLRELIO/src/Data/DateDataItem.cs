/*
 * Formats a date data item for display and keeps a separate current date alongside it. A DateTime
 * value shows its date part, and a number is read as seconds after 1 January 1996 and shown
 * through the definition's format string. SetUserValue updates the current date and the base value
 * together and then announces a change of Value.
 */
#region Using Directives

using System;

using NLog;
using SOLRELIO.Client;
using SOLRELIO.Network;
using SOLRELIO.Localization;

#endregion

namespace SOLRELIO.Data
{
    /// <summary>
    /// Class to handle Date Data Item
    /// </summary>
    public class DateDataItem : DataItem
    {
        #region Private Fields

        private string _Format = string.Empty;
        /// <summary>
        /// Set by SetCurrentDataItem and SetUserValue and returned by GetCurrentDataItem; it holds
        /// default(DateTime) until one of them runs.
        /// </summary>
        DateTime currentDate;
       
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor to intialize the object
        /// </summary>
        /// <param name="dataItemDefinition">definition of data item</param>
        /// <param name="device">FDADevice</param>
        /// <param name="stringProvider">resource provider reference</param>
        public DateDataItem
            (SOLRELIO.Common.VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
            _Format = dataItemDefinition.FormatString;

        }
        #endregion

        #region Public Members


        public void SetCurrentDataItem( DateTime date)
        {
            currentDate = date;
        }

        public override string GetFormatedText()
        {
            try
            {
                if (Value is DateTime)
                {
                    DateTime date = Convert.ToDateTime(Value);
                    return date.Date.ToString();
                }

                TimeSpan time = TimeSpan.FromSeconds(Convert.ToDouble(Value));

                // Zero means no date and shows as None; 3600 would give 1 January 1996 at 01:00.
                if (Convert.ToInt32(Value) == 0)
                {
                    return "None";
                }
                DateTime finUnixEpocTime = new DateTime(1996, 1, 1);
                DateTime utcDateTime = new DateTime(time.Ticks);
                utcDateTime = finUnixEpocTime + time;
                // An empty format gives an empty string rather than a default rendering.
                if (string.IsNullOrEmpty(_Format))
                {
                    return "";
                }
                else
                {
                    return string.Format(_Format, utcDateTime);
                }
            }
            catch (Exception exp)
            {
                // Values that cannot be converted are logged and shown as an empty string.
                Log.Error("Unable to Set Formatted Date Time", exp);
            }
            return "";
        }

        public DateTime GetCurrentDataItem ()
        {
            return currentDate;
        }
               
        public override void SetUserValue(object value)
        {
            // The conversion happens first, so a value that is not a date throws before the base
            // value or the current date changes.
            currentDate = Convert.ToDateTime(value);
            base.SetUserValue(currentDate);
            OnPropertyChanged("Value");
        }

        #endregion






    }
}
