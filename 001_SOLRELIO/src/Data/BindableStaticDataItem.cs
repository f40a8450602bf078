#region Using Directives

using System;
using System.Text;
using NLog;
using SOLRELIO.Util;
using SOLRELIO.Network;
using SOLRELIO.Localization;
using System.ComponentModel;
using System.Dynamic;

#endregion

namespace SOLRELIO.Data
{
    /// <summary>
    /// Class to Bindable data item basis item static viriable
    /// </summary>
    public class BindableStaticDataItem : DataItem
    {
        #region Constructors

        /// <summary>
        /// Constructor to intialize the object
        /// </summary>
        /// <param name="dataItemDefinition">definition of data item</param>
        /// <param name="device">FDADevice</param>
        /// <param name="stringProvider">resource provider reference</param>
        public BindableStaticDataItem(SOLRELIO.Common.VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
            // For String items the definition value is used as a resource key and replaced by the
            // localized text; other types keep the raw value.
            if (dataItemDefinition.DataType == "String")
            {
                Value = _ResourceProvider.GetString(dataItemDefinition.Value);

            }
            else
            {
                Value = dataItemDefinition.Value;
            }
        }



        #endregion
       
       

    }
}
