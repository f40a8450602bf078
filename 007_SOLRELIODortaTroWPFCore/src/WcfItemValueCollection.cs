/*
 * Keys service-side item values by Name and renders them as one "name = value" line per item. It
 * converts them to and from Data.ItemValueCollection one item at a time, in order.
 */
#region Using Directives

using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Text;
#endregion

namespace SOLRELIO.DortaTro.WPFCore
{
    [CollectionDataContract()]
    public class WcfItemValueCollection : KeyedCollection<string, WcfItemValue>
    {
        /// <summary>
        /// Because the key is Name, adding a second item with an equal name throws
        /// ArgumentException, and adding a null item throws when its Name is read. An item whose
        /// Name is null is kept but cannot be looked up by key.
        /// </summary>
        protected override string GetKeyForItem(WcfItemValue item)
        {
            return item.Name;
        }

        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();

            foreach (WcfItemValue item in this)
            {
                buff.Append(item.Name);
                buff.Append(" = ");
                if (item.Value == null)
                {
                    // A null value prints with spaces around it, giving "A =  Null ".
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

        public SOLRELIO.Data.ItemValueCollection CloneToItemValueCollection()
        {
            SOLRELIO.Data.ItemValueCollection itemValueCollection = new SOLRELIO.Data.ItemValueCollection();
            foreach (WcfItemValue wcfItemValue in this)
            {
                SOLRELIO.Data.ItemValue itemValue = wcfItemValue.CloneToItemValue();
                itemValueCollection.Add(itemValue); 
            }
            return itemValueCollection;
        }

        public static WcfItemValueCollection CloneWcfItemValueCollection(SOLRELIO.Data.ItemValueCollection itemValueCollection)
        {
            WcfItemValueCollection wcfValueCollection = new WcfItemValueCollection();
            foreach (SOLRELIO.Data.ItemValue itemValue in itemValueCollection)
            {
                // Null entries are dropped, so the result can be shorter than the source.
                // Duplicate names in the source make Add throw.
                if (itemValue != null)
                {
                    WcfItemValue wcfItemValue = WcfItemValue.CloneToWcfItemValue(itemValue);
                    wcfValueCollection.Add(wcfItemValue);
                }
            }
            return wcfValueCollection;
        }

    }
}
