/*
 * Keys service-side item results by Name and converts them to and from SOLRELIO.Data result
 * collections and arrays. Each element is cloned through WcfItemValueResult's own clone methods.
 * Conversions into this keyed collection reject null items and duplicate names, while the array
 * conversions keep duplicates and preserve order by index.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Text;
#endregion

namespace SOLRELIO.DortaTro.WPFCore
{
    [CollectionDataContract()]
    public class WcfItemValueResultCollection : KeyedCollection<string, WcfItemValueResult>
    {
        /// <summary>
        /// Name is the lookup key used by the indexer, Contains and HasValidValue.
        /// </summary>
        protected override string GetKeyForItem(WcfItemValueResult item)
        {
            return item.Name;
        }

        /// <summary>
        /// if the item exists and has a non null value.
        /// </summary>
        /// <param name="name">item name</param>
        /// <returns>true if key exits and has a non null value</returns>
        public bool HasValidValue(string name)
        {
            // Contains throws ArgumentNullException for a null name. Otherwise the result is true
            // only when the key exists and that item's Value is non-null.
            if (this.Contains(name) && this[name] != null)
            {
                if (this[name].Value != null)
                {
                   return true; 
                }
            }
            return false;
        }


        /// <summary>
        /// item value as a string
        /// </summary>
        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();

            foreach (WcfItemValueResult item in this)
            { 
                buff.Append(item.Name);  
                buff.Append(" = ");
                if (item.Value == null)
                {
                    buff.Append(" Null ");
                }
                else
                {
                    buff.Append(item.Value.ToString());
                }
                buff.AppendLine();
            }

            return buff.ToString();
        }
       
        /// <summary>
        /// Copies the items in insertion order into a new array of exactly Count elements.
        /// </summary>
        public WcfItemValueResult[] ToArray()
        {
            WcfItemValueResult[] items = new WcfItemValueResult[this.Count];
            this.CopyTo(items, 0);
            return items;
        }


        public SOLRELIO.Data.ItemValueResultCollection CloneToItemValueCollection()
        {
            // Each element becomes a new Data.ItemValueResult through CloneToItemValueResult, in
            // collection order.
            SOLRELIO.Data.ItemValueResultCollection itemValueCollection = new SOLRELIO.Data.ItemValueResultCollection();
            foreach (WcfItemValueResult wcfItemValue in this)
            {
                SOLRELIO.Data.ItemValueResult itemValue = wcfItemValue.CloneToItemValueResult();
                itemValueCollection.Add(itemValue); 
            }

            return itemValueCollection;
        }

        public static SOLRELIO.Data.ItemValueResult[] CloneToItemValueResultArray(SOLRELIO.DortaTro.WPFCore.WcfItemValueResult[] wcfItemValueArray)
        {
            // A null array makes the List constructor throw ArgumentNullException, and a null
            // element throws when cloned. The output order matches the input.
            List<WcfItemValueResult> wcfItemValues = new List<WcfItemValueResult>(wcfItemValueArray);
            List<SOLRELIO.Data.ItemValueResult> itemValues = new List<SOLRELIO.Data.ItemValueResult>();

            foreach (WcfItemValueResult wcfItemValue in wcfItemValues)
            {
                SOLRELIO.Data.ItemValueResult itemValue = wcfItemValue.CloneToItemValueResult();
                itemValues.Add(itemValue);
            }

            return itemValues.ToArray(); 
        }

        /// <summary>
        /// Each source item must be non-null, and two items with the same Name make Add throw
        /// ArgumentException.
        /// </summary>
        public static WcfItemValueResultCollection CloneToWcfItemValueResultCollection(SOLRELIO.Data.ItemValueResultCollection itemValueResultCollection)
        {
            WcfItemValueResultCollection wcfValueCollection = new WcfItemValueResultCollection();
            foreach (SOLRELIO.Data.ItemValueResult itemValue in itemValueResultCollection)
            {
                WcfItemValueResult wcfItemValue = WcfItemValueResult.CloneToWcfItemValueResult(itemValue);
                wcfValueCollection.Add(wcfItemValue);
            }

            return wcfValueCollection; 
        }

        public static WcfItemValueResult[] CloneToWcfItemValueResultArray(SOLRELIO.Data.ItemValueResultCollection itemValueResultCollection)
        {
            // Sized to the source count and filled by index, so duplicate names are kept here even
            // though the keyed collection would reject them.
            WcfItemValueResult[] wcfValueArray = new WcfItemValueResult[itemValueResultCollection.Count];
          
            for (int i = 0; i < itemValueResultCollection.Count; i ++)
            {
                SOLRELIO.Data.ItemValueResult itemValue = itemValueResultCollection[i];
                // A null source element throws here, since CloneToWcfItemValueResult reads its
                // members.
                wcfValueArray[i] = WcfItemValueResult.CloneToWcfItemValueResult(itemValue);
            }

            return wcfValueArray;
        }

        
        
    }
}
