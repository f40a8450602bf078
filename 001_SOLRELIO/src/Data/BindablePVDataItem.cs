/*
 * Extends an enumerated data item so that selecting an enumeration entry fetches the value of the
 * device variable named by that entry. UpdateRelatedItem matches an incoming value against the
 * enumeration and reads the variable named by the matching entry. It then copies the read value
 * into a bindable item, cached per variable name so later updates reuse it. SetValue accepts an
 * enumeration item, a value equal to an entry's value, or, for Bool definitions, "1" mapped to
 * True and anything else to False. Dispose releases the cache before base disposal.
 */
using System;
using System.Linq;

using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Localization;
using SOLRELIO.Util;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Bidirectional data item
    /// </summary>
    public class BindablePVDataItem : EnumDataItem
    {
        /// <summary>
        /// Cache of bindable items looked up by variable name. It is created in the constructor,
        /// recreated lazily if null, and disposed and nulled in Dispose.
        /// </summary>
        private DataItemCollection _BindableItemCollection;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataItemDefinition">The definition of the data item.</param>
        /// <param name="device">The parent device.</param>
        /// <param name="stringProvider">String Resource provider</param>
        public BindablePVDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
            _BindableItemCollection = new DataItemCollection();
        }

        /// <summary>
        /// Gets the bindable data item.
        /// </summary>
        /// <param name="dataItemName">The name.</param>
        /// <returns></returns>
        private DataItem GetOrCreateBindableDataItem(string dataItemName)
        {
            DataItem dataItem = null;
            // Recreates the cache if Dispose has already cleared it, so a lookup after disposal
            // does not hit a null collection.
            if (_BindableItemCollection == null)
            {
                _BindableItemCollection = new DataItemCollection();
            }
            if (_BindableItemCollection.Contains(dataItemName))
            {
                dataItem = _BindableItemCollection[dataItemName] as DataItem;
            }
            else
            {
                // On a cache miss the device creates the item, and whatever it returns is added
                // and returned. UpdateRelatedItem stops if the result is null.
                dataItem = _Device.CreateBindableDataItem(dataItemName);
                _BindableItemCollection.Add(dataItem);
            }
            return dataItem as DataItem;
        }

        /// <summary>
        /// Sets the value from the related variable selected by the given result.
        /// </summary>
        /// <param name="itemValueResult">The value result of the selecting variable.</param>
        public override void UpdateRelatedItem(ItemValueResult itemValueResult)
        {
            Guard.ArgumentNotNull(itemValueResult, "itemValueResult");
            DataItem tempDataItem;
            VariableDefinition dataDef;
            object tempValue;
            StatusCode tempStatus;

            foreach (EnumItem enumItem in this.Enumeration)
            {
                // Any entry without a value, or a null incoming value, ends the whole update after
                // logging, even if a later entry would have matched.
                if (enumItem.Value == null || itemValueResult.Value == null)
                {
                    Log.Error("Enumeration item value missing");
                    return;
                }

                // Entries are compared by their string forms, so an incoming int 2 matches an
                // entry whose value is the string "2".
                if (enumItem.Value.ToString() == itemValueResult.Value.ToString())
                {
                    dataDef = _Device.GetVariableDefinition(enumItem.Name);
                    if (dataDef == null)
                    {
                        Log.Error("Not able to find the unit tag");
                        return;
                    }
                    tempValue = null;
                    tempStatus = _Device.Read(enumItem.Name, out tempValue);
                    // If the read is not good or yields null, the loop continues and may match a
                    // later entry with the same value. Otherwise it stops after the first
                    // successful read.
                    if (StatusCode.IsGood(tempStatus) && tempValue != null)
                    {
                        tempDataItem = GetOrCreateBindableDataItem(enumItem.Name);
                        if (tempDataItem == null)
                            break;
                        tempDataItem.Value = tempValue;
                        // This item's value becomes the related item's Text, not the raw value
                        // read from the device.
                        this.Value = tempDataItem.Text;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the current value.
        /// </summary>
        /// <param name="value">The value or enumeration item.</param>
        public override void SetValue(Object value)
        {
            Guard.ArgumentNotNull(value, "value");

            bool isEnumItem = false;
            try
            {
                if (value is EnumItem)
                {
                    this.CurrentEnumDataValue = value as EnumItem;

                    _UserValue = this.CurrentEnumDataValue.Value;
                }
                else
                {
                    foreach (EnumItem tempEnumItem in this.Enumeration)
                    {
                        // Throws if an entry's Value is null. The outer catch logs the exception,
                        // and the change notifications below still fire.
                        if (tempEnumItem.Value.ToString() == value.ToString())
                        {
                            this.CurrentEnumDataValue = tempEnumItem;

                            _UserValue = this.CurrentEnumDataValue.Value;
                            isEnumItem = true;
                            break;
                        }
                    }

                    if (isEnumItem == false)
                    {
                        // For Bool definitions the string "1" selects the entry whose value reads
                        // "True", and any other value, such as 0 or "abc", selects the "False"
                        // entry if one exists.
                        if (this.Definition.DataType == "Bool")
                        {
                            try
                            {
                                string boolValue = "False";
                                if (value.ToString() == "1") boolValue = "True";

                                foreach (EnumItem tempEnumItem in this.Enumeration)
                                {
                                    if (tempEnumItem.Value.ToString() == boolValue.ToString())
                                    {
                                        this.CurrentEnumDataValue = tempEnumItem;

                                        _UserValue = this.CurrentEnumDataValue.Value;
                                        isEnumItem = true;
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error("SetValue Exception occured", ex);
                            }
                        }

                        if (isEnumItem == false)
                        {
                            // With no matching entry, the raw value is kept and the enumeration
                            // selection is cleared.
                            _UserValue = value;
                            this.CurrentEnumDataValue = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error in SetValue ", ex);
            }
            // Raised even after a logged exception, so bindings refresh whenever the null guard
            // passed.
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// Called to dispose.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_BindableItemCollection != null)
                {
                    _BindableItemCollection.Dispose();
                    _BindableItemCollection = null;
                }
            }
            // Base disposal runs after the cache is released, whether or not disposing is true.
            base.Dispose(disposing);
        }
    }
}
